/*
 * Renders a page for viewing, searching, paging and editing the members of one recipient group,
 * reachable under the messages, broadcasts and assignments areas of the communication section.
 * After the first render it initializes the API client, checks sign-in and role access, loads
 * every group and selects the first one. The toolbar picks the group and sets the search text and
 * page size, and these drive a filtered, sorted and paged member table. A side form adds an
 * outside contact, and each table row can remove its member. After each successful change the
 * group list is reloaded from the API, and the selected group is found again by its id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Route("/communication/messages/groups/members")]
[Route("/communication/broadcasts/groups/members")]
[Route("/communication/assignments/groups/members")]
public class RecipientGroupMembers : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every rendered element, including elements written inside
    /// raw markup strings, so it must stay a valid attribute name.
    /// </summary>
    private const string Scope = "b-6s47w3p4jl";

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Stays false until the first-render setup in OnAfterRenderAsync finishes, and until then
    /// BuildRenderTree shows only the loading state.
    /// </summary>
    private bool initialized;
    private bool isSaving;
    private bool feedbackIsError;
    private string searchText = string.Empty;
    private string contactName = string.Empty;
    private string contactPhone = string.Empty;
    private string contactEmail = string.Empty;
    private string feedback = string.Empty;
    private int pageSize = 20;
    private int currentPage = 1;
    private IReadOnlyCollection<RecipientGroupResponse> groups = Array.Empty<RecipientGroupResponse>();
    /// <summary>
    /// Holds the id bound to the group dropdown, while selectedGroup holds the matching object from
    /// groups, resolved again by SelectGroup and LoadGroupsAsync.
    /// </summary>
    private long? selectedGroupId;
    private RecipientGroupResponse? selectedGroup;

    /// <summary>
    /// Takes the second segment of the base-relative path, so
    /// "communication/broadcasts/groups/members" gives "broadcasts". It falls back to "messages"
    /// when the path has fewer than two segments.
    /// </summary>
    private string ModuleKey =>
        Navigation.ToBaseRelativePath(Navigation.Uri).Split('/', StringSplitOptions.RemoveEmptyEntries).ElementAtOrDefault(1) ?? "messages";
    private string GroupsRoute => $"/communication/{ModuleKey}/groups";

    /// <summary>
    /// Access is checked against the module's root route, not this members route, so it follows
    /// whatever rule covers that module. When there is no session, null roles and permissions are
    /// passed.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute($"/communication/{ModuleKey}", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// Returns an empty array when no group is selected. The trimmed search text is matched without
    /// regard to case against name, type, detail and contact, and a null contact counts as empty.
    /// Results are sorted by type and then by name. Every access runs the query again on the
    /// current state.
    /// </summary>
    private IReadOnlyList<RecipientGroupMemberResponse> FilteredMembers =>
        selectedGroup?.Members
            .Where(member => string.IsNullOrWhiteSpace(searchText) || new[]
                {
                    member.Name, member.MemberType, member.Detail, member.Contact ?? string.Empty
                }.Any(value => value.Contains(searchText.Trim(), StringComparison.OrdinalIgnoreCase)))
            .OrderBy(member => member.MemberType)
            .ThenBy(member => member.Name)
            .ToArray()
        ?? Array.Empty<RecipientGroupMemberResponse>();

    /// <summary>
    /// With page 3 and a size of 20, this skips 40 members and takes the next 20.
    /// </summary>
    private IEnumerable<RecipientGroupMemberResponse> PagedMembers =>
        FilteredMembers.Skip((currentPage - 1) * pageSize).Take(pageSize);

    /// <summary>
    /// The states are checked in order: loading, then not signed in, then no access, then the
    /// toolbar with either a prompt or the grid and form. Feedback appears only in that last
    /// branch. Sequence numbers are fixed literals for each source position, which the renderer
    /// uses to compare one render with the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Group Members")));
        builder.CloseComponent();

        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "member-page");
        builder.AddAttribute(5, Scope);

        BuildHeader(builder);

        builder.OpenComponent<CommunicationModuleTabs>(6);
        builder.CloseComponent();

        if (!initialized)
        {
            builder.AddMarkupContent(7, $"<section class=\"member-state\" {Scope}><span class=\"spinner\" {Scope}></span> Loading group members...</section>");
        }
        else if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(8, $"<section class=\"member-state\" {Scope}>Sign in to manage recipient group members.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(9, $"<section class=\"member-state\" {Scope}>You do not have access to recipient groups.</section>");
        }
        else
        {
            BuildToolbar(builder);

            if (selectedGroup is null)
            {
                builder.AddMarkupContent(80, $"<section class=\"member-state large\" {Scope}><i class=\"bi bi-people\" {Scope}></i><strong {Scope}>Select a recipient group</strong><p {Scope}>Choose a group to view and manage its members.</p></section>");
            }
            else
            {
                builder.OpenElement(81, "section");
                builder.AddAttribute(82, "class", "member-layout");
                builder.AddAttribute(83, Scope);
                BuildMemberGrid(builder, selectedGroup);
                BuildContactForm(builder);
                builder.CloseElement();
            }

            // When feedbackIsError is false, the class becomes "feedback " with a trailing space
            // and no error class.
            if (!string.IsNullOrWhiteSpace(feedback))
            {
                builder.OpenElement(195, "p");
                builder.AddAttribute(196, "class", "feedback " + (feedbackIsError ? "error" : null));
                builder.AddAttribute(197, "role", "status");
                builder.AddAttribute(198, Scope);
                builder.AddContent(199, feedback);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The back link uses GroupsRoute, so it returns to the group list of the same module the page
    /// was opened from.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(10, "header");
        builder.AddAttribute(11, "class", "member-head");
        builder.AddAttribute(12, Scope);
        builder.AddMarkupContent(13, $"<div {Scope}><span {Scope}>Communication Portal / Recipient Groups</span><h1 {Scope}>Group Members</h1><p {Scope}>Review membership, remove people, and add external contacts.</p></div>");
        builder.OpenElement(14, "a");
        builder.AddAttribute(15, "class", "back-link");
        builder.AddAttribute(16, "href", GroupsRoute);
        builder.AddAttribute(17, Scope);
        builder.AddMarkupContent(18, $"<i class=\"bi bi-arrow-left\" {Scope}></i> Recipient Groups");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "member-toolbar");
        builder.AddAttribute(23, Scope);

        builder.OpenElement(24, "label");
        builder.AddAttribute(25, Scope);
        builder.AddContent(26, "Recipient group ");
        builder.OpenElement(27, "select");
        // A null id formats to an empty value and matches the placeholder option. Choosing the
        // placeholder binds back to null, and SelectGroup then clears selectedGroup.
        builder.AddAttribute(28, "value", BindConverter.FormatValue(selectedGroupId));
        builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (long? value) =>
        {
            selectedGroupId = value;
            SelectGroup();
        }, selectedGroupId));
        // Tells the renderer that this handler updates "value", so the element's value stays in
        // sync with the bound field.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(30, Scope);
        builder.OpenElement(31, "option");
        builder.AddAttribute(32, "value");
        builder.AddAttribute(33, Scope);
        builder.AddContent(34, "Select a group");
        builder.CloseElement();
        foreach (var group in groups)
        {
            builder.OpenElement(35, "option");
            builder.AddAttribute(36, "value", group.RecipientGroupId);
            builder.AddAttribute(37, Scope);
            // The label shows the group's full member count, for example "Parents (12)".
            builder.AddContent(38, $"{group.GroupName} ({group.Members.Count})");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "label");
        builder.AddAttribute(44, Scope);
        builder.AddContent(45, "Search members");
        builder.OpenElement(46, "input");
        builder.AddAttribute(47, "placeholder", "Name, type, phone, email");
        builder.AddAttribute(48, "value", BindConverter.FormatValue(searchText));
        // Bound to oninput, so the filter runs on each keystroke. The page goes back to 1 so that
        // a shorter result is not left on a page past its end.
        builder.AddAttribute(49, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) =>
        {
            searchText = value!;
            ResetPage();
        }, searchText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(50, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(52, "label");
        builder.AddAttribute(53, "class", "entries-control");
        builder.AddAttribute(54, Scope);
        builder.AddContent(55, "Show ");
        builder.OpenElement(56, "select");
        builder.AddAttribute(57, "value", BindConverter.FormatValue(pageSize));
        // The options have no value attribute, so the option text, such as "50", is what binds and
        // is parsed to int. Changing the size resets to page 1.
        builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
        {
            pageSize = value;
            ResetPage();
        }, pageSize));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(59, Scope);
        foreach (var size in new[] { "10", "20", "50", "100" })
        {
            builder.OpenElement(60, "option");
            builder.AddAttribute(61, Scope);
            builder.AddContent(62, size);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddContent(72, " entries");
        builder.CloseElement();

        // This total is the unfiltered member count, while the grid header counts only the members
        // that pass the search.
        if (selectedGroup is not null)
        {
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "group-summary");
            builder.AddAttribute(75, Scope);
            builder.OpenElement(76, "span");
            builder.AddAttribute(77, Scope);
            builder.AddContent(78, selectedGroup.Members.Count);
            builder.CloseElement();
            builder.AddMarkupContent(79, $"<small {Scope}>Total members</small>");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The header shows the filtered count, the body shows only the current page of it, and the
    /// pager works from that same filtered total.
    /// </summary>
    private void BuildMemberGrid(RenderTreeBuilder builder, RecipientGroupResponse group)
    {
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "member-grid-panel");
        builder.AddAttribute(86, Scope);

        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "section-head");
        builder.AddAttribute(89, Scope);
        builder.OpenElement(90, "div");
        builder.AddAttribute(91, Scope);
        builder.AddMarkupContent(92, $"<span {Scope}>Member directory</span>");
        builder.OpenElement(93, "h2");
        builder.AddAttribute(94, Scope);
        builder.AddContent(95, group.GroupName);
        builder.CloseElement();
        builder.OpenElement(96, "p");
        builder.AddAttribute(97, Scope);
        builder.AddContent(98, group.Purpose);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(99, "strong");
        builder.AddAttribute(100, Scope);
        builder.AddContent(101, FilteredMembers.Count);
        builder.AddContent(102, " shown");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(104, "div");
        builder.AddAttribute(105, "class", "member-table-wrap");
        builder.AddAttribute(106, Scope);
        builder.OpenElement(107, "table");
        builder.AddAttribute(108, Scope);
        builder.AddMarkupContent(109, $"<thead {Scope}><tr {Scope}><th {Scope}>Name</th><th {Scope}>Type</th><th {Scope}>Details</th><th {Scope}>Phone / Email</th><th class=\"action-column\" {Scope}>Action</th></tr></thead>");
        builder.OpenElement(110, "tbody");
        builder.AddAttribute(111, Scope);
        foreach (var member in PagedMembers)
        {
            builder.OpenElement(112, "tr");
            builder.AddAttribute(113, Scope);

            builder.OpenElement(114, "td");
            builder.AddAttribute(115, Scope);
            builder.OpenElement(116, "strong");
            builder.AddAttribute(117, Scope);
            builder.AddContent(118, member.Name);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(120, "td");
            builder.AddAttribute(121, Scope);
            builder.OpenElement(122, "span");
            // The lower-cased member type is added as a CSS class, so "Teacher" gives "type-badge
            // teacher".
            builder.AddAttribute(123, "class", "type-badge " + member.MemberType.ToLowerInvariant());
            builder.AddAttribute(124, Scope);
            builder.AddContent(125, member.MemberType);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(127, "td");
            builder.AddAttribute(128, Scope);
            builder.AddContent(129, member.Detail);
            builder.CloseElement();

            builder.OpenElement(131, "td");
            builder.AddAttribute(132, Scope);
            // A blank or null contact is shown as a dash.
            builder.AddContent(133, string.IsNullOrWhiteSpace(member.Contact) ? "-" : member.Contact);
            builder.CloseElement();

            builder.OpenElement(135, "td");
            builder.AddAttribute(136, "class", "action-column");
            builder.AddAttribute(137, Scope);
            builder.OpenElement(138, "button");
            builder.AddAttribute(139, "class", "delete-member");
            builder.AddAttribute(140, "title", "Remove member from group");
            // The lambda captures this iteration's member, so each button removes the member of
            // its own row.
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteMemberAsync(member)));
            builder.AddAttribute(142, Scope);
            builder.AddMarkupContent(143, $"<i class=\"bi bi-trash3\" {Scope}></i>");
            builder.AddMarkupContent(144, $"<span {Scope}>Remove</span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        // This row also appears when the group has no members at all, not only when the search
        // matches nothing.
        if (FilteredMembers.Count == 0)
        {
            builder.AddMarkupContent(145, $"<tr {Scope}><td colspan=\"5\" class=\"empty-row\" {Scope}>No members match the current search.</td></tr>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddContent(147, GridPager(FilteredMembers.Count));
        builder.CloseElement();
    }

    /// <summary>
    /// The inputs bind on onchange, so the fields update when an edit is committed rather than on
    /// every keystroke. The maxlength values limit entry in the browser only.
    /// </summary>
    private void BuildContactForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(149, "aside");
        builder.AddAttribute(150, "class", "contact-form");
        builder.AddAttribute(151, Scope);
        builder.AddMarkupContent(152, $"<div {Scope}><span {Scope}>New member</span><h2 {Scope}>Add contact</h2><p {Scope}>Add someone who is not in the student, parent, teacher, or staff directory.</p></div>");

        builder.OpenElement(153, "label");
        builder.AddAttribute(154, Scope);
        builder.AddContent(155, "Name ");
        builder.AddMarkupContent(156, $"<em {Scope}>*</em>");
        builder.OpenElement(157, "input");
        builder.AddAttribute(158, "maxlength", "150");
        builder.AddAttribute(159, "placeholder", "Full name");
        builder.AddAttribute(160, "value", BindConverter.FormatValue(contactName));
        builder.AddAttribute(161, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => contactName = value!, contactName));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(162, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(164, "label");
        builder.AddAttribute(165, Scope);
        builder.AddContent(166, "Phone number");
        builder.OpenElement(167, "input");
        builder.AddAttribute(168, "maxlength", "30");
        builder.AddAttribute(169, "type", "tel");
        builder.AddAttribute(170, "placeholder", "Mobile or telephone");
        builder.AddAttribute(171, "value", BindConverter.FormatValue(contactPhone));
        builder.AddAttribute(172, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => contactPhone = value!, contactPhone));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(173, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(175, "label");
        builder.AddAttribute(176, Scope);
        builder.AddContent(177, "Email address");
        builder.OpenElement(178, "input");
        builder.AddAttribute(179, "maxlength", "150");
        builder.AddAttribute(180, "type", "email");
        builder.AddAttribute(181, "placeholder", "name@example.com");
        builder.AddAttribute(182, "value", BindConverter.FormatValue(contactEmail));
        builder.AddAttribute(183, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => contactEmail = value!, contactEmail));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(184, Scope);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(186, "button");
        builder.AddAttribute(187, "class", "add-contact");
        // Disabled while a save is running, so repeated clicks cannot send duplicate add requests.
        builder.AddAttribute(188, "disabled", isSaving);
        builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddContactAsync));
        builder.AddAttribute(190, Scope);
        builder.AddMarkupContent(191, $"<i class=\"bi bi-person-plus\" {Scope}></i> ");
        builder.AddContent(192, isSaving ? "Adding..." : "Add to Group");
        builder.CloseElement();

        builder.AddMarkupContent(194, $"<small {Scope}>Enter at least one phone number or email address.</small>");
        builder.CloseElement();
    }

    /// <summary>
    /// Runs its setup once, after the first render, so the first render always shows the loading
    /// state. If the user has no groups, the selected id becomes null and the prompt to select a
    /// group is shown. The final StateHasChanged is needed to re-render out of the loading state.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            await LoadGroupsAsync();
            selectedGroupId = groups.FirstOrDefault()?.RecipientGroupId;
            SelectGroup();
        }
        initialized = true;
        StateHasChanged();
    }

    /// <summary>
    /// The id is saved before the fetch so that selectedGroup can point at the refreshed object and
    /// its new member list. If that group is no longer returned, selectedGroup becomes null but
    /// selectedGroupId is kept.
    /// </summary>
    private async Task LoadGroupsAsync()
    {
        var currentId = selectedGroupId;
        groups = await ApiClient.GetRecipientGroupsAsync();
        selectedGroup = currentId.HasValue ? groups.FirstOrDefault(group => group.RecipientGroupId == currentId) : null;
    }

    /// <summary>
    /// Clears any old feedback so that a message about the previous group is not shown under the
    /// new one.
    /// </summary>
    private void SelectGroup()
    {
        ResetPage();
        selectedGroup = selectedGroupId.HasValue ? groups.FirstOrDefault(group => group.RecipientGroupId == selectedGroupId) : null;
        feedback = string.Empty;
    }

    /// <summary>
    /// The &amp;&amp; binds tighter than ||, so the check fails when the name is blank or when both
    /// phone and email are blank. For example, name "A", an empty phone and email "x@y" passes.
    /// Nothing happens without a selected group.
    /// </summary>
    private async Task AddContactAsync()
    {
        if (selectedGroup is null) return;
        if (string.IsNullOrWhiteSpace(contactName) || string.IsNullOrWhiteSpace(contactPhone) && string.IsNullOrWhiteSpace(contactEmail))
        {
            feedback = "Name and at least one phone number or email address are required.";
            feedbackIsError = true;
            return;
        }
        // Clears any previous message before the request so that an old error is not left beside a
        // new result.
        isSaving = true;
        feedback = string.Empty;
        feedbackIsError = false;
        try
        {
            // The name is trimmed, and a blank phone or email is sent as null through Clean.
            var result = await ApiClient.AddRecipientGroupContactAsync(
                selectedGroup.RecipientGroupId,
                new AddRecipientGroupContactRequest(
                    contactName.Trim(),
                    Clean(contactPhone),
                    Clean(contactEmail)));
            // A missing Member is treated as failure. The API error text is shown if there is one,
            // and the form fields are kept so the user can correct them.
            if (result.Member is null)
            {
                feedback = result.Error ?? "Contact could not be added.";
                feedbackIsError = true;
                return;
            }
            // Reloads all groups so the table, the dropdown counts and the total reflect the new
            // member. It then returns to page 1.
            await LoadGroupsAsync();
            ResetPage();
            contactName = contactPhone = contactEmail = string.Empty;
            feedback = $"{result.Member.Name} added to {selectedGroup.GroupName}.";
        }
        finally
        {
            // Runs on every exit path, including the early return and any exception, so the button
            // is enabled again.
            isSaving = false;
        }
    }

    /// <summary>
    /// Asks through the browser's confirm dialog, and cancelling leaves everything unchanged. After
    /// a successful delete the current page is clamped rather than reset. With 41 members, a page
    /// size of 20 and page 3, one removal leaves 40 members and 2 pages, so the page moves to 2.
    /// </summary>
    private async Task DeleteMemberAsync(RecipientGroupMemberResponse member)
    {
        if (selectedGroup is null ||
            !await JS.InvokeAsync<bool>("confirm", $"Remove '{member.Name}' from {selectedGroup.GroupName}?")) return;
        var result = await ApiClient.DeleteRecipientGroupMemberAsync(selectedGroup.RecipientGroupId, member.RecipientGroupMemberId);
        // On failure no reload happens and the table stays as it was.
        if (!result.Success)
        {
            feedback = result.Error ?? "Member could not be removed.";
            feedbackIsError = true;
            return;
        }
        await LoadGroupsAsync();
        ClampPage(FilteredMembers.Count);
        feedback = $"{member.Name} removed from {selectedGroup.GroupName}.";
        feedbackIsError = false;
    }

    private void ResetPage() => currentPage = 1;
    /// <summary>
    /// Never returns less than 1, so an empty list still has page 1. A total of 45 with a size of
    /// 20 gives ceil(2.25), which is 3.
    /// </summary>
    private int PageCount(int total) => Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
    private void ClampPage(int total) => currentPage = Math.Min(currentPage, PageCount(total));
    /// <summary>
    /// Stops at 1, and NextPage stops at the last page for the total it is given.
    /// </summary>
    private void PreviousPage() => currentPage = Math.Max(1, currentPage - 1);
    private void NextPage(int total) => currentPage = Math.Min(PageCount(total), currentPage + 1);

    /// <summary>
    /// With a total of 45, page 3 and a size of 20, the text reads "Showing 41 to 45 of 45
    /// records". A total of 0 shows "Showing 0 to 0 of 0 records".
    /// </summary>
    private RenderFragment GridPager(int total) => builder =>
    {
        builder.OpenElement(200, "div");
        builder.AddAttribute(201, "class", "grid-pager");
        builder.AddAttribute(202, Scope);
        builder.OpenElement(203, "span");
        builder.AddAttribute(204, Scope);
        builder.AddContent(205, $"Showing {(total == 0 ? 0 : (currentPage - 1) * pageSize + 1)} to {Math.Min(currentPage * pageSize, total)} of {total} records");
        builder.CloseElement();
        builder.OpenElement(212, "span");
        builder.AddAttribute(213, "class", "grid-pager-actions");
        builder.AddAttribute(214, Scope);
        builder.OpenElement(215, "button");
        builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPage));
        builder.AddAttribute(217, "disabled", currentPage <= 1);
        builder.AddAttribute(218, Scope);
        builder.AddContent(219, "Previous");
        builder.CloseElement();
        builder.OpenElement(220, "span");
        builder.AddAttribute(221, "class", "grid-page-number");
        builder.AddAttribute(222, Scope);
        builder.AddContent(223, currentPage);
        builder.CloseElement();
        builder.OpenElement(224, "button");
        // The total is captured when the pager renders, so Next uses the filtered count of that
        // render.
        builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NextPage(total)));
        builder.AddAttribute(226, "disabled", currentPage >= PageCount(total));
        builder.AddAttribute(227, Scope);
        builder.AddContent(228, "Next");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Turns blank input into null and trims everything else.
    /// </summary>
    private static string? Clean(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
