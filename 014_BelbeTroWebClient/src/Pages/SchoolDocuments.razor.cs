/*
 * Renders an admin page that issues school leaving certificates and teacher experience letters
 * through the API client and shows a printable preview of the issued record. After the first
 * render, OnAfterRenderAsync initializes the API client, picks teacher mode from the URL, and
 * loads staff and the school name. Form fields write straight into private fields through change
 * binders. IssueAsync sends those fields as one request and stores the returned document, which
 * RenderPreview turns into certificate text, and PrintAsync switches the page into print mode
 * before calling a browser print helper. Changing mode, student or teacher clears the stored
 * document so the preview does not outlive the subject it was issued for.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static BelbeTro.Web.Client.RoleAccessMatrix;

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// All four routes render this one component; only a URL containing teacher-experience-letter
    /// starts in teacher mode (see OnAfterRenderAsync), and the rest start with the student
    /// certificate.
    /// </summary>
    [Route("/documents/certificates")]
    [Route("/documents/school-leaving-certificate")]
    [Route("/documents/student-leave-certificate")]
    [Route("/documents/teacher-experience-letter")]
    public class SchoolDocuments : ComponentBase
    {
        /// <summary>
        /// Document type codes sent in the issue request and compared with the returned document's
        /// DocumentType; documentType only ever holds one of these two, since SelectMode is called
        /// with nothing else.
        /// </summary>
        private const string StudentDocumentType = "SchoolLeavingCertificate";
        private const string TeacherDocumentType = "TeacherExperienceLetter";
        /// <summary>
        /// Attribute stamped on every rendered element; the literal markup strings repeat the same
        /// text inline, so changing this constant means changing those strings as well.
        /// </summary>
        private const string ScopeAttribute = "b-gvtb8c0etr";

        /// <summary>
        /// Guards the one-time setup in OnAfterRenderAsync.
        /// </summary>
        private bool initialized;
        private bool isLoading;
        private bool isSaving;
        /// <summary>
        /// True only while PrintAsync runs; adds the print-mode class to the page root.
        /// </summary>
        private bool isPrintMode;
        /// <summary>
        /// Status text shown above the workspace: an exception message, the server's result
        /// message, or the success line built in IssueAsync; cleared by ClearPreview and at the
        /// start of each load or issue.
        /// </summary>
        private string message;
        private string documentType = StudentDocumentType;
        /// <summary>
        /// Shown in the preview header until GetSchoolNameAsync replaces it; a failed load keeps
        /// the previous value.
        /// </summary>
        private string schoolName = "BelbeTro";
        /// <summary>
        /// Zero means no student or teacher chosen, and CanIssue rejects zero.
        /// </summary>
        private long studentId;
        private long staffId;
        /// <summary>
        /// Defaults to today and is also the latest date the leaving and experience date pickers
        /// offer.
        /// </summary>
        private DateOnly issueDate = DateOnly.FromDateTime(DateTime.Today);
        /// <summary>
        /// Nullable because clearing a date input binds null, which makes CanIssue false.
        /// </summary>
        private DateOnly? leavingDate = DateOnly.FromDateTime(DateTime.Today);
        private DateOnly? experienceEndDate = DateOnly.FromDateTime(DateTime.Today);
        /// <summary>
        /// Default text for student mode; SelectMode replaces it with the default for whichever
        /// mode is chosen.
        /// </summary>
        private string purpose = "official school record";
        private string leavingReason = "On request";
        private string conduct = "good";
        private string signatoryName = "Principal";
        private string signatoryTitle = "Principal";
        private IReadOnlyCollection<StaffMemberResponse> staff = [];
        /// <summary>
        /// Document returned by the last successful issue; non-null means the preview is rendered.
        /// </summary>
        private SchoolDocumentResponse issuedDocument;

        [Inject] private NavigationManager Navigation { get; set; }
        [Inject] private IJSRuntime Js { get; set; }
        [Inject] private BelbeTroApiClient ApiClient { get; set; }

        /// <summary>
        /// Every route checks access against the certificates route, so all four share one role
        /// rule. Until ApiClient.InitializeAsync has run in OnAfterRenderAsync, this reflects
        /// whatever state the client has at that point.
        /// </summary>
        private bool HasAccess => ApiClient.IsAuthenticated
            && CanAccessRoute("/documents/certificates", ApiClient.Session?.Roles);

        /// <summary>
        /// Follows the current mode, not the issued document; it still matches the preview because
        /// switching mode clears issuedDocument and IssueAsync drops results that arrive after a
        /// switch.
        /// </summary>
        private string DocumentTitle => documentType == StudentDocumentType
            ? "School Leaving Certificate"
            : "Teacher Experience Letter";

        /// <summary>
        /// Re-evaluated on each render: only active teaching staff, ordered by name, feed the
        /// teacher select.
        /// </summary>
        private IEnumerable<StaffMemberResponse> TeachingStaff => staff
            .Where(row => row.IsTeachingStaff && row.IsActive)
            .OrderBy(row => row.StaffName);

        /// <summary>
        /// Drives both the issue button's disabled state and the guard in IssueAsync. Example:
        /// student mode with studentId 12 and a cleared leaving date gives false.
        /// </summary>
        private bool CanIssue => documentType == StudentDocumentType
            ? studentId > 0 && leavingDate is not null
            : staffId > 0 && experienceEndDate is not null;

        /// <summary>
        /// Sequence numbers are fixed literals so the renderer can match frames between renders;
        /// helpers are wrapped in regions so their own numbering can restart at zero without
        /// colliding with these.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // PageTitle sets the browser tab title from its child content.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Documents & Certificates")));
            builder.CloseComponent();

            builder.OpenElement(2, "main");
            // With print mode off this yields the class string with a trailing space, which the
            // browser ignores.
            builder.AddAttribute(3, "class", "documents-page " + (isPrintMode ? "print-mode" : null));
            builder.AddAttribute(4, ScopeAttribute);

            builder.OpenRegion(5);
            RenderPageHeader(builder);
            builder.CloseRegion();

            // Without access only the header and a notice render: no tabs, form or preview.
            if (!HasAccess)
            {
                builder.AddMarkupContent(6, "<section class=\"state screen-only\" b-gvtb8c0etr>Administrator access is required to issue school documents.</section>");
            }
            else
            {
                builder.OpenRegion(7);
                RenderModeTabs(builder);
                builder.CloseRegion();

                // Whitespace-only messages are treated as no message.
                if (!string.IsNullOrWhiteSpace(message))
                {
                    builder.OpenElement(8, "div");
                    builder.AddAttribute(9, "class", "screen-only");
                    builder.AddAttribute(10, ScopeAttribute);
                    builder.OpenComponent<ActionableStatus>(11);
                    builder.AddComponentParameter(12, "Message", message);
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.OpenRegion(13);
                RenderWorkspace(builder);
                builder.CloseRegion();

                // The area below the form holds either the issued document or a placeholder.
                if (issuedDocument is not null)
                {
                    builder.OpenRegion(14);
                    RenderPreview(builder, issuedDocument);
                    builder.CloseRegion();
                }
                else
                {
                    builder.AddMarkupContent(15, "<section class=\"empty-preview screen-only\" b-gvtb8c0etr><i class=\"bi bi-file-earmark-text\" b-gvtb8c0etr></i><h2 b-gvtb8c0etr>No document issued</h2><p b-gvtb8c0etr>Complete the form to create an audited print preview.</p></section>");
                }
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Header with a refresh button that reloads staff and the school name; the button is
        /// disabled while isLoading is true.
        /// </summary>
        private void RenderPageHeader(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "header");
            builder.AddAttribute(1, "class", "page-head screen-only");
            builder.AddAttribute(2, ScopeAttribute);
            builder.AddMarkupContent(3, "<div b-gvtb8c0etr><span b-gvtb8c0etr>School Administration</span><h1 b-gvtb8c0etr>Documents &amp; Certificates</h1><p b-gvtb8c0etr>Issue audited school leaving certificates and teacher experience letters.</p></div>");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "class", "icon-button");
            // The event callback renders when LoadAsync first yields and again when it completes,
            // so the loading state and the results appear without an explicit StateHasChanged.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            builder.AddAttribute(7, "disabled", isLoading);
            builder.AddAttribute(8, "title", "Refresh source data");
            builder.AddAttribute(9, "aria-label", "Refresh source data");
            builder.AddAttribute(10, ScopeAttribute);
            builder.AddMarkupContent(11, "<i class=\"bi bi-arrow-clockwise\" b-gvtb8c0etr></i>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Tab buttons switch between the two document types; the active class marks the current
        /// mode, and a null class value leaves the attribute off.
        /// </summary>
        private void RenderModeTabs(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mode-tabs screen-only");
            builder.AddAttribute(2, "role", "tablist");
            builder.AddAttribute(3, "aria-label", "Document type");
            builder.AddAttribute(4, ScopeAttribute);

            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", documentType == StudentDocumentType ? "active" : null);
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMode(StudentDocumentType)));
            builder.AddAttribute(8, ScopeAttribute);
            builder.AddMarkupContent(9, "<i class=\"bi bi-mortarboard\" b-gvtb8c0etr></i> School Leaving Certificate");
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", documentType == TeacherDocumentType ? "active" : null);
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectMode(TeacherDocumentType)));
            builder.AddAttribute(14, ScopeAttribute);
            builder.AddMarkupContent(15, "<i class=\"bi bi-person-vcard\" b-gvtb8c0etr></i> Teacher Experience Letter");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// While loading, a status line replaces the form; otherwise the mode-specific fields come
        /// first, then the fields both modes share, then the action buttons, with the audit notice
        /// beside them.
        /// </summary>
        private void RenderWorkspace(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "workspace screen-only");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "form-panel");
            builder.AddAttribute(5, ScopeAttribute);

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "panel-head");
            builder.AddAttribute(8, ScopeAttribute);
            builder.AddMarkupContent(9, "<span b-gvtb8c0etr>Document details</span>");
            builder.OpenElement(10, "h2");
            builder.AddAttribute(11, ScopeAttribute);
            builder.AddContent(12, DocumentTitle);
            builder.CloseElement();
            builder.CloseElement();

            if (isLoading)
            {
                builder.AddMarkupContent(13, "<div class=\"state\" b-gvtb8c0etr>Loading students, leave requests, and staff...</div>");
            }
            else
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "form-grid");
                builder.AddAttribute(16, ScopeAttribute);

                if (documentType == StudentDocumentType)
                {
                    builder.OpenRegion(17);
                    RenderStudentFields(builder);
                    builder.CloseRegion();
                }
                else
                {
                    builder.OpenRegion(18);
                    RenderTeacherFields(builder);
                    builder.CloseRegion();
                }

                builder.OpenRegion(19);
                RenderCommonFields(builder);
                builder.CloseRegion();

                builder.CloseElement();

                builder.OpenRegion(20);
                RenderFormActions(builder);
                builder.CloseRegion();
            }

            builder.CloseElement();

            builder.AddMarkupContent(21, "<aside class=\"audit-panel\" b-gvtb8c0etr><span b-gvtb8c0etr>Controlled issuance</span><h2 b-gvtb8c0etr>Print only after issue</h2><p b-gvtb8c0etr>The certificate number and issue record are created before preview. Identity, class, departure, and employment facts are resolved from the database.</p></aside>");

            builder.CloseElement();
        }

        private void RenderStudentFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "wide");
            builder.AddAttribute(2, ScopeAttribute);
            builder.AddContent(3, "Student");
            // The picker's two-way binding writes studentId and then clears any preview, since the
            // issued document belonged to the previous student; the leaving date is not reset.
            builder.OpenComponent<StudentLovPicker>(4);
            builder.AddComponentParameter(5, "Value", studentId);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<long>(this, (long value) =>
            {
                studentId = value;
                StudentChanged();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The sequence arguments 7 to 9 only place the regions the helpers open; each helper
            // numbers its own content from zero.
            RenderDateField(builder, 7, "Leaving date", leavingDate, value => leavingDate = value);
            RenderTextField(builder, 8, "Conduct", false, "input", null, "250", conduct, value => conduct = value);
            RenderTextField(builder, 9, "Reason for leaving", true, "textarea", "2", "500", leavingReason, value => leavingReason = value);
        }

        private void RenderTeacherFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, "class", "wide");
            builder.AddAttribute(2, ScopeAttribute);
            builder.AddContent(3, "Teacher");
            builder.OpenElement(4, "select");
            // Native select bound to staffId as a long. The placeholder option carries 0, which
            // CanIssue treats as no teacher, and a change resets the experience end date to today
            // and clears the preview.
            builder.AddAttribute(5, "value", BindConverter.FormatValue(staffId));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (long value) =>
            {
                staffId = value;
                TeacherChanged();
            }, staffId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(7, ScopeAttribute);

            builder.OpenElement(8, "option");
            builder.AddAttribute(9, "value", "0");
            builder.AddAttribute(10, ScopeAttribute);
            builder.AddContent(11, "Select teacher");
            builder.CloseElement();

            // Option values are staff ids, parsed back to long by the binder.
            foreach (var member in TeachingStaff)
            {
                builder.OpenElement(12, "option");
                builder.AddAttribute(13, "value", member.StaffId);
                builder.AddAttribute(14, ScopeAttribute);
                builder.AddContent(15, $"{member.StaffName} ({member.StaffCode}) - {member.DesignationName}");
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();

            RenderDateField(builder, 16, "Experience through", experienceEndDate, value => experienceEndDate = value);
            RenderTextField(builder, 17, "Conduct", false, "input", null, "250", conduct, value => conduct = value);
        }

        private void RenderCommonFields(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, ScopeAttribute);
            builder.AddContent(2, "Issue date");
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "date");
            // The value uses the yyyy-MM-dd form that date inputs exchange, and invariant culture
            // keeps parsing independent of the user's locale.
            builder.AddAttribute(5, "value", BindConverter.FormatValue(issueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (DateOnly value) => issueDate = value, issueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(7, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            RenderTextField(builder, 8, "Purpose", true, "textarea", "3", "500", purpose, value => purpose = value);
            RenderTextField(builder, 9, "Signatory name", false, "input", null, "150", signatoryName, value => signatoryName = value);
            RenderTextField(builder, 10, "Signatory title", false, "input", null, "100", signatoryTitle, value => signatoryTitle = value);
        }

        private void RenderFormActions(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "form-actions");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "class", "primary");
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IssueAsync));
            // Disabled whenever CanIssue is false or a save is running; the label reads Issuing...
            // during the request.
            builder.AddAttribute(6, "disabled", !CanIssue || isSaving);
            builder.AddAttribute(7, ScopeAttribute);
            builder.AddMarkupContent(8, "<i class=\"bi bi-patch-check\" b-gvtb8c0etr></i> ");
            builder.AddContent(9, isSaving ? "Issuing..." : "Issue & preview");
            builder.CloseElement();

            builder.AddMarkupContent(10, " ");

            builder.OpenElement(11, "button");
            // Clearing drops the issued document and the message but keeps every form value.
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearPreview));
            builder.AddAttribute(13, "disabled", isSaving);
            builder.AddAttribute(14, ScopeAttribute);
            builder.AddMarkupContent(15, "<i class=\"bi bi-x-lg\" b-gvtb8c0etr></i> Clear preview");
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Builds a labelled input or textarea inside a region opened at the caller's sequence.
        /// Optional attributes keep fixed sequence numbers (1 for the wide class, 5 for rows)
        /// whether or not they are emitted, so frames stay comparable between renders. The binder
        /// writes the new text through setValue on the change event, not on each keystroke.
        /// </summary>
        private void RenderTextField(RenderTreeBuilder builder, int sequence, string label, bool wide, string element, string rows, string maxLength, string value, Action<string> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            if (wide)
            {
                builder.AddAttribute(1, "class", "wide");
            }

            builder.AddAttribute(2, ScopeAttribute);
            builder.AddContent(3, label);
            builder.OpenElement(4, element);
            if (rows is not null)
            {
                builder.AddAttribute(5, "rows", rows);
            }

            builder.AddAttribute(6, "maxlength", maxLength);
            builder.AddAttribute(7, "value", value);
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(9, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Date counterpart of RenderTextField for nullable dates. The max attribute limits the
        /// browser picker to dates on or before issueDate, so moving the issue date earlier narrows
        /// the allowed range on the next render.
        /// </summary>
        private void RenderDateField(RenderTreeBuilder builder, int sequence, string label, DateOnly? value, Action<DateOnly?> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "label");
            builder.AddAttribute(1, ScopeAttribute);
            builder.AddContent(2, label);
            builder.OpenElement(3, "input");
            builder.AddAttribute(4, "type", "date");
            builder.AddAttribute(5, "max", issueDate.ToString("yyyy-MM-dd"));
            builder.AddAttribute(6, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(8, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders the issued record as an article. All facts come from the returned document
        /// except the school name and title, which come from page state; the action bar is marked
        /// screen-only and the article is not.
        /// </summary>
        private void RenderPreview(RenderTreeBuilder builder, SchoolDocumentResponse document)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "preview-section");
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "preview-actions screen-only");
            builder.AddAttribute(5, ScopeAttribute);
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, ScopeAttribute);
            builder.AddMarkupContent(8, "<span b-gvtb8c0etr>Issued</span>");
            // The certificate number appears both in the on-screen action bar and in the document
            // itself.
            AddStrong(builder, 9, document.CertificateNumber);
            builder.CloseElement();
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "class", "primary");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
            builder.AddAttribute(13, ScopeAttribute);
            builder.AddMarkupContent(14, "<i class=\"bi bi-printer\" b-gvtb8c0etr></i> Print document");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(15, "article");
            builder.AddAttribute(16, "class", "official-document");
            builder.AddAttribute(17, ScopeAttribute);

            builder.OpenElement(18, "header");
            builder.AddAttribute(19, "class", "document-head");
            builder.AddAttribute(20, ScopeAttribute);
            builder.OpenElement(21, "img");
            builder.AddAttribute(22, "src", "/school-assets/logo1.png");
            builder.AddAttribute(23, "alt", schoolName + " logo");
            builder.AddAttribute(24, ScopeAttribute);
            builder.CloseElement();
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, ScopeAttribute);
            builder.OpenElement(27, "h2");
            builder.AddAttribute(28, ScopeAttribute);
            builder.AddContent(29, schoolName);
            builder.CloseElement();
            builder.OpenElement(30, "p");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddContent(32, document.CampusName);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "document-meta");
            builder.AddAttribute(35, ScopeAttribute);
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, ScopeAttribute);
            builder.AddContent(38, "No. ");
            AddStrong(builder, 39, document.CertificateNumber);
            builder.CloseElement();
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, ScopeAttribute);
            builder.AddContent(42, "Date: ");
            // Day, full month name and year, with month names from the current culture.
            AddStrong(builder, 43, document.IssueDate.ToString("dd MMMM yyyy"));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "h1");
            builder.AddAttribute(45, ScopeAttribute);
            builder.AddContent(46, DocumentTitle);
            builder.CloseElement();

            // The body wording follows the document's own type: any value other than the student
            // type gets the teacher letter wording.
            if (document.DocumentType == StudentDocumentType)
            {
                builder.OpenElement(47, "p");
                builder.AddAttribute(48, "class", "document-body");
                builder.AddAttribute(49, ScopeAttribute);
                builder.AddContent(50, "This is to certify that ");
                AddStrong(builder, 51, document.SubjectName);
                builder.AddContent(52, ", student code ");
                AddStrong(builder, 53, document.SubjectCode);
                builder.AddContent(54, ", studied at ");
                builder.AddContent(55, document.CampusName);
                builder.AddContent(56, " from ");
                // Missing admission or leaving dates read as not recorded through FormatDate.
                AddStrong(builder, 57, FormatDate(document.AdmissionDate));
                builder.AddContent(58, " until ");
                AddStrong(builder, 59, FormatDate(document.LeavingDate));
                builder.AddContent(60, ".");
                builder.CloseElement();

                builder.OpenElement(61, "p");
                builder.AddAttribute(62, "class", "document-body");
                builder.AddAttribute(63, ScopeAttribute);
                builder.AddContent(64, "At the time of leaving, the student was enrolled in ");
                // ClassLabel drops a blank grade or section.
                AddStrong(builder, 65, ClassLabel(document));
                builder.AddContent(66, ". The reason for leaving was ");
                AddStrong(builder, 67, document.LeavingReason);
                builder.AddContent(68, ", and the student's conduct was found to be ");
                AddStrong(builder, 69, document.Conduct);
                builder.AddContent(70, ". This certificate is issued for ");
                builder.AddContent(71, document.Purpose);
                builder.AddContent(72, ".");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(73, "p");
                builder.AddAttribute(74, "class", "document-body");
                builder.AddAttribute(75, ScopeAttribute);
                builder.AddContent(76, "This is to certify that ");
                AddStrong(builder, 77, document.SubjectName);
                builder.AddContent(78, ", staff code ");
                AddStrong(builder, 79, document.SubjectCode);
                builder.AddContent(80, ", served at ");
                builder.AddContent(81, document.CampusName);
                builder.AddContent(82, " as ");
                AddStrong(builder, 83, document.DesignationName);
                builder.AddContent(84, " from ");
                AddStrong(builder, 85, FormatDate(document.JoinDate));
                builder.AddContent(86, " through ");
                AddStrong(builder, 87, FormatDate(document.ExperienceEndDate));
                builder.AddContent(88, ".");
                builder.CloseElement();

                builder.OpenElement(89, "p");
                builder.AddAttribute(90, "class", "document-body");
                builder.AddAttribute(91, ScopeAttribute);
                builder.AddContent(92, "During this period, the teacher's conduct and professional service were found to be ");
                AddStrong(builder, 93, document.Conduct);
                builder.AddContent(94, ". This letter is issued for ");
                builder.AddContent(95, document.Purpose);
                builder.AddContent(96, ".");
                builder.CloseElement();
            }

            // The closing line and the signature block are shared by both document types.
            builder.OpenElement(97, "p");
            builder.AddAttribute(98, "class", "closing");
            builder.AddAttribute(99, ScopeAttribute);
            builder.AddContent(100, "We wish ");
            builder.AddContent(101, document.SubjectName);
            builder.AddContent(102, " every success in future endeavors.");
            builder.CloseElement();

            builder.OpenElement(103, "footer");
            builder.AddAttribute(104, "class", "signature");
            builder.AddAttribute(105, ScopeAttribute);
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, ScopeAttribute);
            AddStrong(builder, 108, document.SignatoryName);
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, ScopeAttribute);
            builder.AddContent(111, document.SignatoryTitle);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Wraps text in a scoped strong element inside its own region, so callers spend only one
        /// sequence number. AddContent renders the string as text, so server values are encoded,
        /// not parsed as markup.
        /// </summary>
        private static void AddStrong(RenderTreeBuilder builder, int sequence, string text)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "strong");
            builder.AddAttribute(1, ScopeAttribute);
            builder.AddContent(2, text);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The body runs once, on the first render while initialized is false. The first render
        /// therefore shows the page before the API client is initialized or any data is loaded.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (!firstRender || initialized)
            {
                return;
            }

            // Set before any await so a later render cannot start setup a second time.
            initialized = true;
            // A case-insensitive URL match picks teacher mode; SelectMode also sets the teacher
            // purpose text.
            if (Navigation.Uri.Contains("teacher-experience-letter", StringComparison.OrdinalIgnoreCase))
            {
                SelectMode(TeacherDocumentType);
            }

            // Initialization must finish before HasAccess is read, because HasAccess depends on
            // the client's authentication state and session roles.
            await ApiClient.InitializeAsync();
            if (HasAccess)
            {
                await LoadAsync();
            }

            // Rendering does not follow this lifecycle method on its own, so this call shows the
            // chosen mode, the loaded data or the access notice.
            StateHasChanged();
        }

        /// <summary>
        /// Fetches staff and the school name in parallel. WhenAll waits for both, and awaiting the
        /// finished tasks afterwards only reads their results. If either request fails, the
        /// exception surfaces from WhenAll, neither field is assigned, and the message shows the
        /// error while the earlier staff list and school name stay.
        /// </summary>
        private async Task LoadAsync()
        {
            isLoading = true;
            message = null;
            try
            {
                var staffTask = ApiClient.GetStaffMembersAsync();
                var schoolTask = ApiClient.GetSchoolNameAsync();
                await Task.WhenAll(staffTask, schoolTask);
                staff = await staffTask;
                schoolName = await schoolTask;
            }
            catch (Exception exception)
            {
                message = exception.Message;
            }
            finally
            {
                isLoading = false;
            }
        }

        /// <summary>
        /// Resets purpose to the chosen mode's default text, overwriting any edit, and clears the
        /// preview; the selected student and staff ids and the other fields are kept.
        /// </summary>
        private void SelectMode(string mode)
        {
            documentType = mode;
            purpose = mode == StudentDocumentType
                ? "official school record"
                : "employment and professional experience verification";
            ClearPreview();
        }

        /// <summary>
        /// Only the preview is cleared; the leaving date and the other fields stay as entered.
        /// </summary>
        private void StudentChanged()
        {
            ClearPreview();
        }

        /// <summary>
        /// A new teacher resets the end of experience to today before the preview is cleared.
        /// </summary>
        private void TeacherChanged()
        {
            experienceEndDate = DateOnly.FromDateTime(DateTime.Today);
            ClearPreview();
        }

        /// <summary>
        /// Also removes any success or error message, so switching mode or subject leaves no stale
        /// status.
        /// </summary>
        private void ClearPreview()
        {
            issuedDocument = null;
            message = null;
        }

        /// <summary>
        /// Sends all form state as one request and stores the result, repeating the button's
        /// CanIssue check so an incomplete form sends nothing.
        /// </summary>
        private async Task IssueAsync()
        {
            if (!CanIssue)
            {
                return;
            }

            isSaving = true;
            message = null;
            // Remembers the mode so a result can be dropped if the mode changed while the request
            // was pending.
            var requestedType = documentType;
            try
            {
                // Each id is sent whenever it is above zero, whatever the mode, while each date is
                // sent only for its own mode; the text fields go as entered.
                var (document, resultMessage) = await ApiClient.IssueSchoolDocumentAsync(new IssueSchoolDocumentRequest(
                    documentType,
                    studentId > 0 ? studentId : null,
                    staffId > 0 ? staffId : null,
                    issueDate,
                    documentType == StudentDocumentType ? leavingDate : null,
                    documentType == TeacherDocumentType ? experienceEndDate : null,
                    purpose,
                    leavingReason,
                    conduct,
                    signatoryName,
                    signatoryTitle));
                // A switch during the await has already cleared the preview through SelectMode.
                // Returning here keeps a document of the other type from showing under the new
                // mode's title, and finally still resets isSaving.
                if (documentType != requestedType)
                {
                    return;
                }

                (issuedDocument, message) = (document, resultMessage);
                // When no document comes back, the server's message stays as the status. Otherwise
                // the message is replaced with the mode title, the certificate number and the
                // words issued successfully.
                message = issuedDocument is null
                    ? message
                    : $"{DocumentTitle} {issuedDocument.CertificateNumber} issued successfully.";
            }
            catch (Exception exception)
            {
                // An error keeps any earlier preview and shows the exception text.
                message = exception.Message;
            }
            finally
            {
                isSaving = false;
            }
        }

        /// <summary>
        /// Turns on print mode, forces a render, and waits 100 milliseconds before calling the
        /// browser helper with the document article's selector, so the print-mode class is on the
        /// page when the helper runs. The flag is turned off after the call returns, and the event
        /// callback's follow-up render removes the class.
        /// </summary>
        private async Task PrintAsync()
        {
            if (issuedDocument is null)
            {
                return;
            }

            isPrintMode = true;
            StateHasChanged();
            await Task.Delay(100);
            await Js.InvokeVoidAsync("belbeTroPrint.whenImagesReady", ".official-document");
            isPrintMode = false;
        }

        /// <summary>
        /// Joins the non-blank grade and section with a dash: Grade 5 and A give Grade 5 - A, a
        /// blank section gives Grade 5, and both blank give an empty string.
        /// </summary>
        private static string ClassLabel(SchoolDocumentResponse document)
            => string.Join(" - ", new[] { document.GradeName, document.SectionName }
                .Where(value => !string.IsNullOrWhiteSpace(value)));

        /// <summary>
        /// Null dates become not recorded; other dates use day, full month name and year in the
        /// current culture.
        /// </summary>
        private static string FormatDate(DateTime? value)
            => value?.ToString("dd MMMM yyyy") ?? "not recorded";
    }
}
