/*
 * Builds the whole communication workspace page by hand with a RenderTreeBuilder instead of
 * markup. Sign-in, access, loading and page-kind flags pick exactly one body view, and a generic
 * lifecycle placeholder is the fallback. Each Render method reads the component's fields and
 * computed properties and wires its buttons and inputs to the component's handler methods, so a
 * user action changes that state and the next render draws it through this same code. Inputs are
 * bound two-way through AddValueBinding, AddCheckbox and the other Add helpers at the end, each of
 * which uses a fixed block of sequence numbers from the start value it is given. Several fields
 * are read by more than one view, among them the campus, grade and section filters, the selected
 * recipient group, the SMS provider fields and the feedback message.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

public partial class CommunicationWorkspace : ComponentBase
{
    /// <summary>
    /// Overrides the framework's render entry point, so this method runs on every render of the
    /// component and fully describes its output. The page title comes first, then one div holding
    /// the header, the module tabs and exactly one body view. Every OpenElement and OpenComponent
    /// in this file must be matched by a CloseElement or CloseComponent, because the builder tracks
    /// nesting only through that pairing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title from PageHeading. Its text goes in through a
        // ChildContent render fragment, which is rendered into PageTitle's own builder, so the 2
        // used inside the fragment does not collide with numbers on this outer builder.
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, PageHeading)));
        builder.CloseComponent();

        // Sequence numbers are assigned by hand and rise through the file. The diff compares
        // frames by these numbers, so each call site must keep its own constant value. Gaps are
        // left wherever a helper uses several consecutive numbers from the value it is given.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "communication-workspace");
        RenderWorkspaceHeader(builder);
        // The module tabs are rendered with no parameters on every view, including the sign-in and
        // no-access states, so navigation between modules stays available there.
        builder.OpenComponent<CommunicationModuleTabs>(30);
        builder.CloseComponent();

        // The chain is checked from the top and the first true condition wins: authentication
        // before access, access before loading, and the page-kind flags only once loading has
        // finished. If no page flag matches, RenderLifecycle draws the placeholder, so a new page
        // kind needs its own branch placed before the final else.
        if (!ApiClient.IsAuthenticated)
            RenderWorkspaceState(builder, 31, "Sign in from the dashboard to use ");
        else if (!HasAccess)
            RenderWorkspaceState(builder, 37, "You do not have access to ");
        else if (isLoading)
            builder.AddMarkupContent(43, "<section class=\"workspace-state\"><span class=\"spinner\"></span> Loading communication data...</section>");
        else if (IsRecipientGroups)
            RenderRecipientGroups(builder);
        else if (IsDashboard)
            RenderDashboard(builder);
        else if (IsCommunicationEntry)
            RenderCommunicationEntry(builder);
        else if (IsBroadcastRecords)
            RenderBroadcastRecords(builder);
        else if (IsBroadcastSetup)
            RenderBroadcastSetup(builder);
        else if (IsAssignmentEntry)
            RenderAssignmentEntry(builder);
        else if (IsAssignmentRecords)
            RenderAssignmentRecords(builder);
        else if (IsSmsRules)
            RenderSmsRules(builder);
        else if (IsSmsSetup)
            RenderSmsSetup(builder);
        else
            RenderLifecycle(builder);

        // Closes the outer workspace div opened above. Every branch of the chain must leave the
        // builder at the same nesting depth it found it, or this call would close the wrong
        // element.
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the heading block: a breadcrumb line built from a fixed prefix plus
    /// Definition.Title, the page heading and description, and a NavLink back to the module
    /// overview. The link's content is a render fragment, so its markup is written into the link's
    /// own builder and not into this one.
    /// </summary>
    private void RenderWorkspaceHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "workspace-head");
        builder.OpenElement(10, "div");
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "eyebrow");
        // The prefix and the title are two separate text frames that render side by side. For
        // example, a title of Assignments shows Communication Portal / Assignments.
        builder.AddContent(15, "Communication Portal / ");
        builder.AddContent(16, Definition.Title);
        builder.CloseElement();
        AddElement(builder, 17, "h1", PageHeading);
        AddElement(builder, 20, "p", PageDescription);
        builder.CloseElement();
        // NavLink renders an anchor and adds its active class when the current address matches
        // href. The class passed here is combined with that active class rather than replacing it.
        builder.OpenComponent<NavLink>(24);
        builder.AddComponentParameter(25, "class", "overview-link");
        builder.AddComponentParameter(26, "href", "/communication");
        builder.AddComponentParameter(27, "ChildContent", (RenderFragment)(link =>
            link.AddMarkupContent(28, "<i class=\"bi bi-grid\" aria-hidden=\"true\"></i> All modules")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a single state section whose text is message, then Definition.Title, then a period.
    /// For example, "You do not have access to " with a title of Broadcasts reads You do not have
    /// access to Broadcasts. It uses start, start+1 and start+3 through start+5, so each block is
    /// six numbers wide: the callers' 31 covers 31 to 36 and 37 covers 37 to 42, which stays below
    /// the 43 used by the loading markup.
    /// </summary>
    private void RenderWorkspaceState(RenderTreeBuilder builder, int sequence, string message)
    {
        builder.OpenElement(sequence, "section");
        builder.AddAttribute(sequence + 1, "class", "workspace-state");
        builder.AddContent(sequence + 3, message);
        builder.AddContent(sequence + 4, Definition.Title);
        builder.AddContent(sequence + 5, ".");
        builder.CloseElement();
    }

    /// <summary>
    /// Lays out the recipient group manager as two panels. The first lists the saved groups with
    /// edit and delete buttons. The second is an editor for the group's name, purpose and active
    /// flag, with filtered, audience-tabbed member checkboxes. editingGroupId switches the editor
    /// wording between create and update, checkboxes add or remove keys in selectedGroupMembers
    /// through ToggleGroupMember, and SaveRecipientGroupAsync works from the bound fields.
    /// </summary>
    private void RenderRecipientGroups(RenderTreeBuilder builder)
    {
        builder.OpenElement(44, "section");
        builder.AddAttribute(45, "class", "group-management");

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "group-list-panel");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "section-head");
        builder.OpenElement(53, "div");
        builder.AddMarkupContent(55, "<span>Saved audiences</span>");
        builder.OpenElement(56, "h2");
        builder.AddContent(58, recipientGroups.Count);
        builder.AddContent(59, " group(s)");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "primary-action compact");
        builder.AddAttribute(62, "type", "button");
        // Callbacks are created with this component as the receiver. When the handler, or the task
        // it returns, finishes, the component re-renders and the new field values appear. Every
        // onclick and onchange in this file follows this pattern.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewRecipientGroup));
        builder.AddMarkupContent(65, "<i class=\"bi bi-plus-lg\"></i> New Group");
        builder.CloseElement();
        builder.CloseElement();
        // With no groups, the placeholder is written and the loop below runs zero times. With
        // groups, only the loop's cards appear.
        if (recipientGroups.Count == 0)
            builder.AddMarkupContent(66, "<div class=\"empty-state large\"><i class=\"bi bi-people\"></i><strong>No recipient groups yet</strong><p>Create a reusable audience for broadcasts, SMS, assignments, and homework.</p></div>");
        // Every iteration reuses the same sequence numbers and no key is set on the cards, so the
        // diff matches cards by position. Removing a group in the middle updates the cards after
        // it in place and drops the last card, rather than removing just that one element.
        foreach (var group in recipientGroups)
        {
            builder.OpenElement(67, "article");
            // A card that is not being edited gets the class string "group-card " with a trailing
            // space, because concatenating null adds nothing. The card whose RecipientGroupId
            // equals editingGroupId gets "group-card active".
            builder.AddAttribute(68, "class", "group-card " + (editingGroupId == group.RecipientGroupId ? "active" : null));
            builder.OpenElement(70, "div");
            // The five-argument AddElement sets the class and the text together. The chip reads
            // group-state active with the label Active, or group-state inactive with the label
            // Inactive, both taken from IsActive.
            AddElement(builder, 72, "span", "group-state " + (group.IsActive ? "active" : "inactive"), group.IsActive ? "Active" : "Inactive");
            AddElement(builder, 76, "h3", group.GroupName);
            AddElement(builder, 79, "p", group.Purpose);
            builder.OpenElement(82, "small");
            builder.AddContent(84, GroupScope(group));
            builder.AddMarkupContent(85, " · ");
            builder.AddContent(86, group.Members.Count);
            builder.AddContent(87, " member(s)");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(89, "div");
            builder.AddAttribute(90, "class", "group-actions");
            builder.OpenElement(92, "button");
            builder.AddAttribute(93, "title", "Edit recipient group");
            // The lambdas capture the foreach variable, which C# creates fresh for each iteration.
            // Each card's edit and delete buttons therefore act on their own group, not on the
            // last one in the list.
            builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditRecipientGroup(group)));
            builder.AddMarkupContent(96, "<i class=\"bi bi-pencil\"></i>");
            builder.CloseElement();
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "danger");
            builder.AddAttribute(99, "title", "Delete recipient group");
            // DeleteRecipientGroupAsync returns a task. The callback awaits it before
            // re-rendering, so the list drawn afterwards shows whatever the handler left in
            // recipientGroups.
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteRecipientGroupAsync(group)));
            builder.AddMarkupContent(102, "<i class=\"bi bi-trash3\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "group-editor");
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "section-head");
        builder.OpenElement(110, "div");
        // The editor's label and the Save button text depend only on whether editingGroupId has a
        // value. Returning the form to create mode therefore relies on that field being set back
        // to null.
        AddElement(builder, 112, "span", editingGroupId.HasValue ? "Edit group" : "Create group");
        builder.AddMarkupContent(115, "<h2>Group definition and members</h2>");
        builder.CloseElement();
        builder.OpenElement(116, "span");
        builder.AddAttribute(117, "class", "status-chip");
        // The chip counts every key in selectedGroupMembers, not just the checked rows that the
        // current filters and audience tab leave visible.
        builder.AddContent(119, selectedGroupMembers.Count);
        builder.AddContent(120, " selected");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "form-grid");
        builder.OpenElement(125, "label");
        builder.AddContent(127, "Group name");
        builder.OpenElement(128, "input");
        // maxlength only limits typing in the browser. The bound value reaches groupName through
        // the change event, which fires when the field is committed (on blur or Enter), not on
        // each keystroke.
        builder.AddAttribute(129, "maxlength", "150");
        builder.AddAttribute(130, "placeholder", "Example: Grade 8 exam parents");
        AddValueBinding(builder, 131, groupName, value => groupName = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(135, "label");
        builder.AddAttribute(136, "class", "toggle-line group-active");
        // AddCheckbox uses 138 through 141, so the label text continues at 143.
        AddCheckbox(builder, 138, groupIsActive, value => groupIsActive = value);
        builder.AddContent(143, " Available for communication");
        builder.CloseElement();
        builder.OpenElement(145, "label");
        builder.AddAttribute(146, "class", "wide");
        builder.AddContent(148, "Purpose");
        builder.OpenElement(149, "textarea");
        builder.AddAttribute(150, "rows", "2");
        builder.AddAttribute(151, "maxlength", "500");
        builder.AddAttribute(152, "placeholder", "Define when and why this audience should be used");
        AddValueBinding(builder, 153, groupPurpose, value => groupPurpose = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(157, "div");
        builder.AddAttribute(158, "class", "filter-grid group-filters");
        builder.OpenElement(160, "label");
        builder.AddContent(162, "Campus");
        builder.OpenElement(163, "select");
        // A false value for a boolean attribute makes the builder leave the attribute out. The
        // three academic filters are therefore enabled unless AcademicGroupFiltersEnabled is
        // false.
        builder.AddAttribute(164, "disabled", !AcademicGroupFiltersEnabled);
        // The new campus id is stored first and ResetInvalidGroupSection is called after it, so
        // that method sees the new campus. The grade select below follows the same order, while
        // the section select only stores its value.
        AddValueBinding(builder, 165, campusId, value =>
        {
            campusId = value;
            ResetInvalidGroupSection();
        });
        AddOption(builder, 168, "", "All campuses");
        foreach (var campus in campuses)
            AddOption(builder, 172, campus.Id, campus.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(177, "label");
        builder.AddContent(179, "Grade");
        builder.OpenElement(180, "select");
        builder.AddAttribute(181, "disabled", !AcademicGroupFiltersEnabled);
        AddValueBinding(builder, 182, gradeId, value =>
        {
            gradeId = value;
            ResetInvalidGroupSection();
        });
        AddOption(builder, 185, "", "All grades");
        foreach (var grade in grades)
            AddOption(builder, 189, grade.Id, grade.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(194, "label");
        builder.AddContent(196, "Section");
        builder.OpenElement(197, "select");
        builder.AddAttribute(198, "disabled", !AcademicGroupFiltersEnabled);
        AddValueBinding(builder, 199, sectionId, value => sectionId = value);
        AddOption(builder, 202, "", "All sections");
        // Unlike campuses and grades, which are plain collections, section options come from the
        // computed FilteredSections property. It is read again on every render, so the list
        // follows the latest campus and grade values.
        foreach (var section in FilteredSections)
            AddOption(builder, 206, section.Id, section.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(211, "button");
        builder.AddAttribute(212, "class", "secondary-action group-select-visible");
        builder.AddAttribute(213, "type", "button");
        // ToggleVisibleGroupMembers handles the button. When AllVisibleGroupMembersSelected is
        // true, the button shows an empty square and Unselect visible. Otherwise it shows a
        // checked square and Select visible, so the icon and label always describe the action a
        // click will take.
        builder.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleVisibleGroupMembers));
        builder.OpenElement(216, "i");
        builder.AddAttribute(217, "class", "bi " + (AllVisibleGroupMembersSelected ? "bi-square" : "bi-check2-square"));
        builder.CloseElement();
        builder.AddContent(219, " ");
        builder.AddContent(220, AllVisibleGroupMembersSelected ? "Unselect visible" : "Select visible");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(222, "div");
        builder.AddAttribute(223, "class", "audience-tabs");
        builder.AddAttribute(224, "role", "tablist");
        // One tab is written per entry in AudienceTypes. An inactive tab gets a null class, which
        // leaves the attribute out. The trailing span shows GroupTypeCount for that audience.
        foreach (var audience in AudienceTypes)
        {
            builder.OpenElement(226, "button");
            builder.AddAttribute(227, "type", "button");
            builder.AddAttribute(228, "class", activeAudience == audience ? "active" : null);
            // In the group editor a tab change goes through SetActiveAudience. The matching tabs
            // in the message composer assign activeAudience directly.
            builder.AddAttribute(229, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetActiveAudience(audience)));
            builder.AddContent(231, audience);
            builder.AddContent(232, " ");
            AddElement(builder, 233, "span", GroupTypeCount(audience));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(237, "div");
        builder.AddAttribute(238, "class", "recipient-list group-recipient-list");
        // VisibleRecipients is read once for the rows and again for the empty check below. Each
        // row's checkbox is checked when selectedGroupMembers contains that recipient's Key.
        foreach (var recipient in VisibleRecipients)
        {
            builder.OpenElement(240, "label");
            builder.AddAttribute(241, "class", "recipient-row");
            builder.OpenElement(243, "input");
            builder.AddAttribute(244, "type", "checkbox");
            builder.AddAttribute(245, "checked", selectedGroupMembers.Contains(recipient.Key));
            // A checkbox change event carries a boolean. args.Value is true adds the member, and
            // any other value, whether false or null, passes false to ToggleGroupMember.
            builder.AddAttribute(246, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => ToggleGroupMember(recipient.Key, args.Value is true)));
            builder.CloseElement();
            builder.OpenElement(248, "span");
            AddElement(builder, 250, "strong", recipient.Name);
            AddElement(builder, 253, "small", recipient.Detail);
            builder.CloseElement();
            AddElement(builder, 256, "em", recipient.Contact);
            builder.CloseElement();
        }
        if (!VisibleRecipients.Any())
            builder.AddMarkupContent(259, "<p class=\"empty-state\">No recipients match these filters.</p>");
        builder.CloseElement();

        builder.OpenElement(261, "div");
        builder.AddAttribute(262, "class", "group-editor-actions");
        builder.OpenElement(264, "button");
        builder.AddAttribute(265, "class", "secondary-action");
        builder.AddAttribute(266, "type", "button");
        builder.AddAttribute(267, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewRecipientGroup));
        builder.AddContent(269, "Clear");
        builder.CloseElement();
        builder.OpenElement(270, "button");
        builder.AddAttribute(271, "class", "primary-action compact");
        builder.AddAttribute(272, "type", "button");
        // Save is disabled while isSavingGroup is true, which keeps a second click from starting
        // another save while one is running. The Clear button reuses NewRecipientGroup, the same
        // handler as New Group.
        builder.AddAttribute(273, "disabled", isSavingGroup);
        builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveRecipientGroupAsync));
        builder.AddMarkupContent(276, "<i class=\"bi bi-check2\"></i> ");
        builder.AddContent(277, editingGroupId.HasValue ? "Update Group" : "Create Group");
        builder.CloseElement();
        builder.CloseElement();
        // The feedback field is shared by the views in this file. A null, empty or whitespace
        // message hides the paragraph, and feedbackIsError picks the error or success class.
        if (!string.IsNullOrWhiteSpace(feedback))
        {
            builder.OpenElement(278, "p");
            builder.AddAttribute(279, "class", "feedback " + (feedbackIsError ? "error" : "success"));
            builder.AddAttribute(280, "role", "status");
            builder.AddContent(282, feedback);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the summary cards and a grid of task links. The Recipients card is the computed one,
    /// showing AvailableRecipientCount, while the other three cards are static markup. Each link
    /// comes from DashboardTasks.
    /// </summary>
    private void RenderDashboard(RenderTreeBuilder builder)
    {
        builder.OpenElement(283, "section");
        builder.AddAttribute(284, "class", "metric-grid");
        // The accessible name is the module title followed by summary, for example Broadcasts
        // summary.
        builder.AddAttribute(285, "aria-label", Definition.Title + " summary");
        builder.AddMarkupContent(287, "<article><span>Drafts</span><strong>0</strong><small>Waiting for completion</small></article>");
        builder.AddMarkupContent(288, "<article><span>Scheduled</span><strong>0</strong><small>Queued for delivery</small></article>");
        builder.AddMarkupContent(289, "<article><span>Sent</span><strong>0</strong><small>Completed communications</small></article>");
        builder.OpenElement(290, "article");
        builder.AddMarkupContent(292, "<span>Recipients</span>");
        AddElement(builder, 293, "strong", AvailableRecipientCount);
        builder.AddMarkupContent(296, "<small>Available in current directory</small>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(298, "section");
        builder.AddAttribute(299, "class", "workspace-section");
        builder.OpenElement(301, "div");
        builder.AddAttribute(302, "class", "section-head");
        builder.OpenElement(304, "div");
        builder.AddMarkupContent(306, "<span>Workspaces</span>");
        // Definition.Singular is lower-cased with the invariant culture, so a singular of
        // Broadcast gives the heading Choose a broadcast task.
        AddElement(builder, 307, "h2", $"Choose a {Definition.Singular.ToLowerInvariant()} task");
        builder.CloseElement();
        builder.AddMarkupContent(312, "<p>Entry and record review stay on separate pages.</p>");
        builder.CloseElement();
        builder.OpenElement(314, "div");
        builder.AddAttribute(315, "class", "workspace-grid");
        // Each task becomes a NavLink whose fragment captures that iteration's task for its icon
        // class, title and description. The fragment writes into the link's own builder, which is
        // why AddElement is given link and not builder inside it.
        foreach (var task in DashboardTasks)
        {
            builder.OpenComponent<NavLink>(317);
            builder.AddComponentParameter(318, "class", "task-link");
            builder.AddComponentParameter(319, "href", task.Route);
            builder.AddComponentParameter(320, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(321, "i");
                link.AddAttribute(322, "class", "bi " + task.Icon);
                link.AddAttribute(323, "aria-hidden", "true");
                link.CloseElement();
                link.OpenElement(325, "span");
                AddElement(link, 327, "strong", task.Title);
                AddElement(link, 330, "small", task.Description);
                link.CloseElement();
                link.AddMarkupContent(333, "<i class=\"bi bi-arrow-right\" aria-hidden=\"true\"></i>");
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the composer used by several entry pages. The main column holds the message fields,
    /// audience filters, recipient checklist and direct contacts. The preview aside counts
    /// selections and holds the action buttons. IsBroadcastEntry and IsSmsEntry switch parts on and
    /// off: broadcast entry saves drafts and submits them for approval, while other entries use a
    /// single SubmitCommunication button.
    /// </summary>
    private void RenderCommunicationEntry(RenderTreeBuilder builder)
    {
        builder.OpenElement(334, "section");
        builder.AddAttribute(335, "class", "composer-grid");
        builder.OpenElement(337, "div");
        builder.AddAttribute(338, "class", "composer-main");

        builder.OpenElement(340, "section");
        builder.AddAttribute(341, "class", "form-section");
        builder.OpenElement(343, "div");
        builder.AddAttribute(344, "class", "section-head");
        builder.AddMarkupContent(346, "<div><span>Message</span><h2>Content and delivery</h2></div>");
        // The status chip shows the current deliveryMode text, such as Send now or Schedule.
        AddElement(builder, 347, "span", "status-chip", deliveryMode);
        builder.CloseElement();

        builder.OpenElement(352, "div");
        builder.AddAttribute(353, "class", "form-grid");
        builder.OpenElement(355, "label");
        builder.AddContent(357, TypeLabel);
        builder.OpenElement(358, "select");
        // The message type options have no value attribute, so the browser reports the option text
        // and broadcastType holds the visible label. The Result card comparison further down
        // depends on that exact text.
        AddValueBinding(builder, 359, broadcastType, value => broadcastType = value);
        foreach (var messageType in MessageTypes)
            AddElement(builder, 362, "option", messageType);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(366, "label");
        builder.AddContent(368, "Template");
        builder.OpenElement(369, "select");
        // Choosing a template stores it first and then calls ApplyMessageTemplate, so the method
        // works from the new choice. The empty-value option is Write from scratch, and the
        // template names themselves are sent as their text.
        AddValueBinding(builder, 370, template, value =>
        {
            template = value;
            ApplyMessageTemplate();
        });
        AddOption(builder, 373, "", "Write from scratch");
        foreach (var messageTemplate in MessageTemplates)
            AddElement(builder, 377, "option", messageTemplate);
        builder.CloseElement();
        builder.CloseElement();
        // The exam term selector appears only for broadcast entry when broadcastType is exactly
        // Result card. The chosen ExamTermId goes into broadcastSourceRecordId.
        if (IsBroadcastEntry && broadcastType == "Result card")
        {
            builder.OpenElement(380, "label");
            builder.AddAttribute(381, "class", "wide");
            builder.AddContent(383, "Exam term");
            builder.OpenElement(384, "select");
            AddValueBinding(builder, 385, broadcastSourceRecordId, value => broadcastSourceRecordId = value);
            AddOption(builder, 388, "", "Select exam term");
            foreach (var term in examTerms)
                AddOption(builder, 392, term.ExamTermId, term.TermName);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(396, "label");
        builder.AddAttribute(397, "class", "wide");
        builder.AddContent(399, SubjectLabel);
        builder.OpenElement(400, "input");
        builder.AddAttribute(401, "placeholder", SubjectPlaceholder);
        AddValueBinding(builder, 402, subject, value => subject = value);
        builder.CloseElement();
        builder.CloseElement();
        // SMS entry hides the channel checkboxes. sendSms, sendEmail and sendWhatsApp are not
        // changed by this view there and keep whatever values they already hold.
        if (!IsSmsEntry)
        {
            builder.OpenElement(405, "fieldset");
            builder.AddAttribute(406, "class", "wide channel-field");
            builder.AddMarkupContent(408, "<legend>Delivery channels</legend>");
            builder.OpenElement(409, "label");
            AddCheckbox(builder, 411, sendSms, value => sendSms = value);
            builder.AddContent(416, " SMS");
            builder.CloseElement();
            builder.OpenElement(417, "label");
            AddCheckbox(builder, 419, sendEmail, value => sendEmail = value);
            builder.AddContent(424, " Email");
            builder.CloseElement();
            builder.OpenElement(425, "label");
            AddCheckbox(builder, 427, sendWhatsApp, value => sendWhatsApp = value);
            builder.AddContent(432, " WhatsApp");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(433, "label");
        builder.AddAttribute(434, "class", "wide");
        builder.AddContent(436, "Message recipients will receive");
        builder.OpenElement(437, "textarea");
        builder.AddAttribute(438, "rows", "6");
        // The 918 limit is repeated in the counter text below, so both must change together.
        // SmsPartCount supplies the part count shown next to the length.
        builder.AddAttribute(439, "maxlength", "918");
        builder.AddAttribute(440, "placeholder", "Write the message recipients will receive");
        AddValueBinding(builder, 441, messageBody, value => messageBody = value);
        builder.CloseElement();
        builder.OpenElement(444, "small");
        // messageBody.Length is read directly, so messageBody must be non-null whenever this view
        // renders.
        builder.AddContent(446, messageBody.Length);
        builder.AddMarkupContent(447, " / 918 characters · ");
        builder.AddContent(448, SmsPartCount);
        builder.AddContent(449, " SMS part(s)");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(451, "label");
        builder.AddContent(453, "Delivery");
        builder.OpenElement(454, "select");
        AddValueBinding(builder, 455, deliveryMode, value => deliveryMode = value);
        // These options also have no value attribute, so deliveryMode holds the visible text. The
        // Schedule check below must match that text exactly for the date field to appear.
        AddElement(builder, 458, "option", "Send now");
        AddElement(builder, 461, "option", "Schedule");
        AddElement(builder, 464, "option", "Save as draft");
        builder.CloseElement();
        builder.CloseElement();
        if (deliveryMode == "Schedule")
        {
            builder.OpenElement(467, "label");
            builder.AddContent(469, "Schedule date and time");
            builder.OpenElement(470, "input");
            builder.AddAttribute(471, "type", "datetime-local");
            // The value is formatted and parsed with the pattern yyyy-MM-ddTHH:mm:ss in the
            // invariant culture, the shape a datetime-local input uses. SetUpdatesAttributeName
            // links the change handler to value, so the framework treats the DOM value as current
            // after the user edits it.
            builder.AddAttribute(472, "value", BindConverter.FormatValue(scheduledFor, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.AddAttribute(473, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => scheduledFor = value, scheduledFor, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(476, "section");
        builder.AddAttribute(477, "class", "form-section");
        builder.OpenElement(479, "div");
        builder.AddAttribute(480, "class", "section-head");
        builder.AddMarkupContent(482, "<div><span>Audience</span><h2>Build the recipient list</h2></div>");
        builder.OpenElement(483, "strong");
        // SelectedCount appears both here and in the preview heading, so the two always show the
        // same number.
        builder.AddContent(485, SelectedCount);
        builder.AddContent(486, " selected");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(488, "div");
        builder.AddAttribute(489, "class", "filter-grid");
        builder.OpenElement(491, "label");
        builder.AddContent(493, "Campus");
        builder.OpenElement(494, "select");
        // These filters bind to the same campusId, gradeId and sectionId fields as the group
        // editor and call the same ResetInvalidGroupSection. A filter chosen in one view is
        // therefore what the other view reads.
        AddValueBinding(builder, 495, campusId, value =>
        {
            campusId = value;
            ResetInvalidGroupSection();
        });
        AddOption(builder, 498, "", "All campuses");
        foreach (var campus in campuses)
            AddOption(builder, 502, campus.Id, campus.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(507, "label");
        builder.AddContent(509, "Grade");
        builder.OpenElement(510, "select");
        AddValueBinding(builder, 511, gradeId, value =>
        {
            gradeId = value;
            ResetInvalidGroupSection();
        });
        AddOption(builder, 514, "", "All grades");
        foreach (var grade in grades)
            AddOption(builder, 518, grade.Id, grade.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(523, "label");
        builder.AddContent(525, "Section");
        builder.OpenElement(526, "select");
        AddValueBinding(builder, 527, sectionId, value => sectionId = value);
        AddOption(builder, 530, "", "All sections");
        foreach (var section in FilteredSections)
            AddOption(builder, 534, section.Id, section.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(539, "label");
        builder.AddContent(541, "Saved group");
        builder.OpenElement(542, "select");
        // Picking a saved group stores its id first and then calls ApplySelectedRecipientGroup, so
        // that method works from the group just chosen.
        AddValueBinding(builder, 543, selectedRecipientGroupId, value =>
        {
            selectedRecipientGroupId = value;
            ApplySelectedRecipientGroup();
        });
        AddOption(builder, 546, "", "No saved group");
        // Only active groups are offered. Each option's value is the group id, and its label is
        // the name with the member count in parentheses, for example Grade 8 parents (24).
        foreach (var group in recipientGroups.Where(item => item.IsActive))
        {
            builder.OpenElement(550, "option");
            builder.AddAttribute(551, "value", group.RecipientGroupId);
            builder.AddContent(553, group.GroupName);
            builder.AddContent(554, " (");
            builder.AddContent(555, group.Members.Count);
            builder.AddContent(556, ")");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(558, "div");
        builder.AddAttribute(559, "class", "audience-tabs");
        builder.AddAttribute(560, "role", "tablist");
        foreach (var audience in AudienceTypes)
        {
            builder.OpenElement(562, "button");
            builder.AddAttribute(563, "type", "button");
            builder.AddAttribute(564, "class", activeAudience == audience ? "active" : null);
            // The composer's audience tabs assign activeAudience directly and show no per-audience
            // count, unlike the group editor's tabs.
            builder.AddAttribute(565, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => activeAudience = audience));
            builder.AddContent(567, audience);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(569, "div");
        builder.AddAttribute(570, "class", "recipient-list");
        foreach (var recipient in VisibleRecipients)
        {
            builder.OpenElement(572, "label");
            builder.AddAttribute(573, "class", "recipient-row");
            builder.OpenElement(575, "input");
            builder.AddAttribute(576, "type", "checkbox");
            // The composer's checkboxes read and update selectedRecipients through
            // ToggleRecipient. This set is separate from the group editor's selectedGroupMembers.
            builder.AddAttribute(577, "checked", selectedRecipients.Contains(recipient.Key));
            builder.AddAttribute(578, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => ToggleRecipient(recipient.Key, args.Value is true)));
            builder.CloseElement();
            builder.OpenElement(580, "span");
            AddElement(builder, 582, "strong", recipient.Name);
            AddElement(builder, 585, "small", recipient.Detail);
            builder.CloseElement();
            AddElement(builder, 588, "em", recipient.Contact);
            builder.CloseElement();
        }
        if (!VisibleRecipients.Any())
            builder.AddMarkupContent(591, "<p class=\"empty-state\">No recipients match these filters.</p>");
        builder.CloseElement();

        builder.OpenElement(593, "div");
        builder.AddAttribute(594, "class", "direct-grid");
        builder.OpenElement(596, "label");
        builder.AddContent(598, "Additional mobile numbers");
        builder.OpenElement(599, "textarea");
        builder.AddAttribute(600, "rows", "3");
        builder.AddAttribute(601, "placeholder", "One mobile number per line");
        // Extra mobile numbers and email addresses are kept as raw multi-line text in
        // directMobiles and directEmails, one entry per line as the placeholders ask.
        AddValueBinding(builder, 602, directMobiles, value => directMobiles = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(606, "label");
        builder.AddContent(608, "Additional email addresses");
        builder.OpenElement(609, "textarea");
        builder.AddAttribute(610, "rows", "3");
        builder.AddAttribute(611, "placeholder", "One email address per line");
        AddValueBinding(builder, 612, directEmails, value => directEmails = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(616, "aside");
        builder.AddAttribute(617, "class", "preview-panel");
        builder.AddMarkupContent(619, "<span>Recipient preview</span>");
        builder.OpenElement(620, "h2");
        builder.AddContent(622, SelectedCount);
        builder.AddContent(623, " people");
        builder.CloseElement();
        builder.OpenElement(625, "dl");
        builder.OpenElement(627, "div");
        builder.AddMarkupContent(629, "<dt>Students</dt>");
        // SelectedByType is called with the audience labels Students, Parents, Teachers and Staff.
        // The third row adds the teacher and staff counts, so 3 teachers and 2 staff show as 5.
        AddElement(builder, 630, "dd", SelectedByType("Students"));
        builder.CloseElement();
        builder.OpenElement(633, "div");
        builder.AddMarkupContent(635, "<dt>Parents</dt>");
        AddElement(builder, 636, "dd", SelectedByType("Parents"));
        builder.CloseElement();
        builder.OpenElement(639, "div");
        builder.AddMarkupContent(641, "<dt>Teachers & staff</dt>");
        AddElement(builder, 642, "dd", SelectedByType("Teachers") + SelectedByType("Staff"));
        builder.CloseElement();
        builder.OpenElement(645, "div");
        builder.AddMarkupContent(647, "<dt>Direct contacts</dt>");
        AddElement(builder, 648, "dd", DirectContactCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(652, "div");
        builder.AddAttribute(653, "class", "preview-message");
        // A blank subject or body shows placeholder text in the preview only. The bound fields
        // stay empty.
        AddElement(builder, 655, "strong", string.IsNullOrWhiteSpace(subject) ? "Message subject" : subject);
        AddElement(builder, 658, "p", string.IsNullOrWhiteSpace(messageBody) ? "Your message preview will appear here." : messageBody);
        builder.CloseElement();
        // Broadcast entry gets Save Draft and Save & Submit for Approval. Every other entry page
        // gets one button labelled by SubmitLabel and enabled by CanSubmit.
        if (IsBroadcastEntry)
        {
            builder.OpenElement(661, "button");
            builder.AddAttribute(662, "class", "secondary-action full-action");
            builder.AddAttribute(663, "type", "button");
            builder.AddAttribute(664, "disabled", isSavingBroadcast);
            builder.AddAttribute(665, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBroadcastDraftAsync));
            builder.AddMarkupContent(667, "<i class=\"bi bi-floppy\" aria-hidden=\"true\"></i> Save Draft");
            builder.CloseElement();
            builder.OpenElement(669, "button");
            builder.AddAttribute(670, "class", "primary-action");
            builder.AddAttribute(671, "type", "button");
            // Save & Submit is disabled when CanSubmitBroadcast is false or a save is running.
            // Save Draft checks only isSavingBroadcast, so an incomplete broadcast can still be
            // stored as a draft.
            builder.AddAttribute(672, "disabled", !CanSubmitBroadcast || isSavingBroadcast);
            builder.AddAttribute(673, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAndSubmitBroadcastAsync));
            builder.AddMarkupContent(675, "<i class=\"bi bi-send-check\" aria-hidden=\"true\"></i> Save & Submit for Approval");
            builder.CloseElement();
            // Once savedBroadcast is set, its id and status are shown as a draft reference, for
            // example Draft #12 · Draft.
            if (savedBroadcast is not null)
            {
                builder.OpenElement(676, "p");
                builder.AddAttribute(677, "class", "draft-reference");
                builder.AddContent(679, "Draft #");
                builder.AddContent(680, savedBroadcast.BroadcastId);
                builder.AddMarkupContent(681, " · ");
                builder.AddContent(682, savedBroadcast.Status);
                builder.CloseElement();
            }
            // The null-conditional makes this false when nothing has been saved. The review button
            // appears only when the saved broadcast's status is exactly Submitted, and
            // OpenApprovalWorkbench handles it.
            if (savedBroadcast?.Status == "Submitted")
            {
                builder.OpenElement(683, "button");
                builder.AddAttribute(684, "class", "secondary-action full-action review-link");
                builder.AddAttribute(685, "type", "button");
                builder.AddAttribute(686, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenApprovalWorkbench));
                builder.AddMarkupContent(688, "<i class=\"bi bi-file-earmark-check\"></i> Review Attachment &amp; Approve");
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(689, "button");
            builder.AddAttribute(690, "class", "primary-action");
            builder.AddAttribute(691, "type", "button");
            builder.AddAttribute(692, "disabled", !CanSubmit);
            builder.AddAttribute(693, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SubmitCommunication));
            builder.AddMarkupContent(695, "<i class=\"bi bi-send\" aria-hidden=\"true\"></i> ");
            builder.AddContent(696, SubmitLabel);
            builder.CloseElement();
        }
        // The hint appears in the same cases in which the primary button is disabled for lack of
        // data. For broadcasts it names the exam term only when the type is Result card, and
        // otherwise asks for a title, message and at least one student recipient.
        if (IsBroadcastEntry && !CanSubmitBroadcast)
        {
            builder.OpenElement(697, "p");
            builder.AddAttribute(698, "class", "validation-hint");
            builder.AddContent(700, "You can save an incomplete draft. Add a title, message, ");
            builder.AddContent(701, broadcastType == "Result card" ? "exam term, " : string.Empty);
            builder.AddContent(702, "and at least one student recipient to submit it.");
            builder.CloseElement();
        }
        else if (!IsBroadcastEntry && !CanSubmit)
        {
            builder.AddMarkupContent(703, "<p class=\"validation-hint\">Add a title, message, and at least one recipient to enable this action.</p>");
        }
        if (!string.IsNullOrWhiteSpace(feedback))
        {
            builder.OpenElement(704, "p");
            builder.AddAttribute(705, "class", "feedback " + (feedbackIsError ? "error" : "success"));
            builder.AddAttribute(706, "role", "status");
            // aria-live polite asks screen readers to announce a changed feedback message without
            // interrupting the current reading.
            builder.AddAttribute(707, "aria-live", "polite");
            builder.AddContent(709, feedback);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the broadcast approval workspace: a list of IncompleteBroadcasts that selects one on
    /// click, and a panel for the selected broadcast with its attachments, per-card review buttons,
    /// whole-broadcast approve or reject, and start or cancel once approved. What appears depends
    /// on the broadcast's Status string together with CanApproveBroadcast, CanSendBroadcast and
    /// CanCancelBroadcast. The attachment preview modal is added after the layout when
    /// previewRecipient is set.
    /// </summary>
    private void RenderBroadcastRecords(RenderTreeBuilder builder)
    {
        builder.OpenElement(710, "section");
        builder.AddAttribute(711, "class", "approval-layout");

        builder.OpenElement(713, "div");
        builder.AddAttribute(714, "class", "broadcast-list-panel");
        builder.OpenElement(716, "div");
        builder.AddAttribute(717, "class", "section-head");
        builder.AddMarkupContent(719, "<div><span>Broadcast records</span><h2>Pending / incomplete broadcasts</h2></div>");
        builder.OpenElement(720, "button");
        builder.AddAttribute(721, "class", "icon-action");
        builder.AddAttribute(722, "title", "Refresh broadcasts");
        // The refresh button calls LoadBroadcastsAsync directly, with no confirmation or other
        // step in between.
        builder.AddAttribute(723, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadBroadcastsAsync));
        builder.AddMarkupContent(725, "<i class=\"bi bi-arrow-clockwise\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        if (IncompleteBroadcasts.Count == 0)
            builder.AddMarkupContent(726, "<p class=\"empty-state\">No pending or incomplete broadcasts.</p>");
        foreach (var item in IncompleteBroadcasts)
        {
            builder.OpenElement(727, "button");
            // The row whose id matches selectedBroadcast gets the active class. The
            // null-conditional keeps the comparison false when nothing is selected.
            builder.AddAttribute(728, "class", "broadcast-row " + (selectedBroadcast?.BroadcastId == item.BroadcastId ? "active" : null));
            builder.AddAttribute(729, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectBroadcast(item)));
            builder.OpenElement(731, "span");
            AddElement(builder, 733, "strong", item.Subject);
            builder.OpenElement(736, "small");
            builder.AddContent(738, "#");
            builder.AddContent(739, item.BroadcastId);
            builder.AddMarkupContent(740, " · ");
            builder.AddContent(741, item.BroadcastType);
            builder.AddMarkupContent(742, " · ");
            builder.AddContent(743, item.CreatedBy);
            builder.CloseElement();
            builder.CloseElement();
            // The status string is lower-cased into the badge class, so Submitted gives
            // status-badge submitted. Status must be non-null, because ToLowerInvariant is called
            // on it.
            AddElement(builder, 744, "em", "status-badge " + item.Status.ToLowerInvariant(), item.Status);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(749, "div");
        builder.AddAttribute(750, "class", "approval-panel");
        if (selectedBroadcast is null)
        {
            builder.AddMarkupContent(752, "<div class=\"empty-state large\"><i class=\"bi bi-inbox\"></i><strong>Select a broadcast</strong><p>Review its message, recipients, and generated student attachments.</p></div>");
        }
        else
        {
            builder.OpenElement(753, "div");
            builder.AddAttribute(754, "class", "approval-head");
            builder.OpenElement(756, "div");
            builder.OpenElement(758, "span");
            builder.AddContent(760, "Broadcast #");
            builder.AddContent(761, selectedBroadcast.BroadcastId);
            builder.CloseElement();
            AddElement(builder, 762, "h2", selectedBroadcast.Subject);
            AddElement(builder, 765, "p", selectedBroadcast.MessageBody);
            builder.CloseElement();
            builder.OpenElement(768, "div");
            builder.AddAttribute(769, "class", "approval-head-actions");
            AddElement(builder, 771, "em", "status-badge " + selectedBroadcast.Status.ToLowerInvariant(), selectedBroadcast.Status);
            // Only Draft and Rework broadcasts offer the edit link, which opens the entry page
            // with the broadcast id in the query string.
            if (selectedBroadcast.Status is "Draft" or "Rework")
            {
                builder.OpenElement(775, "a");
                builder.AddAttribute(776, "class", "secondary-action mini");
                builder.AddAttribute(777, "href", $"/communication/broadcasts/entry?id={selectedBroadcast.BroadcastId}");
                builder.AddMarkupContent(779, "<i class=\"bi bi-pencil\"></i> Edit / Rework");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrWhiteSpace(selectedBroadcast.ReworkComments))
            {
                builder.OpenElement(780, "div");
                builder.AddAttribute(781, "class", "rework-banner");
                builder.AddMarkupContent(783, "<strong>Rework requested</strong>");
                AddElement(builder, 784, "p", selectedBroadcast.ReworkComments);
                builder.CloseElement();
            }

            builder.OpenElement(787, "div");
            builder.AddAttribute(788, "class", "attachment-head");
            builder.OpenElement(790, "div");
            builder.AddMarkupContent(792, "<span>Student documents</span>");
            builder.OpenElement(793, "h3");
            builder.AddContent(795, selectedBroadcast.Recipients.Count);
            builder.AddContent(796, " attachment(s)");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(797, "<small>Open View, verify each result card, then select Approve card. Approve Broadcast unlocks after every card is approved.</small>");
            builder.CloseElement();

            builder.OpenElement(799, "div");
            builder.AddAttribute(800, "class", "attachment-list");
            // Each attachment row shows the student, their class and the document file name. When
            // DocumentFileName is null, the row reads Message only - no document.
            foreach (var recipient in selectedBroadcast.Recipients)
            {
                builder.OpenElement(802, "article");
                builder.AddAttribute(803, "class", "attachment-row");
                builder.AddMarkupContent(805, "<div class=\"document-icon\"><i class=\"bi bi-file-earmark-pdf\"></i></div>");
                builder.OpenElement(806, "div");
                AddElement(builder, 808, "strong", recipient.StudentName);
                builder.OpenElement(811, "small");
                builder.AddContent(813, recipient.StudentCode);
                builder.AddMarkupContent(814, " · ");
                builder.AddContent(815, recipient.GradeName);
                builder.AddContent(816, " ");
                builder.AddContent(817, recipient.SectionName);
                builder.CloseElement();
                AddElement(builder, 818, "small", recipient.DocumentFileName ?? "Message only - no document");
                builder.CloseElement();
                AddElement(builder, 822, "span", "status-badge " + recipient.AttachmentStatus.ToLowerInvariant(), recipient.AttachmentStatus);
                builder.OpenElement(827, "div");
                builder.AddAttribute(828, "class", "attachment-actions");
                builder.OpenElement(830, "button");
                builder.AddAttribute(831, "class", "secondary-action mini");
                builder.AddAttribute(832, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreviewAttachment(recipient)));
                builder.AddMarkupContent(834, "<i class=\"bi bi-eye\"></i> View");
                builder.CloseElement();
                // The per-card approve and return buttons need all three conditions: approval
                // permission, a broadcast status of exactly Submitted, and a recipient with a
                // DocumentType. A message-only recipient shows only the View button.
                if (CanApproveBroadcast && selectedBroadcast.Status == "Submitted" && recipient.DocumentType != null)
                {
                    builder.OpenElement(835, "button");
                    builder.AddAttribute(836, "class", "approve-action labeled");
                    builder.AddAttribute(837, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveAttachmentAsync(recipient)));
                    builder.AddAttribute(838, "title", "Approve this student result card");
                    builder.AddMarkupContent(840, "<i class=\"bi bi-check2\"></i> Approve card");
                    builder.CloseElement();
                    builder.OpenElement(842, "button");
                    builder.AddAttribute(843, "class", "reject-action labeled");
                    builder.AddAttribute(844, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BeginRejectAttachment(recipient)));
                    builder.AddAttribute(845, "title", "Return this student result card for rework");
                    builder.AddMarkupContent(847, "<i class=\"bi bi-arrow-return-left\"></i> Return for rework");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // The review comments box and the whole-broadcast buttons use the same permission and
            // Submitted check as the per-card buttons.
            if (CanApproveBroadcast && selectedBroadcast.Status == "Submitted")
            {
                builder.OpenElement(848, "label");
                builder.AddAttribute(849, "class", "review-comments");
                builder.AddContent(851, "Admin review comments");
                builder.OpenElement(852, "textarea");
                builder.AddAttribute(853, "rows", "3");
                builder.AddAttribute(854, "placeholder", "Required when returning for rework");
                AddValueBinding(builder, 855, reviewComments, value => reviewComments = value);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(859, "div");
                builder.AddAttribute(860, "class", "action-bar");
                builder.OpenElement(862, "button");
                builder.AddAttribute(863, "class", "secondary-action");
                builder.AddAttribute(864, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RejectBroadcastAsync));
                builder.AddMarkupContent(866, "<i class=\"bi bi-arrow-return-left\"></i> Reject for Rework");
                builder.CloseElement();
                builder.OpenElement(867, "button");
                builder.AddAttribute(868, "class", "primary-action compact");
                // Approve Broadcast stays disabled while any recipient with a document is not
                // Approved. With three recipients, two approved cards and one with no
                // DocumentType, nothing matches and the button is enabled. If one card is still
                // pending, it is disabled. A broadcast with no recipients also leaves the button
                // enabled.
                builder.AddAttribute(869, "disabled", selectedBroadcast.Recipients.Any(item => item.DocumentType != null && item.AttachmentStatus != "Approved"));
                builder.AddAttribute(870, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApproveBroadcastAsync));
                builder.AddMarkupContent(872, "<i class=\"bi bi-check2-circle\"></i> Approve Broadcast");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The start section needs send permission and the status Approved. The else-if below
            // pairs with this whole condition, so a Queued broadcast shows its banner to any
            // viewer, and an Approved broadcast shows neither section to a user without send
            // permission.
            if (CanSendBroadcast && selectedBroadcast.Status == "Approved")
            {
                builder.OpenElement(873, "div");
                builder.AddAttribute(874, "class", "send-ready");
                builder.AddMarkupContent(876, "<div><strong>Approved broadcast</strong><p>This creates one durable queue item per student and selected delivery channel.</p></div>");
                builder.OpenElement(877, "div");
                builder.AddAttribute(878, "class", "broadcast-lifecycle-actions");
                if (CanCancelBroadcast)
                {
                    builder.OpenElement(880, "button");
                    builder.AddAttribute(881, "class", "cancel-broadcast-action");
                    // Cancel and Start are each disabled while either operation is running, so the
                    // two cannot run together from this panel. Their labels change to
                    // Cancelling... or Starting... while running.
                    builder.AddAttribute(882, "disabled", isCancellingBroadcast || isStartingBroadcast);
                    builder.AddAttribute(883, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelBroadcastAsync));
                    builder.AddMarkupContent(885, "<i class=\"bi bi-x-circle\"></i> ");
                    builder.AddContent(886, isCancellingBroadcast ? "Cancelling..." : "Cancel Broadcast");
                    builder.CloseElement();
                }
                builder.OpenElement(887, "button");
                builder.AddAttribute(888, "class", "primary-action compact");
                // Start is also disabled while MissingProviderChannels has any entry. The guide
                // below names those channels and links to provider setup.
                builder.AddAttribute(889, "disabled", isStartingBroadcast || isCancellingBroadcast || MissingProviderChannels.Count > 0);
                builder.AddAttribute(890, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, QueueBroadcastAsync));
                builder.AddMarkupContent(892, "<i class=\"bi bi-broadcast\"></i> ");
                builder.AddContent(893, isStartingBroadcast ? "Starting..." : "Start Broadcast");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                if (MissingProviderChannels.Count > 0)
                {
                    builder.OpenElement(894, "div");
                    builder.AddAttribute(895, "class", "provider-guide");
                    builder.AddMarkupContent(897, "<i class=\"bi bi-exclamation-triangle\"></i>");
                    builder.OpenElement(898, "div");
                    builder.AddMarkupContent(900, "<strong>Provider configuration required</strong>");
                    builder.OpenElement(901, "p");
                    builder.AddContent(903, "Configure ");
                    // The channel names are joined with and, so Email and SMS gives Configure
                    // Email and SMS before starting this broadcast.
                    builder.AddContent(904, string.Join(" and ", MissingProviderChannels));
                    builder.AddContent(905, " before starting this broadcast.");
                    builder.CloseElement();
                    builder.OpenElement(906, "button");
                    builder.AddAttribute(907, "type", "button");
                    builder.AddAttribute(908, "class", "provider-setup-link");
                    builder.AddAttribute(909, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenProviderSetup));
                    builder.AddContent(911, "Open Broadcast Provider Setup");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            else if (selectedBroadcast.Status == "Queued")
            {
                builder.AddMarkupContent(912, "<div class=\"send-ready queued\"><div><strong>Broadcast started - queued for delivery</strong><p>Delivery items are pending. A configured Email, SMS, or WhatsApp provider worker must process the queue before recipients receive them.</p></div></div>");
            }

            // This feedback paragraph has a fixed class, without the error or success split used
            // in the other views.
            if (!string.IsNullOrWhiteSpace(feedback))
                AddElement(builder, 913, "p", "feedback action-feedback", feedback);
        }
        builder.CloseElement();
        builder.CloseElement();

        // The preview modal is written after the approval layout has been closed, so it sits
        // beside that layout inside the workspace. It appears only while previewRecipient is set.
        if (previewRecipient is not null)
            RenderAttachmentPreview(builder);
    }

    /// <summary>
    /// Renders a modal with one of three bodies: a loading message while isLoadingAttachment is
    /// true, the full result card once previewResultCard is set, or otherwise a summary from
    /// previewRecipient together with attachmentPreviewError. It is called only when
    /// previewRecipient is non-null, and the null-forgiving access below relies on that.
    /// </summary>
    private void RenderAttachmentPreview(RenderTreeBuilder builder)
    {
        builder.OpenElement(917, "div");
        builder.AddAttribute(918, "class", "modal-backdrop");
        // A click on the backdrop closes the preview. The inner section stops click propagation,
        // so clicks inside the document never reach the backdrop, and only the backdrop itself or
        // the close button closes the modal.
        builder.AddAttribute(919, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAttachmentPreview));
        builder.OpenElement(921, "section");
        builder.AddAttribute(922, "class", "document-preview");
        builder.AddEventStopPropagationAttribute(923, "onclick", true);

        builder.OpenElement(925, "header");
        builder.OpenElement(927, "div");
        builder.AddMarkupContent(929, "<span>Attachment preview</span>");
        AddElement(builder, 930, "h2", previewRecipient!.DocumentFileName);
        builder.CloseElement();
        builder.OpenElement(933, "button");
        builder.AddAttribute(934, "class", "icon-action");
        builder.AddAttribute(935, "title", "Close preview");
        builder.AddAttribute(936, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAttachmentPreview));
        builder.AddMarkupContent(938, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        if (isLoadingAttachment)
        {
            builder.AddMarkupContent(939, "<div class=\"document-sheet empty-state\">Loading generated result card...</div>");
        }
        else if (previewResultCard is not null)
        {
            builder.OpenElement(940, "div");
            builder.AddAttribute(941, "class", "document-sheet actual-result-card");
            AddElement(builder, 943, "div", "school-mark", previewResultCard.SchoolName);
            builder.OpenElement(947, "h3");
            builder.AddContent(949, previewResultCard.TermName);
            builder.AddContent(950, " Result Card");
            builder.CloseElement();
            builder.OpenElement(951, "dl");
            builder.OpenElement(953, "div");
            builder.AddMarkupContent(955, "<dt>Student</dt>");
            AddElement(builder, 956, "dd", previewResultCard.StudentName);
            builder.CloseElement();
            builder.OpenElement(959, "div");
            builder.AddMarkupContent(961, "<dt>Student code</dt>");
            AddElement(builder, 962, "dd", previewResultCard.StudentCode);
            builder.CloseElement();
            builder.OpenElement(965, "div");
            builder.AddMarkupContent(967, "<dt>Class</dt>");
            builder.OpenElement(968, "dd");
            builder.AddContent(970, previewResultCard.GradeName);
            builder.AddContent(971, " ");
            builder.AddContent(972, previewResultCard.SectionName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(973, "div");
            builder.AddMarkupContent(975, "<dt>Overall</dt>");
            builder.OpenElement(976, "dd");
            // Percentage is shown with two decimals in the current culture, so 87.5 becomes 87.50.
            // A null OverallGrade shows a dash.
            builder.AddContent(978, previewResultCard.Percentage.ToString("0.00"));
            builder.AddMarkupContent(979, "% · Grade ");
            builder.AddContent(980, previewResultCard.OverallGrade ?? "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(981, "div");
            builder.AddMarkupContent(983, "<dt>Position</dt>");
            builder.OpenElement(984, "dd");
            builder.AddContent(986, "Grade ");
            builder.AddContent(987, previewResultCard.GradePosition);
            builder.AddMarkupContent(988, " · Section ");
            builder.AddContent(989, previewResultCard.SectionPosition);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(990, "div");
            builder.AddMarkupContent(992, "<dt>Attendance</dt>");
            builder.OpenElement(993, "dd");
            builder.AddContent(995, previewResultCard.AttendancePercent.ToString("0.00"));
            builder.AddContent(996, "%");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(997, "div");
            builder.AddAttribute(998, "class", "result-card-table");
            builder.OpenElement(1000, "table");
            builder.AddMarkupContent(1002, "<thead><tr><th>Subject</th><th>Maximum</th><th>Obtained</th><th>Grade</th></tr></thead>");
            builder.OpenElement(1003, "tbody");
            // Marks use the 0.## pattern, which drops trailing zeros: 50 shows as 50 and 47.5 as
            // 47.5. A null subject grade shows a dash.
            foreach (var subjectResult in previewResultCard.Subjects)
            {
                builder.OpenElement(1005, "tr");
                AddElement(builder, 1007, "td", subjectResult.SubjectName);
                AddElement(builder, 1010, "td", subjectResult.MaximumMarks.ToString("0.##"));
                AddElement(builder, 1013, "td", subjectResult.ObtainedMarks.ToString("0.##"));
                AddElement(builder, 1016, "td", subjectResult.GradeName ?? "-");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(1019, "p");
            builder.AddMarkupContent(1021, "<strong>Teacher remarks:</strong> ");
            // When TeacherRemarks is null, a fixed No remarks recorded. sentence is shown instead.
            builder.AddContent(1022, previewResultCard.TeacherRemarks ?? "No remarks recorded.");
            builder.CloseElement();
            builder.OpenElement(1023, "small");
            builder.AddContent(1025, "Verification: ");
            builder.AddContent(1026, previewResultCard.VerificationCode);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The fallback sheet shows only what the recipient row already carries, plus
            // attachmentPreviewError. When that error is null, the paragraph renders empty.
            builder.OpenElement(1027, "div");
            builder.AddAttribute(1028, "class", "document-sheet");
            builder.AddMarkupContent(1030, "<div class=\"school-mark\">BelbeTros365</div>");
            AddElement(builder, 1031, "h3", previewRecipient.DocumentType);
            builder.OpenElement(1034, "dl");
            builder.OpenElement(1036, "div");
            builder.AddMarkupContent(1038, "<dt>Student</dt>");
            AddElement(builder, 1039, "dd", previewRecipient.StudentName);
            builder.CloseElement();
            builder.OpenElement(1042, "div");
            builder.AddMarkupContent(1044, "<dt>Student code</dt>");
            AddElement(builder, 1045, "dd", previewRecipient.StudentCode);
            builder.CloseElement();
            builder.OpenElement(1048, "div");
            builder.AddMarkupContent(1050, "<dt>Class</dt>");
            builder.OpenElement(1051, "dd");
            builder.AddContent(1053, previewRecipient.GradeName);
            builder.AddContent(1054, " ");
            builder.AddContent(1055, previewRecipient.SectionName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(1056, "div");
            builder.AddMarkupContent(1058, "<dt>Review status</dt>");
            AddElement(builder, 1059, "dd", previewRecipient.AttachmentStatus);
            builder.CloseElement();
            builder.CloseElement();
            AddElement(builder, 1062, "p", "preview-error", attachmentPreviewError);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders three provider cards, for email, WhatsApp and SMS, each with an enabled toggle, text
    /// fields bound to provider fields and its own save handler. The SMS card binds smsProvider,
    /// gatewayEndpoint and senderId, the same fields the SMS setup view edits, so a change in
    /// either view shows in the other. The header shows ConfiguredProviderCount out of the three
    /// cards.
    /// </summary>
    private void RenderBroadcastSetup(RenderTreeBuilder builder)
    {
        builder.OpenElement(1066, "section");
        builder.AddAttribute(1067, "class", "workspace-section settings-workspace");
        builder.OpenElement(1069, "div");
        builder.AddAttribute(1070, "class", "section-head");
        builder.AddMarkupContent(1072, "<div><span>Broadcast providers</span><h2>Email, WhatsApp, and SMS delivery</h2><p>Store provider metadata here. Secrets remain in server environment variables.</p></div>");
        builder.OpenElement(1073, "span");
        builder.AddAttribute(1074, "class", "status-chip");
        builder.AddContent(1076, ConfiguredProviderCount);
        builder.AddContent(1077, " / 3 configured");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1079, "div");
        builder.AddAttribute(1080, "class", "settings-grid provider-grid");

        builder.OpenElement(1082, "article");
        builder.AddAttribute(1083, "class", "setting-card");
        // AddProviderCardHead uses 1085 through 1097, so the first text field starts at 1098.
        // AddTextField uses start through start+6, so 1098 leads to 1106 and 1106 to 1114.
        AddProviderCardHead(builder, 1085, "Email provider", "SMTP or transactional email API", emailProviderEnabled, value => emailProviderEnabled = value);
        AddTextField(builder, 1098, "Provider name", "SendGrid, SMTP, Microsoft 365", emailProviderName, value => emailProviderName = value);
        AddTextField(builder, 1106, "SMTP host or API endpoint", "smtp.example.com or https://api.example.com", emailProviderEndpoint, value => emailProviderEndpoint = value);
        builder.OpenElement(1114, "label");
        builder.AddContent(1116, "Sender email");
        builder.OpenElement(1117, "input");
        builder.AddAttribute(1118, "type", "email");
        builder.AddAttribute(1119, "placeholder", "results@school.example");
        AddValueBinding(builder, 1120, emailSenderIdentity, value => emailSenderIdentity = value);
        builder.CloseElement();
        builder.CloseElement();
        // The credential field holds only the name of an environment variable, as its hint says.
        // Passing a hint makes AddTextField add a small note under the input.
        AddTextField(builder, 1123, "Credential environment variable", "BELBETRO_EMAIL_API_KEY", emailCredentialReference, value => emailCredentialReference = value, "Enter the variable name only, never the secret value.");
        builder.OpenElement(1132, "button");
        builder.AddAttribute(1133, "class", "primary-action compact");
        builder.AddAttribute(1134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveEmailProviderConfigurationAsync));
        builder.AddMarkupContent(1136, "<i class=\"bi bi-check2\"></i> Save Email Provider");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1138, "article");
        builder.AddAttribute(1139, "class", "setting-card");
        AddProviderCardHead(builder, 1141, "WhatsApp provider", "WaAPI or another approved BSP", whatsAppProviderEnabled, value => whatsAppProviderEnabled = value);
        AddTextField(builder, 1154, "Provider name", "WaAPI", whatsAppProviderName, value => whatsAppProviderName = value);
        AddTextField(builder, 1162, "Send-message API endpoint", "https://waapi.app/api/v1/instances/YOUR_INSTANCE_ID/client/action/send-message", whatsAppProviderEndpoint, value => whatsAppProviderEndpoint = value, "For WaAPI, use the instance-specific send-message endpoint.");
        AddTextField(builder, 1171, "Sender / instance ID", "YOUR_INSTANCE_ID", whatsAppSenderIdentity, value => whatsAppSenderIdentity = value, "The WaAPI instance must show Connected, not Qr, before messages can be sent.");
        AddTextField(builder, 1180, "Credential environment variable", "BELBETRO_WHATSAPP_TOKEN", whatsAppCredentialReference, value => whatsAppCredentialReference = value, "Enter the variable name only, never the token.");
        builder.OpenElement(1189, "button");
        builder.AddAttribute(1190, "class", "primary-action compact");
        builder.AddAttribute(1191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveWhatsAppProviderConfigurationAsync));
        builder.AddMarkupContent(1193, "<i class=\"bi bi-check2\"></i> Save WhatsApp Provider");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1195, "article");
        builder.AddAttribute(1196, "class", "setting-card");
        AddProviderCardHead(builder, 1198, "SMS provider", "SMS gateway or messaging API", smsProviderEnabled, value => smsProviderEnabled = value);
        AddTextField(builder, 1211, "Provider name", "Twilio, Jazz CMT, Generic HTTP", smsProvider, value => smsProvider = value);
        AddTextField(builder, 1219, "API endpoint", "https://provider.example/api/messages", gatewayEndpoint, value => gatewayEndpoint = value);
        AddTextField(builder, 1227, "Sender ID", "BelbeTros365", senderId, value => senderId = value);
        AddTextField(builder, 1235, "Credential environment variable", "BELBETRO_SMS_API_KEY", smsCredentialReference, value => smsCredentialReference = value, "Enter the variable name only, never the secret value.");
        builder.OpenElement(1244, "button");
        builder.AddAttribute(1245, "class", "primary-action compact");
        builder.AddAttribute(1246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSmsProviderConfigurationAsync));
        builder.AddMarkupContent(1248, "<i class=\"bi bi-check2\"></i> Save SMS Provider");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The class string combines error or success with action-feedback, so a failed save shows
        // feedback error action-feedback.
        if (!string.IsNullOrWhiteSpace(feedback))
        {
            builder.OpenElement(1249, "p");
            builder.AddAttribute(1250, "class", "feedback " + (feedbackIsError ? "error" : "success") + " action-feedback");
            builder.AddAttribute(1251, "role", "status");
            builder.AddContent(1253, feedback);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a card header whose title and description are spliced into a markup string, followed
    /// by an Enabled checkbox bound through setter. It uses start through start+12: the div, its
    /// class, the markup, the label and its class, the checkbox at start+7 to start+10, and the
    /// text at start+12. The next caller's block must begin at start+13 or later.
    /// </summary>
    private void AddProviderCardHead(RenderTreeBuilder builder, int sequence, string title, string description, bool enabled, Action<bool> setter)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "provider-card-head");
        builder.AddMarkupContent(sequence + 3, $"<div><strong>{title}</strong><small>{description}</small></div>");
        builder.OpenElement(sequence + 4, "label");
        builder.AddAttribute(sequence + 5, "class", "toggle-line");
        AddCheckbox(builder, sequence + 7, enabled, setter);
        builder.AddContent(sequence + 12, " Enabled");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the homework form, in create or edit mode according to editingHomeworkId. It holds
    /// academic year, campus, grade, section and subject selects, title, instructions, an optional
    /// document, due date, a publish flag and an optional saved recipient group. SaveHomeworkAsync
    /// handles the main button, and Cancel links back to the assignment records page.
    /// </summary>
    private void RenderAssignmentEntry(RenderTreeBuilder builder)
    {
        builder.OpenElement(1254, "section");
        builder.AddAttribute(1255, "class", "workspace-section assignment-targeting");
        builder.OpenElement(1257, "div");
        builder.AddAttribute(1258, "class", "section-head");
        builder.OpenElement(1260, "div");
        AddElement(builder, 1262, "span", editingHomeworkId.HasValue ? "Edit assignment" : "New assignment");
        builder.AddMarkupContent(1265, "<h2>Assignment details and audience</h2>");
        builder.CloseElement();
        builder.AddMarkupContent(1266, "<a class=\"manage-link\" href=\"/communication/assignments/groups\"><i class=\"bi bi-people\"></i> Manage Groups</a>");
        builder.CloseElement();

        builder.OpenElement(1268, "div");
        builder.AddAttribute(1269, "class", "form-grid");
        builder.OpenElement(1271, "label");
        builder.AddContent(1273, "Academic year");
        builder.OpenElement(1274, "select");
        AddValueBinding(builder, 1275, homeworkAcademicYearId, value => homeworkAcademicYearId = value);
        // Year, campus and grade offer a 0 option as their unselected choice, so those ids read
        // zero until the user picks one. Section and subject instead use an empty value, for All
        // sections and General homework.
        AddOption(builder, 1278, "0", "Select academic year");
        foreach (var academicYear in academicYears)
            AddOption(builder, 1282, academicYear.Id, academicYear.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1287, "label");
        builder.AddContent(1289, "Campus");
        builder.OpenElement(1290, "select");
        // Changing the campus or grade stores the id first and then calls
        // ResetInvalidHomeworkSection, so that method sees the new value, mirroring the group
        // editor's filters.
        AddValueBinding(builder, 1291, homeworkCampusId, value =>
        {
            homeworkCampusId = value;
            ResetInvalidHomeworkSection();
        });
        AddOption(builder, 1294, "0", "Select campus");
        foreach (var campus in campuses)
            AddOption(builder, 1298, campus.Id, campus.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1303, "label");
        builder.AddContent(1305, "Grade");
        builder.OpenElement(1306, "select");
        AddValueBinding(builder, 1307, homeworkGradeId, value =>
        {
            homeworkGradeId = value;
            ResetInvalidHomeworkSection();
        });
        AddOption(builder, 1310, "0", "Select grade");
        foreach (var grade in grades)
            AddOption(builder, 1314, grade.Id, grade.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1319, "label");
        builder.AddContent(1321, "Section");
        builder.OpenElement(1322, "select");
        AddValueBinding(builder, 1323, homeworkSectionId, value => homeworkSectionId = value);
        AddOption(builder, 1326, "", "All sections");
        // Section options here come from HomeworkSections and not from FilteredSections, which
        // keeps the homework scope apart from the composer filters.
        foreach (var section in HomeworkSections)
            AddOption(builder, 1330, section.Id, section.Name);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1335, "label");
        builder.AddContent(1337, "Subject");
        builder.OpenElement(1338, "select");
        AddValueBinding(builder, 1339, homeworkSubjectId, value => homeworkSubjectId = value);
        AddOption(builder, 1342, "", "General homework");
        // Only active subjects are offered, with SubjectId as each option's value and SubjectName
        // as its label.
        foreach (var subjectOption in subjects.Where(item => item.IsActive))
            AddOption(builder, 1346, subjectOption.SubjectId, subjectOption.SubjectName);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1351, "label");
        builder.AddAttribute(1352, "class", "wide");
        builder.AddContent(1354, "Title");
        builder.OpenElement(1355, "input");
        builder.AddAttribute(1356, "maxlength", "200");
        builder.AddAttribute(1357, "placeholder", "Example: Chapter 4 practice questions");
        AddValueBinding(builder, 1358, homeworkTitle, value => homeworkTitle = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1362, "label");
        builder.AddAttribute(1363, "class", "wide");
        builder.AddContent(1365, "Instructions");
        builder.OpenElement(1366, "textarea");
        builder.AddAttribute(1367, "rows", "5");
        builder.AddAttribute(1368, "placeholder", "Describe the work students should complete");
        AddValueBinding(builder, 1369, homeworkDetails, value => homeworkDetails = value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1373, "label");
        builder.AddAttribute(1374, "class", "wide assignment-upload");
        builder.AddContent(1376, "Assignment document ");
        builder.AddMarkupContent(1377, "<small>PDF, Office document, image, ZIP, text, or CSV up to 10 MB</small>");
        builder.OpenElement(1378, "span");
        builder.AddAttribute(1379, "class", "assignment-file-picker");
        builder.AddMarkupContent(1381, "<i class=\"bi bi-cloud-arrow-up\"></i>");
        // The picker label shows a newly chosen file first, then the document already stored on
        // the assignment, and otherwise Choose document.
        AddElement(builder, 1382, "span", homeworkFile?.FileName ?? existingHomeworkFileName ?? "Choose document");
        builder.OpenComponent<InputFile>(1385);
        // InputFile raises OnChange with the chosen file, which SelectHomeworkDocumentAsync
        // handles. The accept list only filters the browser's file dialog.
        builder.AddComponentParameter(1386, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SelectHomeworkDocumentAsync));
        builder.AddComponentParameter(1387, "accept", ".pdf,.doc,.docx,.xls,.xlsx,.ppt,.pptx,.jpg,.jpeg,.png,.gif,.webp,.zip,.txt,.csv");
        builder.CloseComponent();
        builder.CloseElement();
        // A newly picked file shows its size through FormatHomeworkFileSize and its content type.
        // The current stored document name appears only when no new file has been picked.
        if (homeworkFile is not null)
        {
            builder.OpenElement(1388, "small");
            builder.AddAttribute(1389, "class", "selected-assignment-file");
            builder.AddContent(1391, FormatHomeworkFileSize(homeworkFile.Content.Length));
            builder.AddMarkupContent(1392, " · ");
            builder.AddContent(1393, homeworkFile.ContentType);
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(existingHomeworkFileName))
        {
            builder.OpenElement(1394, "small");
            builder.AddAttribute(1395, "class", "selected-assignment-file");
            builder.AddContent(1397, "Current document: ");
            builder.AddContent(1398, existingHomeworkFileName);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(1400, "label");
        builder.AddContent(1402, "Due date");
        builder.OpenElement(1403, "input");
        builder.AddAttribute(1404, "type", "date");
        // The due date is formatted and parsed as yyyy-MM-dd in the invariant culture, the shape a
        // date input uses.
        builder.AddAttribute(1405, "value", BindConverter.FormatValue(homeworkDueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(1406, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => homeworkDueDate = value, homeworkDueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1409, "label");
        builder.AddAttribute(1410, "class", "toggle-line group-active");
        AddCheckbox(builder, 1412, homeworkIsPublished, value => homeworkIsPublished = value);
        builder.AddContent(1417, " Publish to the selected class");
        builder.CloseElement();
        builder.OpenElement(1419, "label");
        builder.AddAttribute(1420, "class", "wide");
        builder.AddContent(1422, "Recipient group");
        builder.OpenElement(1423, "select");
        // Unlike the composer's saved-group select, this one only stores the id and calls no apply
        // method. The preview below looks the group up again from that id on each render.
        AddValueBinding(builder, 1424, selectedRecipientGroupId, value => selectedRecipientGroupId = value);
        AddOption(builder, 1427, "", "No additional saved group");
        foreach (var group in recipientGroups.Where(item => item.IsActive))
        {
            builder.OpenElement(1431, "option");
            builder.AddAttribute(1432, "value", group.RecipientGroupId);
            builder.AddContent(1434, group.GroupName);
            builder.AddContent(1435, " (");
            builder.AddContent(1436, group.Members.Count);
            builder.AddContent(1437, " members)");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The preview is skipped when no id is selected, or when no loaded group has that id, for
        // example after the group has been deleted.
        if (selectedRecipientGroupId.HasValue)
        {
            var selectedGroup = recipientGroups.FirstOrDefault(item => item.RecipientGroupId == selectedRecipientGroupId);
            if (selectedGroup is not null)
            {
                builder.OpenElement(1438, "div");
                builder.AddAttribute(1439, "class", "assignment-group-preview");
                AddElement(builder, 1441, "strong", selectedGroup.GroupName);
                AddElement(builder, 1444, "p", selectedGroup.Purpose);
                builder.OpenElement(1447, "span");
                builder.AddContent(1449, GroupScope(selectedGroup));
                builder.AddMarkupContent(1450, " · ");
                builder.AddContent(1451, selectedGroup.Members.Count);
                builder.AddContent(1452, " member(s)");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.OpenElement(1453, "div");
        builder.AddAttribute(1454, "class", "action-bar");
        builder.AddMarkupContent(1456, "<a class=\"secondary-action\" href=\"/communication/assignments/records\">Cancel</a>");
        builder.OpenElement(1457, "button");
        builder.AddAttribute(1458, "class", "primary-action compact");
        builder.AddAttribute(1459, "type", "button");
        builder.AddAttribute(1460, "disabled", isSavingHomework);
        builder.AddAttribute(1461, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveHomeworkAsync));
        builder.AddMarkupContent(1463, "<i class=\"bi bi-check2\"></i> ");
        builder.AddContent(1464, editingHomeworkId.HasValue ? "Update Assignment" : "Create Assignment");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(feedback))
        {
            builder.OpenElement(1465, "p");
            builder.AddAttribute(1466, "class", "feedback " + (feedbackIsError ? "error" : "success") + " action-feedback");
            builder.AddAttribute(1467, "role", "status");
            builder.AddContent(1469, feedback);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the assignment register: a table with one row per item in homeworkAssignments, or an
    /// empty state when there are none. CanManageAssignments changes the heading, the description
    /// and the New Assignment link. Each row's own CanManage decides whether edit and delete
    /// appear, and view and download are enabled for any row that has a document.
    /// </summary>
    private void RenderAssignmentRecords(RenderTreeBuilder builder)
    {
        builder.OpenElement(1470, "section");
        builder.AddAttribute(1471, "class", "workspace-section assignment-records");
        builder.OpenElement(1473, "div");
        builder.AddAttribute(1474, "class", "section-head assignment-records-head");
        builder.OpenElement(1476, "div");
        builder.AddMarkupContent(1478, "<span>Assignment records</span>");
        AddElement(builder, 1479, "h2", CanManageAssignments ? "Assignment register" : "My assignments");
        AddElement(builder, 1482, "p", CanManageAssignments
            ? "Review class scope, due dates, publication state, and ownership."
            : "View instructions and download documents published for your class or recipient groups.");
        builder.CloseElement();
        builder.OpenElement(1485, "div");
        builder.AddAttribute(1486, "class", "assignment-head-actions");
        builder.OpenElement(1488, "span");
        builder.AddAttribute(1489, "class", "record-count");
        builder.AddContent(1491, homeworkAssignments.Count);
        builder.AddContent(1492, " total");
        builder.CloseElement();
        if (CanManageAssignments)
            builder.AddMarkupContent(1493, "<a class=\"primary-action compact\" href=\"/communication/assignments/entry\"><i class=\"bi bi-plus-lg\"></i> New Assignment</a>");
        builder.CloseElement();
        builder.CloseElement();

        if (homeworkAssignments.Count == 0)
        {
            builder.AddMarkupContent(1494, "<div class=\"empty-state large\"><i class=\"bi bi-journal-check\"></i><strong>No assignments yet</strong><p>Create the first assignment for a class or recipient group.</p></div>");
        }
        else
        {
            builder.OpenElement(1495, "div");
            builder.AddAttribute(1496, "class", "assignment-table-wrap");
            builder.OpenElement(1498, "table");
            builder.AddAttribute(1499, "class", "assignment-table");
            builder.AddMarkupContent(1501, "<thead><tr><th scope=\"col\">Assignment</th><th scope=\"col\">Class</th><th scope=\"col\">Subject</th><th scope=\"col\">Due date</th><th scope=\"col\">Status</th><th scope=\"col\">Assigned by</th><th scope=\"col\" class=\"actions-heading\"><span class=\"visually-hidden\">Actions</span></th></tr></thead>");
            builder.OpenElement(1502, "tbody");
            foreach (var item in homeworkAssignments)
            {
                // Overdue is computed once per row and reused for the row class, the due-date icon
                // and the Overdue label, so all three always agree.
                var overdue = IsHomeworkOverdue(item);
                builder.OpenElement(1504, "tr");
                builder.AddAttribute(1505, "class", overdue ? "overdue-row" : null);

                builder.OpenElement(1507, "td");
                builder.AddAttribute(1508, "data-label", "Assignment");
                builder.OpenElement(1510, "div");
                builder.AddAttribute(1511, "class", "assignment-identity");
                builder.AddMarkupContent(1513, "<span class=\"assignment-icon\"><i class=\"bi bi-journal-text\"></i></span>");
                builder.OpenElement(1514, "div");
                AddElement(builder, 1516, "strong", item.Title);
                builder.OpenElement(1519, "small");
                builder.AddContent(1521, "#");
                builder.AddContent(1522, item.HomeworkId);
                // The group name and the attached file name are added to the id line only when
                // present, each after a dot separator.
                if (!string.IsNullOrWhiteSpace(item.RecipientGroupName))
                {
                    builder.OpenElement(1523, "span");
                    builder.AddMarkupContent(1525, " · ");
                    builder.AddContent(1526, item.RecipientGroupName);
                    builder.CloseElement();
                }
                if (item.HasDocument)
                {
                    builder.OpenElement(1527, "span");
                    builder.AddMarkupContent(1529, " · <i class=\"bi bi-paperclip\"></i> ");
                    builder.AddContent(1530, item.FileName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(item.Details))
                    AddElement(builder, 1531, "small", "assignment-instructions", item.Details);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(1536, "td");
                builder.AddAttribute(1537, "data-label", "Class");
                builder.OpenElement(1539, "div");
                builder.AddAttribute(1540, "class", "class-scope");
                builder.OpenElement(1542, "strong");
                builder.AddContent(1544, item.GradeName);
                builder.AddContent(1545, " ");
                // A null SectionName is shown as All sections next to the grade name.
                builder.AddContent(1546, item.SectionName ?? "All sections");
                builder.CloseElement();
                AddElement(builder, 1547, "small", item.CampusName);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(1551, "td");
                builder.AddAttribute(1552, "data-label", "Subject");
                AddElement(builder, 1554, "span", "subject-chip", item.SubjectName ?? "General");
                builder.CloseElement();

                builder.OpenElement(1559, "td");
                builder.AddAttribute(1560, "data-label", "Due date");
                builder.OpenElement(1562, "div");
                // HomeworkDueClass supplies an extra class after due-date, chosen apart from the
                // overdue flag that sets the icon.
                builder.AddAttribute(1563, "class", "due-date " + HomeworkDueClass(item));
                builder.OpenElement(1565, "i");
                builder.AddAttribute(1566, "class", "bi " + (overdue ? "bi-exclamation-circle" : "bi-calendar3"));
                builder.CloseElement();
                builder.OpenElement(1568, "span");
                // A null due date shows Not set. Otherwise the date uses the two-digit day,
                // abbreviated month and four-digit year pattern of the current culture.
                AddElement(builder, 1570, "strong", item.DueDate?.ToString("dd MMM yyyy") ?? "Not set");
                if (overdue)
                    builder.AddMarkupContent(1573, "<small>Overdue</small>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(1575, "td");
                builder.AddAttribute(1576, "data-label", "Status");
                builder.OpenElement(1578, "span");
                builder.AddAttribute(1579, "class", "status-badge " + (item.IsPublished ? "approved" : "draft"));
                builder.OpenElement(1581, "i");
                builder.AddAttribute(1582, "class", "bi " + (item.IsPublished ? "bi-check-circle" : "bi-pencil-square"));
                builder.CloseElement();
                builder.AddContent(1584, " ");
                builder.AddContent(1585, item.IsPublished ? "Published" : "Draft");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(1587, "td");
                builder.AddAttribute(1588, "data-label", "Assigned by");
                builder.OpenElement(1590, "div");
                builder.AddAttribute(1591, "class", "staff-cell");
                builder.AddMarkupContent(1593, "<span class=\"staff-avatar\"><i class=\"bi bi-person\"></i></span>");
                AddElement(builder, 1594, "span", item.StaffName);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(1598, "td");
                builder.AddAttribute(1599, "data-label", "Actions");
                builder.OpenElement(1601, "div");
                builder.AddAttribute(1602, "class", "assignment-actions");
                builder.OpenElement(1604, "button");
                builder.AddAttribute(1605, "class", "assignment-action");
                builder.AddAttribute(1606, "type", "button");
                // View and download stay disabled without a document. Their aria-labels include
                // the title because the buttons show only an icon.
                builder.AddAttribute(1607, "disabled", !item.HasDocument);
                builder.AddAttribute(1608, "title", "View assignment document");
                builder.AddAttribute(1609, "aria-label", "View document for " + item.Title);
                builder.AddAttribute(1610, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ViewHomeworkDocumentAsync(item)));
                builder.AddMarkupContent(1612, "<i class=\"bi bi-eye\"></i>");
                builder.CloseElement();
                builder.OpenElement(1613, "button");
                builder.AddAttribute(1614, "class", "assignment-action");
                builder.AddAttribute(1615, "type", "button");
                builder.AddAttribute(1616, "disabled", !item.HasDocument);
                builder.AddAttribute(1617, "title", "Download assignment document");
                builder.AddAttribute(1618, "aria-label", "Download document for " + item.Title);
                builder.AddAttribute(1619, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DownloadHomeworkDocumentAsync(item)));
                builder.AddMarkupContent(1621, "<i class=\"bi bi-download\"></i>");
                builder.CloseElement();
                // Edit and delete appear per row from item.CanManage. The edit link opens the
                // entry page with the homework id in the query string.
                if (item.CanManage)
                {
                    builder.OpenElement(1622, "a");
                    builder.AddAttribute(1623, "class", "assignment-action");
                    builder.AddAttribute(1624, "title", "Edit assignment");
                    builder.AddAttribute(1625, "aria-label", "Edit " + item.Title);
                    builder.AddAttribute(1626, "href", $"/communication/assignments/entry?id={item.HomeworkId}");
                    builder.AddMarkupContent(1628, "<i class=\"bi bi-pencil\"></i>");
                    builder.CloseElement();
                    builder.OpenElement(1629, "button");
                    builder.AddAttribute(1630, "class", "assignment-action danger");
                    builder.AddAttribute(1631, "type", "button");
                    builder.AddAttribute(1632, "title", "Delete assignment");
                    builder.AddAttribute(1633, "aria-label", "Delete " + item.Title);
                    builder.AddAttribute(1634, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteHomeworkAsync(item)));
                    builder.AddMarkupContent(1636, "<i class=\"bi bi-trash3\"></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(feedback))
        {
            builder.OpenElement(1637, "p");
            builder.AddAttribute(1638, "class", "feedback " + (feedbackIsError ? "error" : "success") + " action-feedback");
            builder.AddAttribute(1639, "role", "status");
            builder.AddContent(1641, feedback);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders four alert rule cards, each with an enable toggle and either a number field or an
    /// approval select, plus a bar whose buttons call ResetSmsRules and SaveSmsRules.
    /// EnabledRuleCount supplies the count in the header chip.
    /// </summary>
    private void RenderSmsRules(RenderTreeBuilder builder)
    {
        builder.OpenElement(1642, "section");
        builder.AddAttribute(1643, "class", "workspace-section settings-workspace");
        builder.OpenElement(1645, "div");
        builder.AddAttribute(1646, "class", "section-head");
        builder.AddMarkupContent(1648, "<div><span>Automation</span><h2>Event-driven SMS alert rules</h2></div>");
        builder.OpenElement(1649, "span");
        builder.AddAttribute(1650, "class", "status-chip");
        builder.AddContent(1652, EnabledRuleCount);
        builder.AddContent(1653, " enabled");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1655, "div");
        builder.AddAttribute(1656, "class", "settings-grid");

        builder.OpenElement(1658, "article");
        builder.AddAttribute(1659, "class", "setting-card");
        AddRuleToggle(builder, 1661, attendanceRuleEnabled, value => attendanceRuleEnabled = value, "Attendance absence", "Notify parents when a student is marked absent.");
        // AddRuleToggle uses 1661 through 1667, and AddNumberField then uses 1670 through 1678.
        // The min and max strings only set the input's attributes, here 0 to 240 minutes, and the
        // binder does not check them.
        AddNumberField(builder, 1670, "Send after", "0", "240", attendanceDelayMinutes, value => attendanceDelayMinutes = value, "Minutes after attendance is recorded");
        builder.CloseElement();

        builder.OpenElement(1682, "article");
        builder.AddAttribute(1683, "class", "setting-card");
        AddRuleToggle(builder, 1685, lateRuleEnabled, value => lateRuleEnabled = value, "Late arrival", "Notify parents when a student arrives after the threshold.");
        AddNumberField(builder, 1694, "Late threshold", "1", "120", lateThresholdMinutes, value => lateThresholdMinutes = value, "Minutes after school starts");
        builder.CloseElement();

        builder.OpenElement(1706, "article");
        builder.AddAttribute(1707, "class", "setting-card");
        AddRuleToggle(builder, 1709, feeRuleEnabled, value => feeRuleEnabled = value, "Fee overdue", "Send fee reminders after an invoice becomes overdue.");
        AddNumberField(builder, 1718, "Reminder interval", "1", "30", feeReminderDays, value => feeReminderDays = value, "Days between reminders");
        builder.CloseElement();

        builder.OpenElement(1730, "article");
        builder.AddAttribute(1731, "class", "setting-card");
        AddRuleToggle(builder, 1733, emergencyRuleEnabled, value => emergencyRuleEnabled = value, "Emergency instruction", "Allow authorized staff to trigger priority parent alerts.");
        builder.OpenElement(1742, "label");
        builder.AddContent(1744, "Approval");
        builder.OpenElement(1745, "select");
        // The approval options have no value attribute, so emergencyApproval stores the chosen
        // text, such as Principal approval.
        AddValueBinding(builder, 1746, emergencyApproval, value => emergencyApproval = value);
        AddElement(builder, 1749, "option", "Principal approval");
        AddElement(builder, 1752, "option", "Administrator approval");
        AddElement(builder, 1755, "option", "No approval required");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(1759, "div");
        builder.AddAttribute(1760, "class", "action-bar");
        builder.OpenElement(1762, "button");
        builder.AddAttribute(1763, "class", "secondary-action");
        builder.AddAttribute(1764, "type", "button");
        builder.AddAttribute(1765, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetSmsRules));
        builder.AddMarkupContent(1767, "<i class=\"bi bi-arrow-counterclockwise\"></i> Reset defaults");
        builder.CloseElement();
        builder.OpenElement(1768, "button");
        builder.AddAttribute(1769, "class", "primary-action compact");
        builder.AddAttribute(1770, "type", "button");
        builder.AddAttribute(1771, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSmsRules));
        builder.AddMarkupContent(1773, "<i class=\"bi bi-check2\"></i> Save alert rules");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(feedback))
            AddElement(builder, 1774, "p", "feedback action-feedback", feedback);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the SMS provider form: provider, sender ID, endpoint, default country code, retry
    /// limit, quiet hours and three delivery-policy flags, all bound to component fields. The
    /// header chip shows providerStatus, and the two buttons call TestSmsProvider and SaveSmsSetup.
    /// </summary>
    private void RenderSmsSetup(RenderTreeBuilder builder)
    {
        builder.OpenElement(1778, "section");
        builder.AddAttribute(1779, "class", "workspace-section settings-workspace");
        builder.OpenElement(1781, "div");
        builder.AddAttribute(1782, "class", "section-head");
        builder.AddMarkupContent(1784, "<div><span>SMS configuration</span><h2>Provider, sender, and delivery policy</h2></div>");
        AddElement(builder, 1785, "span", "status-chip", providerStatus);
        builder.CloseElement();

        builder.OpenElement(1790, "div");
        builder.AddAttribute(1791, "class", "form-grid setup-grid");
        builder.OpenElement(1793, "label");
        builder.AddContent(1795, "SMS provider");
        builder.OpenElement(1796, "select");
        // smsProvider is also a free-text field on the broadcast provider card, so it can hold
        // text that matches none of these four option labels.
        AddValueBinding(builder, 1797, smsProvider, value => smsProvider = value);
        AddElement(builder, 1800, "option", "Twilio");
        AddElement(builder, 1803, "option", "Jazz CMT");
        AddElement(builder, 1806, "option", "Telenor Business");
        AddElement(builder, 1809, "option", "Generic HTTP gateway");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1813, "label");
        builder.AddContent(1815, "Sender ID");
        builder.OpenElement(1816, "input");
        builder.AddAttribute(1817, "maxlength", "14");
        builder.AddAttribute(1818, "placeholder", "BelbeTros365");
        AddValueBinding(builder, 1819, senderId, value => senderId = value);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1823, "label");
        builder.AddAttribute(1824, "class", "wide");
        builder.AddContent(1826, "Gateway endpoint");
        builder.OpenElement(1827, "input");
        builder.AddAttribute(1828, "type", "url");
        builder.AddAttribute(1829, "placeholder", "https://provider.example/api/messages");
        AddValueBinding(builder, 1830, gatewayEndpoint, value => gatewayEndpoint = value);
        builder.CloseElement();
        builder.CloseElement();
        AddTextField(builder, 1834, "Default country code", "+92", countryCode, value => countryCode = value);
        // Passing null as the hint leaves out the small note. The retry input is limited to 0 to
        // 10 only by its attributes.
        AddNumberField(builder, 1843, "Maximum retry attempts", "0", "10", maxRetryAttempts, value => maxRetryAttempts = value, null);
        // Quiet hours are TimeOnly values exchanged as HH:mm:ss in the invariant culture.
        AddTimeField(builder, 1854, "Quiet hours start", quietHoursStart, value => quietHoursStart = value);
        AddTimeField(builder, 1863, "Quiet hours end", quietHoursEnd, value => quietHoursEnd = value);
        builder.OpenElement(1872, "fieldset");
        builder.AddAttribute(1873, "class", "wide channel-field");
        builder.AddMarkupContent(1875, "<legend>Delivery policy</legend>");
        builder.OpenElement(1876, "label");
        AddCheckbox(builder, 1878, respectQuietHours, value => respectQuietHours = value);
        builder.AddContent(1883, " Respect quiet hours");
        builder.CloseElement();
        builder.OpenElement(1884, "label");
        AddCheckbox(builder, 1886, enableDeliveryReceipts, value => enableDeliveryReceipts = value);
        builder.AddContent(1891, " Request delivery receipts");
        builder.CloseElement();
        builder.OpenElement(1892, "label");
        AddCheckbox(builder, 1894, normalizeMobileNumbers, value => normalizeMobileNumbers = value);
        builder.AddContent(1899, " Normalize mobile numbers");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(1901, "div");
        builder.AddAttribute(1902, "class", "action-bar");
        builder.OpenElement(1904, "button");
        builder.AddAttribute(1905, "class", "secondary-action");
        builder.AddAttribute(1906, "type", "button");
        builder.AddAttribute(1907, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TestSmsProvider));
        builder.AddMarkupContent(1909, "<i class=\"bi bi-activity\"></i> Test configuration");
        builder.CloseElement();
        builder.OpenElement(1910, "button");
        builder.AddAttribute(1911, "class", "primary-action compact");
        builder.AddAttribute(1912, "type", "button");
        // Save is disabled while CanSaveSmsSetup is false, and the hint below appears in the same
        // case. Test configuration has no such check.
        builder.AddAttribute(1913, "disabled", !CanSaveSmsSetup);
        builder.AddAttribute(1914, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSmsSetup));
        builder.AddMarkupContent(1916, "<i class=\"bi bi-check2\"></i> Save configuration");
        builder.CloseElement();
        builder.CloseElement();

        if (!CanSaveSmsSetup)
            builder.AddMarkupContent(1917, "<p class=\"validation-hint action-feedback\">Select a provider and enter a sender ID to save.</p>");
        if (!string.IsNullOrWhiteSpace(feedback))
            AddElement(builder, 1918, "p", "feedback action-feedback", feedback);
        builder.CloseElement();
    }

    /// <summary>
    /// Fallback body for page kinds without their own view: a heading from Definition.Title and
    /// PageHeading, and an empty-state block with ActionIcon, LifecycleTitle and
    /// LifecycleDescription.
    /// </summary>
    private void RenderLifecycle(RenderTreeBuilder builder)
    {
        builder.OpenElement(1922, "section");
        builder.AddAttribute(1923, "class", "workspace-section lifecycle-section");
        builder.OpenElement(1925, "div");
        builder.AddAttribute(1926, "class", "section-head");
        builder.OpenElement(1928, "div");
        AddElement(builder, 1930, "span", Definition.Title);
        AddElement(builder, 1933, "h2", PageHeading);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(1937, "div");
        builder.AddAttribute(1938, "class", "empty-state large");
        builder.OpenElement(1940, "i");
        builder.AddAttribute(1941, "class", "bi " + ActionIcon);
        builder.AddAttribute(1942, "aria-hidden", "true");
        builder.CloseElement();
        AddElement(builder, 1944, "strong", LifecycleTitle);
        AddElement(builder, 1947, "p", LifecycleDescription);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one element whose only child is content. The content is added as text, so strings are
    /// escaped and numbers are converted to text. It uses sequence and sequence+1, so callers leave
    /// at least two numbers before their next frame.
    /// </summary>
    private static void AddElement(RenderTreeBuilder builder, int sequence, string tag, object? content)
    {
        builder.OpenElement(sequence, tag);
        builder.AddContent(sequence + 1, content);
        builder.CloseElement();
    }

    /// <summary>
    /// Same as the overload above, with a class attribute that is left out when cssClass is null.
    /// It uses sequence through sequence+2.
    /// </summary>
    private static void AddElement(RenderTreeBuilder builder, int sequence, string tag, string? cssClass, object? content)
    {
        builder.OpenElement(sequence, tag);
        builder.AddAttribute(sequence + 1, "class", cssClass);
        builder.AddContent(sequence + 2, content);
        builder.CloseElement();
    }

    /// <summary>
    /// Writes an option with an explicit value and a label, using sequence through sequence+2. The
    /// value is taken as an object, so numeric ids and strings both render as the attribute's text.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, object value, string? text)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Adds a value attribute and a change handler to the element just opened. Attributes must come
    /// before any child content, so this is called right after OpenElement. The value is formatted
    /// with culture, or with the current culture when culture is null. On change, CreateBinder
    /// converts the text to T and passes it to setter, and if conversion fails it passes the
    /// existing value. It uses sequence and sequence+1.
    /// </summary>
    private void AddValueBinding<T>(RenderTreeBuilder builder, int sequence, T value, Action<T> setter, CultureInfo? culture = null)
    {
        builder.AddAttribute(sequence, "value", BindConverter.FormatValue(value, culture));
        builder.AddAttribute(sequence + 1, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, culture));
        // SetUpdatesAttributeName marks value as the attribute this handler keeps in sync. The
        // framework then treats the element's live value as current after a user edit and does not
        // overwrite it with a stale rendered value.
        builder.SetUpdatesAttributeName("value");
    }

    /// <summary>
    /// Writes a checkbox bound to a bool through setter, using sequence through sequence+3. The
    /// checked attribute is present only when value is true, because a false boolean attribute is
    /// left out.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setter)
    {
        builder.OpenElement(sequence, "input");
        builder.AddAttribute(sequence + 1, "type", "checkbox");
        builder.AddAttribute(sequence + 2, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(sequence + 3, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a labelled text input with an optional hint. It uses sequence through sequence+6,
    /// with the hint at +6 as markup, so the next block starts at +7 or later. Every caller in this
    /// file leaves eight.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string placeholder, string value, Action<string> setter, string? hint = null)
    {
        builder.OpenElement(sequence, "label");
        builder.AddContent(sequence + 1, label);
        builder.OpenElement(sequence + 2, "input");
        builder.AddAttribute(sequence + 3, "placeholder", placeholder);
        AddValueBinding(builder, sequence + 4, value, setter);
        builder.CloseElement();
        if (hint is not null)
            builder.AddMarkupContent(sequence + 6, $"<small>{hint}</small>");
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a labelled number input. The bounds are passed as strings for the min and max
    /// attributes, and binding uses the invariant culture so the value is parsed the same way in
    /// any locale. It uses sequence through sequence+8.
    /// </summary>
    private void AddNumberField(RenderTreeBuilder builder, int sequence, string label, string min, string max, int value, Action<int> setter, string? hint)
    {
        builder.OpenElement(sequence, "label");
        builder.AddContent(sequence + 1, label);
        builder.OpenElement(sequence + 2, "input");
        builder.AddAttribute(sequence + 3, "type", "number");
        builder.AddAttribute(sequence + 4, "min", min);
        builder.AddAttribute(sequence + 5, "max", max);
        AddValueBinding(builder, sequence + 6, value, setter, CultureInfo.InvariantCulture);
        builder.CloseElement();
        if (hint is not null)
            builder.AddMarkupContent(sequence + 8, $"<small>{hint}</small>");
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a labelled time input bound to a TimeOnly in HH:mm:ss with the invariant culture, so
    /// 21:30 is written as 21:30:00. It uses sequence through sequence+5.
    /// </summary>
    private void AddTimeField(RenderTreeBuilder builder, int sequence, string label, TimeOnly value, Action<TimeOnly> setter)
    {
        builder.OpenElement(sequence, "label");
        builder.AddContent(sequence + 1, label);
        builder.OpenElement(sequence + 2, "input");
        builder.AddAttribute(sequence + 3, "type", "time");
        builder.AddAttribute(sequence + 4, "value", BindConverter.FormatValue(value, "HH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(sequence + 5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "HH:mm:ss", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a toggle label: its class, a checkbox at +2 through +5, and the title and description
    /// spliced into markup at +6. It uses sequence through sequence+6.
    /// </summary>
    private void AddRuleToggle(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setter, string title, string description)
    {
        builder.OpenElement(sequence, "label");
        builder.AddAttribute(sequence + 1, "class", "toggle-line");
        AddCheckbox(builder, sequence + 2, value, setter);
        builder.AddMarkupContent(sequence + 6, $"<span><strong>{title}</strong><small>{description}</small></span>");
        builder.CloseElement();
    }
}
