/*
 * Holds a fixed table of portal forms, each with a route, a display name and the permission keys
 * its actions need, and answers lookups against it. A static constructor indexes the table twice,
 * by form id and by canonical route. Resolve tries the id, then the exact route, then the longest
 * registered route that is a path prefix. BuildTree turns sidebar menu entries into a three-level
 * tree of components, modules and forms, using the same lookup to attach actions. SearchForms
 * filters a built tree by a text term.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelbeTro.Web.Client;

/// <summary>
/// Maps portal forms (by id or route) to permission keys and action labels.
/// Route keys are canonical (leading slash, no query string, no trailing slash, lowercase).
/// </summary>
public static class FormPermissionCatalog
{
    /// <summary>
    /// Keys are routes already passed through NormalizeRoute, so lookups must normalize their input
    /// the same way before probing.
    /// </summary>
    private static readonly Dictionary<string, FormPermissionBinding> BindingsByRoute =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Form ids are stored as given; the case-insensitive comparer is what makes "Exams-Setup" find
    /// "exams-setup".
    /// </summary>
    private static readonly Dictionary<string, FormPermissionBinding> BindingsByFormId =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Runs once, before first use of any member, and fills both indexes from the lazily yielded
    /// binding list. Assignment by indexer means a later binding with the same id or canonical
    /// route replaces an earlier one instead of throwing.
    /// </summary>
    static FormPermissionCatalog()
    {
        foreach (var binding in CreateBindings())
        {
            // A binding with a blank route is reachable only by id, and one with a blank id only
            // by route.
            if (!string.IsNullOrWhiteSpace(binding.Route))
            {
                BindingsByRoute[NormalizeRoute(binding.Route)] = binding;
            }

            if (!string.IsNullOrWhiteSpace(binding.FormId))
            {
                BindingsByFormId[binding.FormId] = binding;
            }
        }
    }

    /// <summary>
    /// Returns null when neither argument leads to a binding. An unknown or blank form id is not an
    /// error; the lookup simply falls through to the route.
    /// </summary>
    public static FormPermissionBinding? Resolve(string? formId, string? route)
    {
        // The id wins over the route: an entry whose id is registered gets that binding even if
        // its route points at a different form.
        if (!string.IsNullOrWhiteSpace(formId) && BindingsByFormId.TryGetValue(formId, out var byId))
        {
            return byId;
        }

        if (!string.IsNullOrWhiteSpace(route))
        {
            // Query string, case and trailing slashes are removed here, so "/Exams/Marks/?tab=2"
            // probes as "/exams/marks".
            var normalized = NormalizeRoute(route);
            if (BindingsByRoute.TryGetValue(normalized, out var exact))
            {
                return exact;
            }

            // Prefix fallback for deeper paths. For "/exams/manage/marks/42", both "/exams" and
            // "/exams/manage/marks" match on a segment boundary and the longer one wins, giving
            // Marks Entry. Appending "/" keeps "/examsx" from matching "/exams".
            FormPermissionBinding? bestPrefix = null;
            foreach (var kvp in BindingsByRoute)
            {
                if (normalized.Equals(kvp.Key, StringComparison.OrdinalIgnoreCase) ||
                    normalized.StartsWith(kvp.Key + "/", StringComparison.OrdinalIgnoreCase))
                {
                    // The first match is always taken; later ones replace it only when their key
                    // is strictly longer, so the result does not depend on dictionary order when
                    // lengths differ.
                    if (bestPrefix is null || kvp.Key.Length > bestPrefix.Route.Length)
                    {
                        bestPrefix = kvp.Value;
                    }
                }
            }

            // Still null when no registered route prefixes the path, e.g. "/student-leave" itself,
            // which has children but no binding of its own.
            return bestPrefix;
        }

        return null;
    }

    /// <summary>
    /// Keys come back in the order the binding lists its actions, with case-insensitive duplicates
    /// removed; an unresolved form yields an empty array rather than null.
    /// </summary>
    public static IReadOnlyList<string> PermissionKeysForForm(string? formId, string? route)
    {
        var binding = Resolve(formId, route);
        return binding is null
            ? Array.Empty<string>()
            : binding.Actions.Select(a => a.PermissionKey).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    }

    /// <summary>
    /// Entries that are inactive, hidden or lack an id are dropped, and when several share an id
    /// (ignoring case) only the first in input order is kept.
    /// </summary>
    public static IReadOnlyList<RoleFormTreeComponent> BuildTree(IReadOnlyList<SidebarMenuEntry> entries)
    {
        var active = entries
            .Where(entry => !string.IsNullOrWhiteSpace(entry.Id) && entry.IsActive && entry.IsVisible)
            .GroupBy(entry => entry.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .ToArray();

        // Child lists keyed by parent id, each sorted by SortOrder then MenuName. Only parents
        // with at least one child appear, which is how later steps tell a module from a leaf.
        var children = active
            .Where(entry => !string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .GroupBy(entry => entry.ParentMenuId!, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(
                group => group.Key,
                group => group.OrderBy(entry => entry.SortOrder).ThenBy(entry => entry.MenuName).ToArray(),
                StringComparer.OrdinalIgnoreCase);

        // Only entries with no parent become components. An entry whose parent was filtered out is
        // neither a root nor reachable from one, so it never appears in the tree.
        var roots = active
            .Where(entry => string.IsNullOrWhiteSpace(entry.ParentMenuId))
            .OrderBy(entry => entry.SortOrder)
            .ThenBy(entry => entry.MenuName)
            .ToArray();

        var components = new List<RoleFormTreeComponent>();
        foreach (var component in roots)
        {
            // A root with no children gets an empty list here, ends with no modules and is left
            // out.
            var topLevel = children.GetValueOrDefault(component.Id, Array.Empty<SidebarMenuEntry>());
            var modules = new List<RoleFormTreeModule>();

            // Children without their own children are forms placed directly under the component;
            // children that have children are treated as modules.
            var directForms = topLevel.Where(child => !children.ContainsKey(child.Id)).ToArray();
            foreach (var module in topLevel.Where(child => children.ContainsKey(child.Id)))
            {
                // Modules whose subtree yields no form node are skipped.
                var forms = CollectForms(module, children);
                if (forms.Count > 0)
                {
                    modules.Add(new RoleFormTreeModule(module.Id, module.MenuName, forms));
                }
            }

            if (directForms.Length > 0)
            {
                var directNodes = directForms
                    .Select(ToFormNode)
                    .Where(form => form is not null)
                    .Cast<RoleFormTreeForm>()
                    .ToArray();
                if (directNodes.Length > 0)
                {
                    // Direct forms are wrapped in a synthetic module placed first. For a root
                    // "acad" with a leaf "timetable" and a module "exams", the result is modules
                    // "acad-forms" then "exams". Unlike CollectForms, these keep their sibling
                    // sort order and are not deduplicated.
                    modules.Insert(0, new RoleFormTreeModule(
                        $"{component.Id}-forms",
                        $"{component.MenuName} forms",
                        directNodes));
                }
            }

            // Components end up in the tree only if at least one module survived.
            if (modules.Count > 0)
            {
                components.Add(new RoleFormTreeComponent(component.Id, component.MenuName, modules));
            }
        }

        return components;
    }

    /// <summary>
    /// With a blank query every form of the tree is returned, flattened in tree order.
    /// </summary>
    public static IReadOnlyList<RoleFormTreeForm> SearchForms(
        IReadOnlyList<RoleFormTreeComponent> tree,
        string? query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            return tree.SelectMany(component => component.Modules).SelectMany(module => module.Forms).ToArray();
        }

        // The term is trimmed and matched as a case-insensitive substring against form name,
        // route, action labels and permission keys, and also against the enclosing module and
        // component names, so a term matching a component name returns all of its forms. "marks"
        // hits Marks Entry through its route "/exams/manage/marks" and Marks Grading through its
        // name.
        var term = query.Trim();
        return tree
            .SelectMany(component => component.Modules.SelectMany(module => module.Forms.Select(form => new
            {
                Component = component,
                Module = module,
                Form = form
            })))
            .Where(item =>
                item.Form.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || (item.Form.Route?.Contains(term, StringComparison.OrdinalIgnoreCase) ?? false)
                || item.Form.Actions.Any(action =>
                    action.ActionLabel.Contains(term, StringComparison.OrdinalIgnoreCase)
                    || action.PermissionKey.Contains(term, StringComparison.OrdinalIgnoreCase))
                || item.Module.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
                || item.Component.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
            .Select(item => item.Form)
            .ToArray();
    }

    /// <summary>
    /// Flattens a module's whole subtree into a list of leaf forms, however deep the nesting.
    /// </summary>
    private static IReadOnlyList<RoleFormTreeForm> CollectForms(
        SidebarMenuEntry module,
        IReadOnlyDictionary<string, SidebarMenuEntry[]> children)
    {
        var forms = new List<RoleFormTreeForm>();

        // Depth-first walk: only leaves (entries with no children) become forms; intermediate
        // nodes only contribute their descendants, so the module itself is never a form because
        // callers pass only entries with children.
        void Walk(SidebarMenuEntry node)
        {
            if (!children.TryGetValue(node.Id, out var childNodes) || childNodes.Length == 0)
            {
                var leaf = ToFormNode(node);
                if (leaf is not null)
                {
                    forms.Add(leaf);
                }

                return;
            }

            foreach (var child in childNodes)
            {
                Walk(child);
            }
        }

        Walk(module);
        // Duplicate ids keep the first leaf found; the list is then sorted by name ignoring case,
        // so forms inside a module do not follow the menu's SortOrder.
        return forms
            .GroupBy(form => form.Id, StringComparer.OrdinalIgnoreCase)
            .Select(group => group.First())
            .OrderBy(form => form.Name, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Returns null for an entry with no route whose id is not registered, which keeps pure
    /// grouping entries out of the tree.
    /// </summary>
    private static RoleFormTreeForm? ToFormNode(SidebarMenuEntry entry)
    {
        if (string.IsNullOrWhiteSpace(entry.Route) && !BindingsByFormId.ContainsKey(entry.Id))
        {
            return null;
        }

        // An entry with a route that matches nothing still becomes a form, but with no actions.
        var binding = Resolve(entry.Id, entry.Route);
        var actions = binding?.Actions ?? Array.Empty<FormPermissionAction>();
        // Name falls back from the menu name to the binding's form name to the raw id.
        var name = !string.IsNullOrWhiteSpace(entry.MenuName) ? entry.MenuName : binding?.FormName ?? entry.Id;
        // The entry's own route is kept as given, without normalization; the binding's route is
        // used only when the entry has none.
        return new RoleFormTreeForm(entry.Id, name, entry.Route ?? binding?.Route, actions);
    }

    /// <summary>
    /// Builds the canonical key form. " Exams/Manage/Marks/?tab=1" trims to
    /// "Exams/Manage/Marks/?tab=1", loses the query to "Exams/Manage/Marks/", gains a leading
    /// slash, drops the trailing slash and lowercases to "/exams/manage/marks". A path of only
    /// slashes trims to "" and becomes "/".
    /// </summary>
    private static string NormalizeRoute(string route)
    {
        var path = route.Trim();
        var queryIndex = path.IndexOf('?', StringComparison.Ordinal);
        if (queryIndex >= 0)
        {
            path = path[..queryIndex];
        }

        if (!path.StartsWith('/'))
        {
            path = "/" + path;
        }

        var trimmed = path.TrimEnd('/');
        return (trimmed == "" ? "/" : trimmed).ToLowerInvariant();
    }

    /// <summary>
    /// Short builders that keep the binding table on one line per form; the params array of B
    /// becomes the binding's action list.
    /// </summary>
    private static FormPermissionAction A(string label, string key) => new(label, key);

    private static FormPermissionBinding B(
        string formId,
        string route,
        string formName,
        params FormPermissionAction[] actions) => new(formId, route, formName, actions);

    /// <summary>
    /// Each form id and canonical route below is distinct, so no binding replaces another when the
    /// constructor indexes them. Child routes such as "/exams/manage/marks" sit under a parent
    /// route, and the prefix fallback in Resolve picks the deepest one that fits a request path.
    /// </summary>
    private static IEnumerable<FormPermissionBinding> CreateBindings()
    {
        // Admissions
        yield return B("admissions-dashboard", "/admissions", "Admissions", A("View", "Admissions.View"), A("Edit", "Admissions.Edit"));
        // "/admissions/reports/…" resolves here, while any other path under "/admissions" falls
        // back to the dashboard binding.
        yield return B("admissions-reports", "/admissions/reports", "Admissions Reports", A("View", "Admissions.View"));

        // Attendance
        yield return B("attendance-dashboard", "/attendance", "Attendance", A("View", "Attendance.View"), A("Mark", "Attendance.Mark"));
        yield return B("attendance-entry", "/attendance/entry", "Mark Attendance", A("View", "Attendance.View"), A("Mark", "Attendance.Mark"));
        yield return B("attendance-records", "/attendance/records", "Attendance Position", A("View", "Attendance.View"));
        yield return B("attendance-reports", "/attendance/reports", "Attendance Reports", A("View", "Attendance.View"));

        // Leave management
        yield return B("leave-dashboard", "/leave-management", "Leave Management",
            A("Submit", "Leave.Submit"), A("View own", "Leave.ViewOwn"), A("View department", "Leave.ViewDepartment"),
            A("Review teacher", "Leave.ReviewTeacher"), A("Review HoD", "Leave.ReviewHod"), A("Review HR", "Leave.ReviewHr"),
            A("Review principal", "Leave.ReviewPrincipal"), A("Admin", "Leave.Admin"));
        // Student and staff leave forms live under their own route roots, which have no binding of
        // their own; only paths at or below these listed routes resolve.
        yield return B("leave-student-entry", "/student-leave/entry", "New Student Leave Request",
            A("Submit", "Leave.Submit"), A("View own", "Leave.ViewOwn"), A("Admin", "Leave.Admin"));
        yield return B("leave-student-records", "/student-leave/records", "Student Leave Requests",
            A("View own", "Leave.ViewOwn"), A("View department", "Leave.ViewDepartment"), A("Admin", "Leave.Admin"));
        yield return B("leave-student-balances", "/student-leave/balances", "Student Leave Balances",
            A("View department", "Leave.ViewDepartment"), A("Admin", "Leave.Admin"));
        yield return B("leave-student-approvals", "/student-leave/approvals", "Student Leave Approvals",
            A("Review teacher", "Leave.ReviewTeacher"), A("Review HoD", "Leave.ReviewHod"), A("Review HR", "Leave.ReviewHr"),
            A("Review principal", "Leave.ReviewPrincipal"), A("Admin", "Leave.Admin"));
        yield return B("leave-staff-entry", "/staff-leave/entry", "New Staff Leave Request",
            A("Submit", "Leave.Submit"), A("View own", "Leave.ViewOwn"));
        yield return B("leave-staff-records", "/staff-leave/records", "Staff Leave Requests",
            A("View own", "Leave.ViewOwn"), A("View department", "Leave.ViewDepartment"), A("Admin", "Leave.Admin"));
        yield return B("leave-staff-balances", "/staff-leave/balances", "Staff Leave Balances",
            A("View department", "Leave.ViewDepartment"), A("Admin", "Leave.Admin"));
        yield return B("leave-staff-approvals", "/staff-leave/approvals", "Staff Leave Approvals",
            A("Review teacher", "Leave.ReviewTeacher"), A("Review HoD", "Leave.ReviewHod"), A("Review HR", "Leave.ReviewHr"),
            A("Review principal", "Leave.ReviewPrincipal"), A("Admin", "Leave.Admin"));
        yield return B("leave-reports", "/leave-management/reports", "Leave Reports", A("View department", "Leave.ViewDepartment"), A("Admin", "Leave.Admin"));

        // Timetable & exams
        yield return B("timetable-dashboard", "/timetable", "Timetable", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        // The timetable and exam forms list the exam permission keys for both viewing and editing.
        yield return B("timetable-create", "/timetable/entry", "Create Timetable", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("timetable-crosstab", "/timetable/teacher-subject-crosstab", "Teacher / Subject", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("timetable-period-crossover", "/timetable/teacher-period-crossover", "Teacher Periods", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("timetable-free-period", "/timetable/free-period-assignment", "Free Period Assign", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("timetable-reports", "/timetable/reports", "Timetable Reports", A("View", "Academics.Exam.View"));

        yield return B("exams-dashboard", "/exams", "Exams", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-setup", "/exams/entry", "Exam Setup", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-eligibility", "/exams/subject-eligibility", "Eligibility", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        // Two segments deep, so it outranks "/exams" for paths under "/exams/manage/marks" and
        // nothing resolves "/exams/manage" alone except via "/exams".
        yield return B("exams-marks", "/exams/manage/marks", "Marks Entry", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-results", "/exams/manage/results", "Results & Analytics", A("View", "Academics.Exam.View"));
        yield return B("exams-reports", "/exams/reports", "Exam Reports", A("View", "Academics.Exam.View"));
        yield return B("exams-datesheet", "/exams/datesheet", "Datesheet", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-halls", "/exams/halls", "Exam Halls", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-admit-cards", "/exams/admit-cards", "Admit Cards", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-result-cards", "/exams/result-cards", "Result Cards", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));
        yield return B("exams-grading", "/exams/marks-grading", "Marks Grading", A("View", "Academics.Exam.View"), A("Edit", "Academics.Exam.Edit"));

        // Lesson planner & assessments
        yield return B("lesson-planner-dashboard", "/lesson-planner", "Lesson Planner",
            A("View", "Academics.LessonPlan.View"), A("Create", "Academics.LessonPlan.Create"), A("Submit", "Academics.LessonPlan.Submit"),
            A("Review", "Academics.LessonPlan.Review"), A("Manage all", "Academics.LessonPlan.ManageAll"));
        yield return B("lesson-planner-entry", "/lesson-planner/entry", "New / Edit Lesson Plan",
            A("View", "Academics.LessonPlan.View"), A("Create", "Academics.LessonPlan.Create"), A("Submit", "Academics.LessonPlan.Submit"));
        yield return B("lesson-planner-records", "/lesson-planner/records", "Lesson Plans",
            A("View", "Academics.LessonPlan.View"), A("Manage all", "Academics.LessonPlan.ManageAll"));
        yield return B("lesson-planner-review", "/lesson-planner/review", "Lesson Plan Review",
            A("Review", "Academics.LessonPlan.Review"), A("Manage all", "Academics.LessonPlan.ManageAll"));
        // Assessment forms expose only publish and moderate actions; no separate view key is
        // listed.
        yield return B("assessment-workspace", "/online-assessments", "Assessment Papers",
            A("Publish", "Academics.OnlineAssessment.Publish"), A("Moderate", "Academics.OnlineAssessment.Moderate"));
        yield return B("assessment-dashboard", "/online-assessments/dashboard", "Online Assessment Dashboard",
            A("Publish", "Academics.OnlineAssessment.Publish"), A("Moderate", "Academics.OnlineAssessment.Moderate"));

        // Finance & accounting
        yield return B("fees-dashboard", "/fees", "Fee Management",
            A("View invoices", "Finance.Invoice.View"), A("Create invoices", "Finance.Invoice.Create"),
            A("Receive payment", "Finance.Payment.Receive"), A("Concession", "Finance.Concession.Manage"),
            A("Reporting", "Finance.Reporting.View"));
        yield return B("fees-entry", "/fees/entry", "Fee Entry",
            A("View invoices", "Finance.Invoice.View"), A("Create invoices", "Finance.Invoice.Create"),
            A("Receive payment", "Finance.Payment.Receive"), A("Concession", "Finance.Concession.Manage"));
        yield return B("fees-records", "/fees/records", "Fee Records", A("View invoices", "Finance.Invoice.View"), A("Reporting", "Finance.Reporting.View"));
        yield return B("fees-reports", "/fees/reports", "Fee Reports", A("Reporting", "Finance.Reporting.View"));
        // Accounting bundles journal reversal and period keys with its own view and manage keys,
        // so PermissionKeysForForm returns all five for this form.
        yield return B("finance-accounting", "/finance/accounting", "Accounting",
            A("View", "Finance.Accounting.View"), A("Manage", "Finance.Accounting.Manage"),
            A("Reverse journal", "Finance.Journal.Reverse"), A("View periods", "Finance.Period.View"),
            A("Manage periods", "Finance.Period.Manage"));
        yield return B("finance-expenses", "/finance/expenses", "Expenses", A("Manage", "Finance.Expense.Manage"));
        yield return B("finance-payroll", "/finance/payroll", "Payroll",
            A("View", "Finance.Payroll.View"), A("Process", "Finance.Payroll.Process"),
            A("Approve", "Finance.Payroll.Approve"), A("Setup", "Finance.Payroll.Setup"));
        yield return B("finance-approvals", "/finance/approvals", "Finance Approvals",
            A("Decide", "Finance.Approval.Decide"), A("Campus", "Finance.Approval.Campus"),
            A("Central", "Finance.Approval.Central"), A("Executive", "Finance.Approval.Executive"));
        yield return B("finance-access", "/finance/access", "Finance Access Management",
            A("View approval policy", "Finance.ApprovalPolicy.View"), A("Manage approval policy", "Finance.ApprovalPolicy.Manage"));

        // Communication
        yield return B("communication-portal", "/communication", "Communication Portal", A("Dashboard", "Communication.Dashboard.View"));
        // Registered under communication but carries academic material keys; the route "/study" is
        // what request paths must start with.
        yield return B("communication-study", "/study", "Study Materials",
            A("View", "Academics.Material.View"), A("Create", "Academics.Material.Create"),
            A("Publish", "Academics.Material.Publish"), A("Manage all", "Academics.Material.ManageAll"));
        yield return B("communication-notices", "/notices", "News & Notices",
            A("View", "Communication.Notice.View"), A("Create", "Communication.Notice.Create"),
            A("Edit", "Communication.Notice.Edit"), A("Approve", "Communication.Notice.Approve"),
            A("Manage all", "Communication.Notice.ManageAll"));
        yield return B("notices-entry", "/notices/entry", "Notice Entry",
            A("Create", "Communication.Notice.Create"), A("Edit", "Communication.Notice.Edit"), A("Approve", "Communication.Notice.Approve"));
        yield return B("communication-parent-connect", "/parent-engagement", "Parent-Teacher Connect",
            A("Use messaging", "Communication.Message.Use"), A("Moderate", "Communication.Message.Moderate"));

        // Purchase, shop, store
        yield return B("purchase-dashboard", "/purchase", "Purchase Management",
            A("View", "Purchase.View"), A("Manage", "Purchase.Manage"), A("Receive", "Purchase.Receive"));
        yield return B("purchase-orders", "/purchase/orders", "Purchase Orders", A("View", "Purchase.View"), A("Manage", "Purchase.Manage"));
        yield return B("purchase-receipts", "/purchase/receipts", "Goods Receipts", A("Receive", "Purchase.Receive"), A("View", "Purchase.View"));
        yield return B("shop-dashboard", "/shop", "Shop Management", A("View", "Shop.View"), A("Sell", "Shop.Sell"));
        yield return B("shop-sales", "/shop/sales", "POS / Sales", A("View", "Shop.View"), A("Sell", "Shop.Sell"));
        yield return B("store-dashboard", "/store", "Store Management",
            A("View", "Store.View"), A("Manage", "Store.Manage"), A("Inventory view", "Inventory.View"), A("Inventory edit", "Inventory.Edit"));
        yield return B("store-stock", "/store/stock", "Store Stock",
            A("View", "Store.View"), A("Manage", "Store.Manage"), A("Inventory view", "Inventory.View"));

        // Documents, students
        yield return B("documents-identity-cards", "/documents/identity-cards", "Student Identity Cards",
            A("View", "Academics.IdentityCard.View"), A("Design", "Academics.IdentityCard.Design"), A("Print", "Academics.IdentityCard.Print"));
        // Longer than "/documents/identity-cards", so design sub-paths resolve here rather than to
        // the card list.
        yield return B("documents-identity-card-design", "/documents/identity-cards/design", "Design ID Card",
            A("Design", "Academics.IdentityCard.Design"), A("View", "Academics.IdentityCard.View"));
        // Matches "/students" and anything below it, since no deeper student route is registered.
        yield return B("students-list", "/students", "Students", A("View", "Students.View"));
    }
}
