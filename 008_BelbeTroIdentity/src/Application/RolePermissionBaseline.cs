/*
 * Holds the default permission set for each built-in role. It turns a role name into the
 * permission keys that role should receive, limited to the keys present in a catalog the caller
 * supplies. Every lookup and comparison ignores case. SuperAdmin has no list of its own: it is
 * recognized by name and receives the whole catalog, while any other name not in the table
 * receives nothing.
 */
namespace BelbeTro.Identity.Application;

public static class RolePermissionBaseline
{
    /// <summary>
    /// Role names match with OrdinalIgnoreCase, so "teacher" and "TEACHER" both find the Teacher
    /// list. A key listed here but absent from the catalog passed to PermissionKeysFor is silently
    /// left out of its result, so a new key added here has no effect until the catalog also
    /// contains it. Parent and Student currently carry identical lists, so a change meant for both
    /// must be made in both places.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string[]> PermissionsByRole = new Dictionary<string, string[]>(
        StringComparer.OrdinalIgnoreCase)
    {
        ["Admin"] =
        [
            "Admissions.View",
            "Admissions.Edit",
            "Students.View",
            "Attendance.View",
            "Attendance.Mark",
            "Academics.Exam.View",
            "Academics.Exam.Edit",
            "Academics.OnlineAssessment.Publish",
            "Academics.Material.View",
            "Academics.Material.Create",
            "Academics.Material.Publish",
            "Academics.Material.ManageAll",
            "Administration.Security.IdentitySetup.View",
            "Administration.Security.IdentitySetup.Manage",
            "Finance.Invoice.View",
            "Finance.Invoice.Create",
            "Finance.Payment.Receive",
            "Finance.Reporting.View",
            "Finance.Concession.Manage",
            "Communication.Dashboard.View",
            "Communication.Broadcast.View",
            "Communication.Broadcast.Create",
            "Communication.Broadcast.Approve",
            "Communication.Broadcast.Send",
            "Communication.Broadcast.Cancel",
            "Communication.Broadcast.Export",
            "Communication.Broadcast.ViewDelivery",
            "Communication.Alert.View",
            "Communication.Alert.Manage",
            "Communication.Assignment.View",
            "Communication.Assignment.Create",
            "Communication.Assignment.Grade",
            "Communication.Assignment.ManageAll",
            "Communication.Message.Use",
            "Communication.Message.Moderate",
            "Communication.Message.Escalate",
            "Communication.Calendar.View",
            "Communication.Template.View",
            "Communication.Template.Manage",
            "Communication.Template.Approve",
            "Communication.Delivery.View",
            "Communication.PrincipalOversight.View",
            "Communication.Notice.View",
            "Communication.Notice.Create",
            "Communication.Notice.Approve",
            "Communication.Notice.ManageAll",
            "Inventory.View",
            "Inventory.Edit",
            "Purchase.View",
            "Purchase.Manage",
            "Purchase.Receive",
            "Shop.View",
            "Shop.Sell",
            "Store.View",
            "Store.Manage",
            "Leave.ViewDepartment",
            "Leave.ReviewTeacher",
            "Leave.ReviewHod",
            "Leave.ReviewHr",
            "Leave.Admin"
        ],
        ["Accountant"] =
        [
            "Students.View",
            "Communication.Notice.View",
            "Finance.Invoice.View",
            "Finance.Invoice.Create",
            "Finance.Payment.Receive",
            "Finance.Concession.Manage",
            "Finance.Expense.Manage",
            "Finance.Accounting.View",
            "Finance.Accounting.Manage",
            "Finance.Period.View",
            "Finance.Period.Manage",
            "Finance.PostingProfile.Manage",
            "Finance.Journal.Reverse",
            "Finance.Reporting.View",
            "Finance.ApprovalPolicy.View",
            "Finance.Approval.Decide",
            "Finance.Approval.Central",
            "Finance.Payroll.View",
            "Finance.Payroll.Process",
            "Finance.Procurement.View",
            "Finance.BankReconciliation.Manage",
            "Purchase.View"
        ],
        ["Teacher"] =
        [
            "Students.View",
            "Attendance.View",
            "Attendance.Mark",
            "Academics.Exam.View",
            "Academics.Exam.Edit",
            "Academics.OnlineAssessment.Publish",
            "Academics.Material.View",
            "Academics.Material.Create",
            "Academics.Material.Publish",
            "Communication.Dashboard.View",
            "Communication.Assignment.View",
            "Communication.Assignment.Create",
            "Communication.Assignment.Grade",
            "Communication.Message.Use",
            "Communication.Calendar.View",
            "Communication.Notice.View",
            "Communication.Notice.Create",
            "Leave.Submit",
            "Leave.ViewOwn"
        ],
        ["Principal"] =
        [
            "Students.View",
            "Admissions.View",
            "Attendance.View",
            "Academics.Exam.View",
            "Administration.Security.IdentitySetup.View",
            "Communication.Dashboard.View",
            "Communication.PrincipalOversight.View",
            "Communication.Notice.View",
            "Communication.Notice.Approve",
            "Communication.Notice.ManageAll",
            "Communication.Broadcast.View",
            "Communication.Broadcast.Approve",
            "Leave.ViewDepartment",
            "Leave.ReviewPrincipal",
            "Leave.ReviewHr"
        ],
        ["Examiner"] =
        [
            "Students.View",
            "Academics.Exam.View",
            "Academics.Exam.Edit",
            "Academics.OnlineAssessment.Publish",
            "Communication.Notice.View"
        ],
        ["Parent"] =
        [
            "Academics.Material.View",
            "Communication.Dashboard.View",
            "Communication.Assignment.View",
            "Communication.Message.Use",
            "Communication.Calendar.View",
            "Communication.Notice.View",
            "Communication.Notice.Acknowledge",
            "Leave.Submit",
            "Leave.ViewOwn"
        ],
        ["Student"] =
        [
            "Academics.Material.View",
            "Communication.Dashboard.View",
            "Communication.Assignment.View",
            "Communication.Message.Use",
            "Communication.Calendar.View",
            "Communication.Notice.View",
            "Communication.Notice.Acknowledge",
            "Leave.Submit",
            "Leave.ViewOwn"
        ],
        ["HR"] =
        [
            "Students.View",
            "Attendance.View",
            "Attendance.Mark",
            "Leave.Submit",
            "Leave.ViewOwn",
            "Leave.ViewDepartment",
            "Leave.ReviewHr",
            "Leave.Admin",
            "Finance.Payroll.View",
            "Finance.Payroll.Process",
            "Finance.Payroll.Approve",
            "Finance.Payroll.Setup",
            "Communication.Notice.View"
        ],
        ["Store"] =
        [
            "Store.View",
            "Store.Manage",
            "Inventory.View",
            "Inventory.Edit",
            "Purchase.View",
            "Purchase.Receive",
            "Communication.Notice.View"
        ],
        ["Shop"] =
        [
            "Shop.View",
            "Shop.Sell",
            "Inventory.View",
            "Inventory.Edit",
            "Communication.Notice.View"
        ]
    };

    /// <summary>
    /// True for SuperAdmin or any role in the table, compared without case; a custom name such as
    /// "Librarian" returns false.
    /// </summary>
    public static bool IsStandardRole(string roleName) =>
        roleName.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase) ||
        PermissionsByRole.ContainsKey(roleName);

    /// <summary>
    /// Returns a sorted array with no duplicates, possibly empty but never null. Example: roleName
    /// "examiner" with catalog {"students.view", "Academics.Exam.View", "Shop.View"} yields
    /// ["Academics.Exam.View", "Students.View"]. Shop.View is not an Examiner key, the other
    /// Examiner keys are missing from the catalog, and the spelling returned comes from the role
    /// table.
    /// </summary>
    public static IReadOnlyCollection<string> PermissionKeysFor(
        string roleName,
        IEnumerable<string> availablePermissionKeys)
    {
        // The catalog becomes a case-insensitive set so the membership tests below ignore case; if
        // the catalog holds one key in two casings, the first one seen is kept.
        var available = availablePermissionKeys.ToHashSet(StringComparer.OrdinalIgnoreCase);
        if (roleName.Equals("SuperAdmin", StringComparison.OrdinalIgnoreCase))
        {
            // SuperAdmin bypasses the table and gets every catalog key, sorted, spelled as in the
            // catalog.
            return available.Order(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        // A name that is neither SuperAdmin nor in the table yields an empty array rather than an
        // error.
        if (!PermissionsByRole.TryGetValue(roleName, out var role))
        {
            return Array.Empty<string>();
        }

        // Keys are taken from the role list, not from the catalog, so their spelling follows the
        // table. Distinct guards against a key listed twice under one role, and the ordinal,
        // case-ignoring sort gives the same order under every culture.
        return role
            .Where(available.Contains)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Order(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }
}
