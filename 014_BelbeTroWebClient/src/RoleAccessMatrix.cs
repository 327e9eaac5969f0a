/*
 * Decides on the client whether a signed-in user may open a route, based on their role names and
 * an optional list of permission keys. CanAccessRoute normalizes the route, then walks an ordered
 * chain of path rules. The first rule whose path test matches returns its verdict, so a more
 * specific prefix must sit above any broader prefix that would also match it. Most rules grant
 * access if the user holds any listed role or any listed permission, using the case-insensitive
 * helpers HasAnyRole, HasAnyPermission and HasPermissionPrefix. Routes that no rule claims go to a
 * FormPermissionCatalog lookup, then to a blanket grant for SuperAdmin and Admin, and last to a
 * few open home routes.
 */
namespace BelbeTro.Web.Client;

public static class RoleAccessMatrix
{
    /// <summary>
    /// Shared role lists are reused by several rules and matched case-insensitively by HasAnyRole.
    /// AdminRoles also drives the catch-all grant near the end of CanAccessRoute, so adding a role
    /// here opens every route that no earlier rule claims.
    /// </summary>
    private static readonly string[] AdminRoles =
    [
        "SuperAdmin",
        "Admin"
    ];

    /// <summary>
    /// Teaching staff plus administrators. Used for the timetable, general exam pages, study entry
    /// and the lesson planner.
    /// </summary>
    private static readonly string[] AcademicsRoles =
    [
        "SuperAdmin",
        "Admin",
        "Teacher"
    ];

    /// <summary>
    /// AcademicsRoles plus Examiner. Only the pages under /exams/manage/marks use it, so an
    /// Examiner is refused on other exam pages unless they hold an exam permission.
    /// </summary>
    private static readonly string[] MarksRoles =
    [
        "SuperAdmin",
        "Admin",
        "Teacher",
        "Examiner"
    ];

    /// <summary>
    /// Roles allowed to read study material and notices. It adds Parent and Student to the academic
    /// roles but leaves out Examiner.
    /// </summary>
    private static readonly string[] EducationViewRoles =
    [
        "SuperAdmin",
        "Admin",
        "Teacher",
        "Parent",
        "Student"
    ];

    /// <summary>
    /// Returns true when the user may open the route. A null permissions list makes every
    /// permission test fail, so roles alone decide. Each matched rule returns at once, so a rule
    /// that grants only to SuperAdmin refuses Admin even though Admin would pass the catch-all at
    /// the end. For example, Admin on /finance with no Finance. key gets false.
    /// </summary>
    public static bool CanAccessRoute(string route, IEnumerable<string> roles, IEnumerable<string>? permissions = null)
    {
        // Normalizing first gives every rule below a path with a leading slash and no query,
        // fragment or trailing slash.
        var normalizedRoute = NormalizeRoute(route);

        // Prefix tests have no segment boundary, so /settings/leads also covers
        // /settings/leads-archive. These checks must stay above the general /settings rule, which
        // would otherwise grant them to Admin.
        if (normalizedRoute.StartsWith("/settings/leads", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/settings/customers", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]);
        }

        // Pairing Equals with a StartsWith on the path plus a slash matches the page and its
        // children, but not a sibling such as /trial-journeys.
        if (normalizedRoute.Equals("/trial-journey", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/trial-journey/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin"
            ]);
        }

        // Open to every named role except Examiner, with no permission fallback.
        if (normalizedRoute.Equals("/implement", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/implement/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin",
                "Accountant",
                "Teacher",
                "Principal",
                "Student",
                "Parent",
                "HR",
                "Store",
                "Shop"
            ]);
        }

        // Only the bare /admissions page and its reports are covered here. Other /admissions paths
        // fall through to the catalog lookup and the admin catch-all.
        if (normalizedRoute.Equals("/admissions", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/admissions/reports", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles) || HasAnyPermission(permissions,
            [
                "Admissions.View",
                "Admissions.Edit"
            ]);
        }

        // The text /finance/approval-policies does not start with /finance/approvals, so this
        // prefix and the approvals rule below each claim their own pages.
        if (normalizedRoute.StartsWith("/finance/approval-policies", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Finance.ApprovalPolicy.View",
                       "Finance.ApprovalPolicy.Manage"
                   ]);
        }

        // Equals, not StartsWith: the finance landing page needs only some Finance. key of any
        // kind, while the subpages below demand specific keys.
        if (normalizedRoute.Equals("/finance", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasPermissionPrefix(permissions, "Finance.");
        }

        // Expense pages require the single manage key; no view-only key is accepted here.
        if (normalizedRoute.StartsWith("/finance/expenses", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions, ["Finance.Expense.Manage"]);
        }

        // The setup test is nested first because /finance/payroll/setup also satisfies the outer
        // prefix and would otherwise be granted by the view or process keys below.
        if (normalizedRoute.StartsWith("/finance/payroll", StringComparison.OrdinalIgnoreCase))
        {
            if (normalizedRoute.StartsWith("/finance/payroll/setup", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, ["SuperAdmin", "HR"]) ||
                       HasAnyPermission(permissions, ["Finance.Payroll.Setup"]);
            }

            return HasAnyRole(roles, ["SuperAdmin", "HR"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Finance.Payroll.View",
                       "Finance.Payroll.Process"
                   ]);
        }

        // A lambda lets one test mix a prefix with exact keys. This prefix has no trailing dot, so
        // it admits both Finance.Approval.X and Finance.ApprovalPolicy.View. The == true turns a
        // null permissions list into false.
        if (normalizedRoute.Equals("/finance/access", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   (permissions?.Any(permission =>
                       permission.StartsWith("Finance.Approval", StringComparison.OrdinalIgnoreCase) ||
                       permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase) ||
                       permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)) == true);
        }

        // Both branches below test the same keys. Here the prefix Finance.Approval. ends in a dot,
        // so unlike /finance/access it does not admit Finance.ApprovalPolicy keys.
        if (normalizedRoute.StartsWith("/finance/approvals", StringComparison.OrdinalIgnoreCase))
        {
            if (normalizedRoute.StartsWith("/finance/approvals/history", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, ["SuperAdmin"]) ||
                       (permissions?.Any(permission =>
                           permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase) ||
                           permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase) ||
                           permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)) == true);
            }

            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   (permissions?.Any(permission =>
                       permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase) ||
                       permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase) ||
                       permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)) == true);
        }

        // Fee pages accept finance staff by role, or holders of invoice, payment or reporting
        // keys. Only the listed subpaths are covered; any other /fees path falls through to the
        // catalog lookup and the admin catch-all.
        if (normalizedRoute.Equals("/fees", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/fees/entry", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/fees/setup", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/fees/records", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/fees/reports", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/fees/invoice-batches", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin",
                "Accountant"
            ]) ||
                   HasAnyPermission(permissions,
                   [
                       "Finance.Invoice.View",
                       "Finance.Invoice.Create",
                       "Finance.Payment.Receive",
                       "Finance.Reporting.View"
                   ]);
        }

        // Periods and posting profiles are tested before the general accounting rule because both
        // paths also start with /finance/accounting and need narrower keys.
        if (normalizedRoute.StartsWith("/finance/accounting", StringComparison.OrdinalIgnoreCase))
        {
            if (normalizedRoute.StartsWith("/finance/accounting/periods", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, ["SuperAdmin"]) ||
                       HasAnyPermission(permissions,
                       [
                           "Finance.Period.View",
                           "Finance.Period.Manage"
                       ]);
            }

            if (normalizedRoute.StartsWith("/finance/accounting/posting-profiles", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, ["SuperAdmin"]) ||
                       HasAnyPermission(permissions, ["Finance.PostingProfile.Manage"]);
            }

            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Finance.Accounting.View",
                       "Finance.Accounting.Manage",
                       "Finance.Journal.Reverse"
                   ]);
        }

        // Teacher is not among the roles here, so a teacher reaches attendance pages only through
        // Attendance.View or Attendance.Mark.
        if (normalizedRoute.Equals("/attendance", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/attendance/entry", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/attendance/records", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/attendance/reports", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "HR"
            ]) ||
                   HasAnyPermission(permissions,
                   [
                       "Attendance.View",
                       "Attendance.Mark"
                   ]);
        }

        // Timetable access falls back to the exam permissions, not a timetable key.
        if (normalizedRoute.Equals("/timetable", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/timetable/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AcademicsRoles) || HasAnyPermission(permissions,
            [
                "Academics.Exam.View",
                "Academics.Exam.Edit"
            ]);
        }

        // Must stay above the /exams rule. /exams/online also starts with /exams/ and would
        // otherwise get the academic exam test, which does not include Student.
        if (normalizedRoute.StartsWith("/online-assessments", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/exams/online", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin",
                "Teacher",
                "Student"
            ]) || HasAnyPermission(permissions,
            [
                "Academics.OnlineAssessment.Publish",
                "Academics.OnlineAssessment.Moderate"
            ]);
        }

        if (normalizedRoute.Equals("/exams", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/exams/", StringComparison.OrdinalIgnoreCase))
        {
            // Marks pages widen the role list to include Examiner. Every other exam page uses
            // AcademicsRoles with the same permission pair.
            if (normalizedRoute.StartsWith("/exams/manage/marks", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, MarksRoles) || HasAnyPermission(permissions,
                [
                    "Academics.Exam.View",
                    "Academics.Exam.Edit"
                ]);
            }

            return HasAnyRole(roles, AcademicsRoles) || HasAnyPermission(permissions,
            [
                "Academics.Exam.View",
                "Academics.Exam.Edit"
            ]);
        }

        // Role-only: no permission can grant these pages. Other /student-transfers paths are not
        // matched and fall through.
        if (normalizedRoute.StartsWith("/student-transfers/entry", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/student-transfers/records", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles);
        }

        // The trailing slash in the prefix means the bare /student-admin page is not matched here
        // and falls through.
        if (normalizedRoute.StartsWith("/student-admin/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin"
            ]);
        }

        // /entity-catalog is a bare prefix while /entity/ needs the slash, so /entity on its own
        // is not claimed here.
        if (normalizedRoute.StartsWith("/entity-catalog", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/entity/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]);
        }

        // Three key spellings are accepted for this area: a prefix under two namespaces, and an
        // exact View key under a third. Any one grants access.
        if (normalizedRoute.StartsWith("/security/test-users", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasPermissionPrefix(permissions, "Administration.Security.TestUsers.") ||
                   HasPermissionPrefix(permissions, "Security.TestUsers.") ||
                   HasAnyPermission(permissions, ["Administration.Security.TestUsers.View", "Security.TestUsers.View", "TestUsers.View"]);
        }

        // Principal joins the admin roles here. The other security pages grant by role only to
        // SuperAdmin.
        if (normalizedRoute.StartsWith("/security/identity-setup", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/security/role-management", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
                   [
                       "SuperAdmin",
                       "Admin",
                       "Principal"
                   ]) ||
                   HasPermissionPrefix(permissions, "Administration.Security.IdentitySetup.") ||
                   HasPermissionPrefix(permissions, "Security.IdentitySetup.") ||
                   HasAnyPermission(permissions, ["Administration.Security.IdentitySetup.View", "Security.IdentitySetup.View", "IdentitySetup.View"]);
        }

        if (normalizedRoute.StartsWith("/security/user-permissions", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasPermissionPrefix(permissions, "Administration.Security.UserPermissions.") ||
                   HasPermissionPrefix(permissions, "Security.UserPermissions.") ||
                   HasAnyPermission(permissions, ["Administration.Security.UserPermissions.View", "Security.UserPermissions.View", "UserPermissions.View"]);
        }

        // SuperAdmin only, with no permission route.
        if (normalizedRoute.StartsWith("/security/access-allocation", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]);
        }

        // The only rule that returns true unconditionally, so any user, even one with no roles,
        // may open contact pages.
        if (normalizedRoute.StartsWith("/contact-us", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        if (normalizedRoute.StartsWith("/settings/available-modules", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin"
            ]);
        }

        if (normalizedRoute.StartsWith("/settings/marketplace-pricing", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]);
        }

        // Tested before the broader sale-packages prefix so that Admin can reach activation while
        // the rest of /settings/sale-packages stays SuperAdmin-only.
        if (normalizedRoute.StartsWith("/settings/sale-packages/activation", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin"
            ]);
        }

        if (normalizedRoute.StartsWith("/settings/sale-packages", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]);
        }

        // General fallback for settings, open to admins only. Every more specific settings rule
        // must appear above this line or it will never run.
        if (normalizedRoute.StartsWith("/settings", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles);
        }

        // Product pages are also open to Store and Shop staff, or to inventory, store or shop
        // keys. All other master data is admin-only.
        if (normalizedRoute.StartsWith("/master-data", StringComparison.OrdinalIgnoreCase))
        {
            if (normalizedRoute.StartsWith("/master-data/product", StringComparison.OrdinalIgnoreCase) ||
                normalizedRoute.Equals("/master-data/products", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles, AdminRoles) ||
                       HasAnyRole(roles, ["Store", "Shop"]) ||
                       HasAnyPermission(permissions,
                       [
                           "Inventory.View",
                           "Inventory.Edit",
                           "Store.View",
                           "Shop.View"
                       ]);
            }

            return HasAnyRole(roles, AdminRoles);
        }

        // The Store role may use purchase pages but the Shop role may not. Purchase keys grant
        // access to anyone.
        if (normalizedRoute.Equals("/purchase", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/purchase/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles) ||
                   HasAnyRole(roles, ["Store"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Purchase.View",
                       "Purchase.Manage",
                       "Purchase.Receive"
                   ]);
        }

        if (normalizedRoute.Equals("/shop", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/shop/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles) ||
                   HasAnyRole(roles, ["Shop"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Shop.View",
                       "Shop.Sell"
                   ]);
        }

        if (normalizedRoute.Equals("/store", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/store/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles) ||
                   HasAnyRole(roles, ["Store"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Store.View",
                       "Store.Manage"
                   ]);
        }

        // Equals matches only the landing page. The /communication/ subpaths are handled by the
        // rules further down, and this test never claims them.
        if (normalizedRoute.Equals("/communication", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
                   [
                       "SuperAdmin",
                       "Admin",
                       "Principal"
                   ]) ||
                   HasPermissionPrefix(permissions, "Communication.");
        }

        // No permission fallback: a user without one of these roles is refused even if they hold
        // Communication keys.
        if (normalizedRoute.StartsWith("/parent-engagement", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
            [
                "SuperAdmin",
                "Admin",
                "Principal",
                "Teacher",
                "Parent"
            ]);
        }

        // Each communication subpage from here grants to SuperAdmin or to holders of its own keys.
        // Admin and Principal reach the landing page by role but need a matching key for these
        // pages.
        if (normalizedRoute.StartsWith("/communication/sms", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Alert.View",
                       "Communication.Alert.Manage"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/materials/setup", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions, ["Academics.Material.ManageAll"]);
        }

        if (normalizedRoute.StartsWith("/communication/notices/setup", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Notice.Approve",
                       "Communication.Notice.ManageAll",
                       "Communication.Notice.Edit"
                   ]);
        }

        // The reports and delivery pages accept the same three keys.
        if (normalizedRoute.StartsWith("/communication/reports", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Delivery.View",
                       "Communication.Broadcast.ViewDelivery",
                       "Communication.PrincipalOversight.View"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/broadcasts", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Broadcast.View",
                       "Communication.Broadcast.Create",
                       "Communication.Broadcast.Approve",
                       "Communication.Broadcast.Send",
                       "Communication.Broadcast.Cancel",
                       "Communication.Broadcast.Export"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/assignments", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Assignment.View",
                       "Communication.Assignment.Create",
                       "Communication.Assignment.Grade",
                       "Communication.Assignment.ManageAll"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/messages", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Message.Use",
                       "Communication.Message.Moderate",
                       "Communication.Message.Escalate"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/templates", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Template.View",
                       "Communication.Template.Manage",
                       "Communication.Template.Approve"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/delivery", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Delivery.View",
                       "Communication.Broadcast.ViewDelivery",
                       "Communication.PrincipalOversight.View"
                   ]);
        }

        if (normalizedRoute.StartsWith("/communication/settings", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions, ["Communication.Settings.Manage"]);
        }

        if (normalizedRoute.StartsWith("/communication/calendar", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, ["SuperAdmin"]) ||
                   HasAnyPermission(permissions,
                   [
                       "Communication.Dashboard.View",
                       "Communication.Calendar.View"
                   ]);
        }

        // The bare /study page and its records accept readers. Entry pages need create, publish or
        // manage keys, and their role list drops Parent and Student.
        if (normalizedRoute.Equals("/study", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, EducationViewRoles) || HasAnyPermission(permissions,
            [
                "Academics.Material.View",
                "Academics.Material.Create",
                "Academics.Material.Publish",
                "Academics.Material.ManageAll"
            ]);
        }

        if (normalizedRoute.StartsWith("/study/entry", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AcademicsRoles) || HasAnyPermission(permissions,
            [
                "Academics.Material.Create",
                "Academics.Material.Publish",
                "Academics.Material.ManageAll"
            ]);
        }

        if (normalizedRoute.StartsWith("/study/records", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, EducationViewRoles) || HasAnyPermission(permissions,
            [
                "Academics.Material.View",
                "Academics.Material.Create",
                "Academics.Material.Publish",
                "Academics.Material.ManageAll"
            ]);
        }

        // Review must be tested before the general lesson-planner rule, which would otherwise
        // admit Teacher and plain view or create keys. Only admins, or review and manage-all keys,
        // pass here.
        if (normalizedRoute.Equals("/lesson-planner/review", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/lesson-planner/review", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AdminRoles) || HasAnyPermission(permissions,
            [
                "Academics.LessonPlan.Review",
                "Academics.LessonPlan.ManageAll"
            ]);
        }

        if (normalizedRoute.Equals("/lesson-planner", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/lesson-planner/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, AcademicsRoles) || HasAnyPermission(permissions,
            [
                "Academics.LessonPlan.View",
                "Academics.LessonPlan.Create",
                "Academics.LessonPlan.Submit",
                "Academics.LessonPlan.Review",
                "Academics.LessonPlan.ManageAll"
            ]);
        }

        // Reading notices is granted by any Communication.Notice. key through the prefix.
        // /notices/entry defers to CanModerateNotices for the narrower moderation set.
        if (normalizedRoute.Equals("/notices", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, EducationViewRoles) || HasPermissionPrefix(permissions, "Communication.Notice.");
        }

        if (normalizedRoute.StartsWith("/notices/entry", StringComparison.OrdinalIgnoreCase))
        {
            return CanModerateNotices(roles, permissions);
        }

        if (normalizedRoute.StartsWith("/notices/records", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles, EducationViewRoles) || HasPermissionPrefix(permissions, "Communication.Notice.");
        }

        // A Parent or Student role refuses access before any grant is tried, so a user holding one
        // of those roles alongside SuperAdmin or HR is still refused. Otherwise any key starting
        // with Leave. grants access.
        if (normalizedRoute.Equals("/leave-management", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/leave-management/reports", StringComparison.OrdinalIgnoreCase))
        {
            if (HasAnyRole(roles, ["Parent", "Student"]))
            {
                return false;
            }

            return HasAnyRole(roles, ["SuperAdmin", "HR"]) ||
                   permissions?.Any(permission => permission.StartsWith("Leave.", StringComparison.OrdinalIgnoreCase)) == true;
        }

        // Unlike the leave-management rule, there is no Parent or Student refusal here.
        // SuperAdmin, HR or any Leave. key grants access, whatever the other roles.
        if (normalizedRoute.Equals("/leave", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/leave/entry", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/leave/records", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/leave/approvals", StringComparison.OrdinalIgnoreCase))
        {
            if (HasAnyRole(roles, ["SuperAdmin", "HR"]))
            {
                return true;
            }

            return permissions?.Any(permission => permission.StartsWith("Leave.", StringComparison.OrdinalIgnoreCase)) == true;
        }

        // Same test as the /leave rule, applied to the whole /student-leave tree.
        if (normalizedRoute.Equals("/student-leave", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/student-leave/", StringComparison.OrdinalIgnoreCase))
        {
            if (HasAnyRole(roles, ["SuperAdmin", "HR"]))
            {
                return true;
            }

            return permissions?.Any(permission => permission.StartsWith("Leave.", StringComparison.OrdinalIgnoreCase)) == true;
        }

        if (normalizedRoute.Equals("/staff-leave", StringComparison.OrdinalIgnoreCase) ||
            normalizedRoute.StartsWith("/staff-leave/", StringComparison.OrdinalIgnoreCase))
        {
            // Setup is role-only and checked first, so the Parent or Student refusal below does
            // not apply to it. It still needs SuperAdmin, Admin or HR.
            if (normalizedRoute.StartsWith("/staff-leave/setup", StringComparison.OrdinalIgnoreCase))
            {
                return HasAnyRole(roles,
                [
                    "SuperAdmin",
                    "Admin",
                    "HR"
                ]);
            }

            // For the rest of the tree, a Parent or Student role refuses access before the staff
            // role list or any Leave. key is tried.
            if (HasAnyRole(roles, ["Parent", "Student"]))
            {
                return false;
            }

            return HasAnyRole(roles,
                   [
                       "SuperAdmin",
                       "Admin",
                       "Principal",
                       "Teacher",
                       "Accountant",
                       "HR"
                   ]) ||
                   permissions?.Any(permission => permission.StartsWith("Leave.", StringComparison.OrdinalIgnoreCase)) == true;
        }

        // The trailing slash leaves the bare /documents page to the fallbacks below. Identity card
        // keys are the only permission route.
        if (normalizedRoute.StartsWith("/documents/", StringComparison.OrdinalIgnoreCase))
        {
            return HasAnyRole(roles,
                   [
                       "SuperAdmin",
                       "Admin"
                   ]) ||
                   HasAnyPermission(permissions,
                   [
                       "Academics.IdentityCard.View",
                       "Academics.IdentityCard.Design",
                       "Academics.IdentityCard.Print"
                   ]);
        }

        // Reached only by routes no rule above claimed. The catalog can grant access by permission
        // before the role checks.
        if (HasCatalogPermissionAccess(normalizedRoute, permissions))
        {
            return true;
        }

        // Admins may open every route left unclaimed by the rules above.
        if (HasAnyRole(roles, AdminRoles))
        {
            return true;
        }

        // Everyone else gets only the root and the /app tree. NormalizeRoute strips trailing
        // slashes, so /app/ arrives as /app and passes the pattern test.
        return normalizedRoute is "/" or "/app" || normalizedRoute.StartsWith("/app/", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Leave moderation requires SuperAdmin or HR, or any one of the listed review keys. Unlike the
    /// leave route rules, this needs an exact key, so a Leave.View holder who can open /leave pages
    /// is not a moderator.
    /// </summary>
    public static bool CanModerateLeave(IEnumerable<string> roles, IEnumerable<string>? permissions = null)
    {
        return HasAnyRole(roles, ["SuperAdmin", "HR"]) ||
               HasAnyPermission(permissions,
               [
                   "Leave.Admin",
                   "Leave.ReviewTeacher",
                   "Leave.ReviewHod",
                   "Leave.ReviewHr",
                   "Leave.ReviewPrincipal"
               ]);
    }

    /// <summary>
    /// Notice moderation, used for /notices/entry: admins, teachers, or any create, approve,
    /// manage-all or edit notice key. Parent and Student can read notices through
    /// EducationViewRoles but do not pass this test.
    /// </summary>
    public static bool CanModerateNotices(IEnumerable<string> roles, IEnumerable<string>? permissions = null)
    {
        return HasAnyRole(roles, AdminRoles) || HasAnyRole(roles, ["Teacher"]) ||
               HasAnyPermission(permissions,
               [
                   "Communication.Notice.Create",
                   "Communication.Notice.Approve",
                   "Communication.Notice.ManageAll",
                   "Communication.Notice.Edit"
               ]);
    }

    /// <summary>
    /// Role-only test with no permission override. True when the user holds Parent or Teacher.
    /// </summary>
    public static bool CanUseParentTeacherWhatsApp(IEnumerable<string> roles)
    {
        return HasAnyRole(roles,
        [
            "Parent",
            "Teacher"
        ]);
    }

    /// <summary>
    /// Builds a case-insensitive set from the user's roles, so admin and ADMIN both match Admin,
    /// then reports whether any allowed role is in it. A null role list counts as empty, and an
    /// empty allowed list yields false. The set is rebuilt on every call.
    /// </summary>
    public static bool HasAnyRole(IEnumerable<string> roles, params IEnumerable<string> allowedRoles)
    {
        var roleSet = new HashSet<string>(roles ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        return allowedRoles.Any(roleSet.Contains);
    }

    /// <summary>
    /// Same approach as HasAnyRole, applied to permission keys. A null permissions list counts as
    /// empty, so the result is false and the calling rule falls back to its role test.
    /// </summary>
    public static bool HasAnyPermission(IEnumerable<string>? permissions, params IEnumerable<string> requiredPermissions)
    {
        var permissionSet = new HashSet<string>(permissions ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase);
        return requiredPermissions.Any(permissionSet.Contains);
    }

    /// <summary>
    /// Case-insensitive prefix test over every key; null permissions give false. Callers pass
    /// prefixes ending in a dot, such as Finance., so Finance.Invoice.View passes but a key named
    /// FinanceX does not.
    /// </summary>
    public static bool HasPermissionPrefix(IEnumerable<string>? permissions, string prefix)
    {
        if (permissions == null)
        {
            return false;
        }

        return permissions.Any(permission => permission.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Looks up the route in FormPermissionCatalog and grants access if the user holds the
    /// PermissionKey of any action on the returned binding. A missing binding, or one with no
    /// actions, yields false and leaves the decision to the admin catch-all.
    /// </summary>
    private static bool HasCatalogPermissionAccess(string normalizedRoute, IEnumerable<string>? permissions)
    {
        var binding = FormPermissionCatalog.Resolve(null, normalizedRoute);
        if (binding == null || binding.Actions.Count == 0)
        {
            return false;
        }

        return HasAnyPermission(permissions, binding.Actions.Select(action => action.PermissionKey));
    }

    /// <summary>
    /// Example: " settings/leads/?tab=2" is cut at the ? to " settings/leads/", trimmed, given a
    /// leading slash and stripped of its trailing slash, giving /settings/leads. Null, empty or
    /// whitespace input becomes /.
    /// </summary>
    private static string NormalizeRoute(string route)
    {
        if (string.IsNullOrWhiteSpace(route))
        {
            return "/";
        }

        // Split keeps only the text before the first ? or #, so query strings and fragments never
        // reach the prefix tests.
        var value = route.Split('?', '#')[0].Trim();
        if (!value.StartsWith('/'))
        {
            value = "/" + value;
        }

        // Trimming trailing slashes leaves an empty string for inputs such as / or ///, and the
        // pattern maps that back to /.
        return value.TrimEnd('/') is { Length: > 0 } trimmed ? trimmed : "/";
    }
}
