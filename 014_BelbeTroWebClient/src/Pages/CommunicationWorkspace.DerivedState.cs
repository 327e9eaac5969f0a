/*
 * Turns the routed Workspace and Action segments, the session's roles and permissions, and the
 * page's loaded lists and form fields into read-only properties that drive rendering and decide
 * which actions are allowed. Apart from the static readonly tables, nothing here holds state: each
 * property is recomputed on every read. The route flags feed CurrentRoute and HasAccess. The
 * audience filters feed VisibleRecipients, whose "Type:Id" keys are the same keys SelectedByType
 * and SelectedStudentIds later parse out of the selection.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Route flags, derived lists and labels the render and handler pieces read.
/// </summary>
public partial class CommunicationWorkspace
{
    /// <summary>
    /// The second route segment after the workspace, e.g. "entry" in /communication/broadcasts/entry.
    /// Null on the workspace dashboard.
    /// </summary>
    [Parameter] public string? Action { get; set; }

    /// <summary>
    /// Used when Workspace has no entry in Definitions, so the heading, description and icon still
    /// get text for an unknown workspace segment.
    /// </summary>
    private static readonly WorkspaceDefinition FallbackDefinition =
        new("Communication", "communication", "Communication workspaces.", "bi-chat-square-text");

    private WorkspaceDefinition Definition =>
        Definitions.TryGetValue(Workspace, out var definition) ? definition : FallbackDefinition;

    /// <summary>
    /// Workspace matches case-insensitively, but every Action flag below uses ==, an exact ordinal
    /// match. So /communication/SMS/rules sets IsSmsRules, while /communication/sms/Rules sets none
    /// of them.
    /// </summary>
    private bool IsWorkspace(string workspace) => Workspace.Equals(workspace, StringComparison.OrdinalIgnoreCase);
    private bool IsDashboard => string.IsNullOrWhiteSpace(Action);
    /// <summary>
    /// Not tied to a workspace: the groups action is recognised under broadcasts, sms, assignments
    /// or any other segment.
    /// </summary>
    private bool IsRecipientGroups => Action == "groups";
    private bool IsBroadcastEntry => IsWorkspace("broadcasts") && Action == "entry";
    private bool IsBroadcastRecords => IsWorkspace("broadcasts") && Action == "records";
    private bool IsBroadcastSetup => IsWorkspace("broadcasts") && Action == "setup";
    private bool IsSmsEntry => IsWorkspace("sms") && Action == "entry";
    private bool IsSmsRules => IsWorkspace("sms") && Action == "rules";
    private bool IsSmsSetup => IsWorkspace("sms") && Action == "setup";
    private bool IsCommunicationEntry => IsBroadcastEntry || IsSmsEntry;
    private bool IsAssignmentEntry => IsWorkspace("assignments") && Action == "entry";
    private bool IsAssignmentRecords => IsWorkspace("assignments") && Action == "records";

    /// <summary>
    /// Rebuilt from the segments as given, without lowercasing. For Workspace "sms" and Action
    /// "rules" it is "/communication/sms/rules"; with no Action it is "/communication/sms".
    /// </summary>
    private string CurrentRoute => "/communication/" + Workspace + (IsDashboard ? string.Empty : "/" + Action);

    /// <summary>
    /// With no session the role list is empty and the permissions are null, so the result rests on
    /// what RoleAccessMatrix grants for this route with no roles.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute(CurrentRoute, ApiClient.Session?.Roles ?? [], ApiClient.Session?.Permissions);

    /// <summary>
    /// A SuperAdmin role passes every check; otherwise any one of the listed permission names is
    /// enough. A missing session or null role list makes the first test false rather than throwing,
    /// because of the null-conditional operators.
    /// </summary>
    private bool HasRoleOrPermission(params string[] permissions) =>
        ApiClient.Session?.Roles?.Contains("SuperAdmin") == true ||
        RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, permissions);

    private bool CanApproveBroadcast => HasRoleOrPermission("Communication.Broadcast.Approve");
    private bool CanSendBroadcast => HasRoleOrPermission("Communication.Broadcast.Send");
    private bool CanCancelBroadcast => HasRoleOrPermission("Communication.Broadcast.Cancel");

    /// <summary>
    /// The same rule the assignment tabs use for the entry tab.
    /// </summary>
    private bool CanManageAssignments =>
        ApiClient.Session?.Roles?.Any(role => role is "SuperAdmin" or "Admin" or "Teacher") == true ||
        RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Communication.Assignment.Create", "Communication.Assignment.ManageAll");

    /// <summary>
    /// Arms are tried top to bottom, so the guarded assignment arms must come before the plain
    /// "entry" and "records" arms. For example, sms with entry gives "SMS Entry/Edit", and
    /// assignments with records for a user without CanManageAssignments gives "My Assignments". No
    /// Action, or an unlisted one, falls through to Definition.Title.
    /// </summary>
    private string PageHeading => Action switch
    {
        "entry" when IsWorkspace("assignments") => "Assignment Entry/Edit",
        "entry" => (IsSmsEntry ? "SMS" : Definition.Singular) + " Entry/Edit",
        "records" when IsWorkspace("assignments") => CanManageAssignments ? "Assignment Records" : "My Assignments",
        "records" => Definition.Singular + " Records",
        "groups" => "Recipient Groups",
        "setup" => "Setup & Configuration",
        "rules" => "SMS Alert Rules",
        _ => Definition.Title
    };

    /// <summary>
    /// There is no "rules" arm, so the SMS rules page shows the workspace's own description, as the
    /// dashboard does.
    /// </summary>
    private string PageDescription => Action switch
    {
        "entry" => "Prepare the content, choose the audience, and save it.",
        "records" => "Review saved records and act on them.",
        "groups" => "Maintain reusable audiences for this workspace.",
        "setup" => "Configure the providers and defaults this workspace uses.",
        _ => Definition.Description
    };

    /// <summary>
    /// Entry, records, groups and setup share their icons with the matching DashboardTasks links;
    /// rules and unknown actions use the workspace icon.
    /// </summary>
    private string ActionIcon => Action switch
    {
        "entry" => "bi-plus-circle",
        "records" => "bi-list-check",
        "groups" => "bi-people",
        "setup" => "bi-sliders",
        _ => Definition.Icon
    };

    /// <summary>
    /// Mirrors PageHeading, so it follows the same route and permission rules.
    /// </summary>
    private string LifecycleTitle => PageHeading;
    private string LifecycleDescription => "Choose a task from the tabs above to continue.";

    private IEnumerable<TaskLink> DashboardTasks
    {
        get
        {
            // Unlike CurrentRoute, the prefix is lowercased, so the links come out lowercase
            // whatever case the address used.
            var prefix = "/communication/" + Workspace.ToLowerInvariant();
            if (IsWorkspace("broadcasts"))
            {
                yield return new(prefix + "/entry", "Broadcast Entry/Edit", "Write a message, pick recipients, and submit it for approval.", "bi-plus-circle");
                yield return new(prefix + "/records", "Broadcast Records", "Approve, start, or cancel pending broadcasts.", "bi-list-check");
                yield return new(prefix + "/groups", "Recipient Groups", "Maintain saved audiences for broadcasts.", "bi-people");
                yield return new(prefix + "/setup", "Setup & Configuration", "Configure Email, WhatsApp, and SMS providers.", "bi-sliders");
            }
            else if (IsWorkspace("assignments"))
            {
                // Records comes first and is always offered, labelled by the same
                // CanManageAssignments switch as PageHeading. The entry and groups links are added
                // only for users who can manage assignments.
                yield return new(prefix + "/records", CanManageAssignments ? "Assignment Records" : "My Assignments", "View assignments, due dates, and documents.", "bi-list-check");
                if (CanManageAssignments)
                {
                    yield return new(prefix + "/entry", "Assignment Entry/Edit", "Create or edit an assignment for a class or group.", "bi-plus-circle");
                    yield return new(prefix + "/groups", "Recipient Groups", "Maintain saved audiences for assignments.", "bi-people");
                }
            }
            else
            {
                // Any workspace other than broadcasts and assignments, sms included, gets only
                // these two audience links.
                yield return new(prefix + "/groups", "Recipient Groups", "Create and edit reusable audiences.", "bi-people");
                yield return new(prefix + "/groups/members", "Group Members", "Review members and add direct contacts.", "bi-person-lines-fill");
            }
        }
    }

    /// <summary>
    /// Broadcasts still in the approval or delivery flow. Cancelled and completed ones are left out.
    /// </summary>
    private IReadOnlyCollection<BroadcastResponse> IncompleteBroadcasts =>
        broadcasts.Where(item => item.Status is "Draft" or "Submitted" or "Rework" or "Approved" or "Queued").ToArray();

    /// <summary>
    /// Channels of the selected broadcast that have no enabled provider configuration.
    /// </summary>
    private IReadOnlyList<string> MissingProviderChannels =>
        (selectedBroadcast?.Channels ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(channel => !providerConfigurations.Any(item =>
                item.Channel.Equals(channel, StringComparison.OrdinalIgnoreCase) && item.IsEnabled && item.IsConfigured))
            .ToArray();

    /// <summary>
    /// Counts rows that are both enabled and configured, the same test MissingProviderChannels
    /// applies per channel. For example, Channels "Email, SMS" with only Email passing leaves
    /// ["SMS"] missing.
    /// </summary>
    private int ConfiguredProviderCount => providerConfigurations.Count(item => item.IsEnabled && item.IsConfigured);

    /// <summary>
    /// Counts the four alert-rule toggles that are on, so the value ranges from 0 to 4.
    /// </summary>
    private int EnabledRuleCount =>
        new[] { attendanceRuleEnabled, lateRuleEnabled, feeRuleEnabled, emergencyRuleEnabled }.Count(enabled => enabled);

    /// <summary>
    /// SMS setup can be saved only when both the provider and the sender ID have non-blank text.
    /// </summary>
    private bool CanSaveSmsSetup => !string.IsNullOrWhiteSpace(smsProvider) && !string.IsNullOrWhiteSpace(senderId);

    /// <summary>
    /// A null campus or grade filter matches every section; with both set, a section must match
    /// both.
    /// </summary>
    private IEnumerable<SectionOptionResponse> FilteredSections =>
        sections.Where(item => (!campusId.HasValue || item.CampusId == campusId) && (!gradeId.HasValue || item.GradeLevelId == gradeId));

    /// <summary>
    /// Unlike FilteredSections there is no null-means-all shortcut: a section appears only when its
    /// campus and grade equal the homework selections.
    /// </summary>
    private IEnumerable<SectionOptionResponse> HomeworkSections =>
        sections.Where(item => item.CampusId == homeworkCampusId && item.GradeLevelId == homeworkGradeId);

    /// <summary>
    /// Campus, grade and section narrow students and parents only; teachers and staff have no class.
    /// </summary>
    private bool AcademicGroupFiltersEnabled => activeAudience is "Students" or "Parents";

    /// <summary>
    /// Counts every loaded student, parent and staff row, ignoring IsActive and the class filters,
    /// so it can exceed the total the audience tabs list.
    /// </summary>
    private int AvailableRecipientCount => students.Count + parents.Count + staff.Count;

    /// <summary>
    /// The directory rows of the active audience tab, narrowed by the campus, grade and section filters.
    /// </summary>
    private IEnumerable<RecipientOption> VisibleRecipients => activeAudience switch
    {
        "Students" => students
            .Where(item => item.IsActive && MatchesClass(item.CampusId, item.GradeLevelId, item.SectionId))
            .Select(item => new RecipientOption($"Students:{item.StudentId}", "Students", item.StudentName,
                $"{item.StudentCode} · {item.GradeName} {item.SectionName}", item.CampusName)),
        "Parents" => parents
            .Where(item => item.IsActive && (item.StudentScopes.Count == 0 && !campusId.HasValue && !gradeId.HasValue && !sectionId.HasValue
                || item.StudentScopes.Any(scope => MatchesClass(scope.CampusId, scope.GradeLevelId, scope.SectionId))))
            .Select(item => new RecipientOption($"Parents:{item.ParentId}", "Parents", item.ParentName,
                $"{item.ParentCode} · {item.StudentScopes.Count} student(s)", Contact(item.PrimaryPhone, item.Email))),
        "Teachers" => StaffOptions(teaching: true),
        _ => StaffOptions(teaching: false)
    };

    /// <summary>
    /// Builds Teachers or Staff rows from the staff list, split on IsTeachingStaff. Only the campus
    /// filter applies, and keys take the "Teachers:" or "Staff:" prefix. When StaffName is null the
    /// name is assembled and trimmed, so FirstName "Sam" with a null LastName shows "Sam".
    /// </summary>
    private IEnumerable<RecipientOption> StaffOptions(bool teaching)
    {
        var type = teaching ? "Teachers" : "Staff";
        return staff
            .Where(item => item.IsActive && item.IsTeachingStaff == teaching && (!campusId.HasValue || item.CampusId == campusId))
            .Select(item => new RecipientOption($"{type}:{item.StaffId}", type,
                item.StaffName ?? $"{item.FirstName} {item.LastName}".Trim(),
                $"{item.StaffCode} · {item.DesignationName}", Contact(item.PrimaryPhone, item.Email)));
    }

    /// <summary>
    /// Each null filter matches everything. The section argument is nullable, so once sectionId is
    /// set, a row with no section never matches.
    /// </summary>
    private bool MatchesClass(long campus, long grade, long? section) =>
        (!campusId.HasValue || campus == campusId) && (!gradeId.HasValue || grade == gradeId) && (!sectionId.HasValue || section == sectionId);

    /// <summary>
    /// Prefers a non-blank phone. A blank or whitespace phone falls back to the email, and with
    /// neither the result is an empty string.
    /// </summary>
    private static string Contact(string? phone, string? email) =>
        !string.IsNullOrWhiteSpace(phone) ? phone : email ?? string.Empty;

    /// <summary>
    /// Matching the type plus its colon keeps the count to keys of exactly that type: "Teachers"
    /// counts "Teachers:12" but no key of another type.
    /// </summary>
    private int SelectedByType(string type) =>
        selectedRecipients.Count(key => key.StartsWith(type + ":", StringComparison.Ordinal));

    /// <summary>
    /// Adds the line counts of the direct mobile and email boxes, which are contacts entered
    /// outside the directory selection.
    /// </summary>
    private int DirectContactCount => Lines(directMobiles) + Lines(directEmails);

    /// <summary>
    /// Selected directory keys plus direct contacts. CanSubmit relies on this total;
    /// CanSubmitBroadcast does not.
    /// </summary>
    private int SelectedCount => selectedRecipients.Count + DirectContactCount;

    /// <summary>
    /// Strips the "Students:" prefix and parses the rest, so "Students:42" yields 42. Parent,
    /// teacher and staff keys are left out.
    /// </summary>
    private IReadOnlyCollection<long> SelectedStudentIds =>
        selectedRecipients
            .Where(key => key.StartsWith("Students:", StringComparison.Ordinal))
            .Select(key => long.Parse(key["Students:".Length..]))
            .ToArray();

    /// <summary>
    /// A broadcast needs a title and a body, a source record when the type is exactly "Result
    /// card", and at least one selected student. Parents, staff or direct contacts alone do not
    /// enable it.
    /// </summary>
    private bool CanSubmitBroadcast =>
        !string.IsNullOrWhiteSpace(subject) && !string.IsNullOrWhiteSpace(messageBody) &&
        (broadcastType != "Result card" || broadcastSourceRecordId.HasValue) &&
        SelectedStudentIds.Count > 0;

    /// <summary>
    /// Accepts any recipient, direct contacts included, once the subject and body are non-blank.
    /// </summary>
    private bool CanSubmit =>
        !string.IsNullOrWhiteSpace(subject) && !string.IsNullOrWhiteSpace(messageBody) && SelectedCount > 0;

    /// <summary>
    /// One SMS part holds 160 characters; a longer message is split into parts of 153, so the
    /// 918-character limit is six parts.
    /// </summary>
    private int SmsPartCount => messageBody.Length switch
    {
        0 => 0,
        <= 160 => 1,
        var length => (length + 152) / 153
    };

    /// <summary>
    /// These labels switch on IsSmsEntry; every other workspace gets broadcast wording.
    /// </summary>
    private string TypeLabel => IsSmsEntry ? "Alert type" : "Broadcast type";
    private string SubjectLabel => "Title";
    private string SubjectPlaceholder => IsSmsEntry ? "Example: Student absent today" : "Example: Term 1 result cards";

    /// <summary>
    /// Any mode other than "Schedule" or "Save as draft" gets the send label.
    /// </summary>
    private string SubmitLabel => deliveryMode switch
    {
        "Schedule" => IsSmsEntry ? "Schedule SMS" : "Schedule Broadcast",
        "Save as draft" => "Save Draft",
        _ => IsSmsEntry ? "Send SMS" : "Send Broadcast"
    };

    /// <summary>
    /// The server attaches a student document for "Result card" and "Fee challan"; the others are
    /// message only.
    /// </summary>
    private static readonly string[] MessageTypes =
        ["General message", "Result card", "Fee challan", "Parent meeting", "Attendance alert", "Emergency notice"];

    private static readonly string[] MessageTemplates =
    [
        "Result card published",
        "Fee challan issued",
        "Parent meeting reminder",
        "Student absent",
        "Student arrived late",
        "Fee payment overdue",
        "Emergency closure"
    ];
}
