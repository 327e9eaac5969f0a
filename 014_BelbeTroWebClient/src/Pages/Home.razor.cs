/*
 * Renders the signed-in landing page at /app as a hand-built render tree and drives the data
 * loading behind it. Rendering branches on the API client's state: a restoring-session panel until
 * the client is initialized, a login form while unauthenticated, then one view per role. Students
 * get a dashboard built from a single student-dashboard response, teachers and parents get their
 * own components, and any other role gets a hub of module cards grouped by component.
 * OnAfterRenderAsync initializes the client once and then loads whatever the current role needs,
 * and login and the refresh button reuse the same loaders. Each loader sets a loading flag, asks
 * for a render, fetches, then clears the flag and renders again, while the school-name event is
 * subscribed in OnInitialized and removed in Dispose.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Routable at /app. The class has no markup, so every element, attribute and sequence number is
/// emitted by the methods below.
/// </summary>
[Route("/app")]
public class Home : ComponentBase, IDisposable
{
    /// <summary>
    /// localStorage key for a dismissed implementer nudge. EvaluateImplementerNudgeAsync reads it
    /// and DismissImplementerNudge writes "1" under it, so both must keep using this same constant.
    /// </summary>
    private const string ImplementerNudgeDismissedKey = "ls.implementer.nudge.dismissed";
    /// <summary>
    /// Added as a value-less attribute to every element this component opens. The literal markup
    /// strings carry the same attribute text inline, so changing this constant alone would leave
    /// those fragments out of step with the styles that target it.
    /// </summary>
    private const string CssScope = "b-up0bjwr9f1";

    /// <summary>
    /// Injected properties are assigned by the framework before any lifecycle method runs, so they
    /// are non-null by the time they are used here. Js is used only for localStorage access in the
    /// nudge methods.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private RuntimeConfiguration RuntimeConfiguration { get; set; } = null!;
    /// <summary>
    /// Session state is read from the API client on each render rather than copied into fields.
    /// This covers initialization, authentication, roles, permissions and the trial flags.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Bound to the login inputs through explicit Value/ValueChanged pairs. The field is readonly
    /// so the EditForm model instance never changes, and its properties are updated in place.
    /// </summary>
    private readonly LoginModel loginModel = new();
    /// <summary>
    /// Login outcome text shown under the form. A null or whitespace value hides the paragraph.
    /// </summary>
    private string? statusMessage;
    /// <summary>
    /// Filtered module links for the hub. It starts empty, so VisibleDashboardCount is zero until
    /// LoadDashboardHubAsync fills it, and it is reset to empty when that load fails.
    /// </summary>
    private IReadOnlyList<ModuleDashboardLink> hubDashboards = [];
    /// <summary>
    /// Rendered into PageTitle on every pass. The school name from the API or from the
    /// SchoolNameChanged event replaces it, and this default stays if the lookup fails.
    /// </summary>
    private string pageTitle = "School Management System";
    /// <summary>
    /// Set at the start of the startup work in OnAfterRenderAsync, so that sequence runs at most
    /// once for this instance.
    /// </summary>
    private bool initialized;
    private bool showPassword;
    private bool isLoggingIn;
    /// <summary>
    /// True while LoadStudentDashboardAsync runs. It disables the refresh button and, when no
    /// dashboard is loaded yet, shows the loading skeleton.
    /// </summary>
    private bool isDashboardLoading;
    private string? dashboardMessage;
    private bool isHubLoading;
    /// <summary>
    /// Only EvaluateImplementerNudgeAsync sets this to true. Dismissing the nudge sets it back to
    /// false for this instance.
    /// </summary>
    private bool showImplementerNudge;

    /// <summary>
    /// Null before the first student load, after logout, and after a load that returns nothing. A
    /// load that throws leaves the previous value in place, so a refresh error keeps the last
    /// dashboard on screen.
    /// </summary>
    private StudentDashboardResponse? studentDashboard;

    private bool IsAuthenticated => ApiClient.IsAuthenticated;

    /// <summary>
    /// Role tests are recomputed from the current session on every access, so they follow login and
    /// logout without extra state. With no session, null roles are passed to RoleAccessMatrix.
    /// </summary>
    private bool IsStudent =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["Student"]);

    private bool IsTeacher =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["Teacher"]);

    private bool IsParent =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["Parent"]);

    /// <summary>
    /// Uses the route-level access check for /implement with both roles and permissions. Both the
    /// guide card and the nudge depend on it.
    /// </summary>
    private bool CanOpenImplementer =>
        RoleAccessMatrix.CanAccessRoute("/implement", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// DayOfWeek numbers for Monday through Saturday. The timetable grid draws one column per entry
    /// in this order, so slots with value 0 (Sunday) are never shown.
    /// </summary>
    private static readonly int[] SchoolDays = [1, 2, 3, 4, 5, 6];

    /// <summary>
    /// An hour below 12 gives morning, 12 through 16 gives afternoon, and 17 onward gives evening.
    /// For example, 16:59 is still afternoon and 17:00 is evening.
    /// </summary>
    private string DayPart => DateTime.Now.Hour < 12 ? "morning" : DateTime.Now.Hour < 17 ? "afternoon" : "evening";
    /// <summary>
    /// Builds the hero subtitle from the dashboard. With grade "Grade 5", section "B", campus
    /// "Main" and code "S-01" it reads "Grade 5 · Section B · Main · ID S-01". A blank section
    /// drops the whole " · Section" part, and before any dashboard loads a generic line is shown.
    /// </summary>
    private string StudentClassLine => studentDashboard == null ? "Your academic overview" : $"{studentDashboard.GradeName}{(string.IsNullOrWhiteSpace(studentDashboard.SectionName) ? "" : " · Section " + studentDashboard.SectionName)} · {studentDashboard.CampusName} · ID {studentDashboard.StudentCode}";
    /// <summary>
    /// Describes only the first assignment in the list as returned, using DueText. An empty or
    /// missing list gives "Nothing pending".
    /// </summary>
    private string NextAssignmentText => studentDashboard?.Assignments?.FirstOrDefault() is { } item ? DueText(item.DueDate) : "Nothing pending";
    /// <summary>
    /// For the first assessment, a closing date takes priority over the subject name, formatted as
    /// two-digit day and short month. With no assessments the text is "No test available".
    /// </summary>
    private string NextAssessmentText => studentDashboard?.Assessments?.FirstOrDefault() is { } item
        ? item.AvailableUntil.HasValue ? $"Closes {item.AvailableUntil.Value:dd MMM}" : item.SubjectName
        : "No test available";
    /// <summary>
    /// The grade falls back to "-" when absent. For example, term "Term 1" with no grade gives
    /// "Term 1 · Grade -".
    /// </summary>
    private string LatestResultDetail => studentDashboard?.LatestResult is { } result
        ? result.TermName + " · Grade " + (result.Grade ?? "-")
        : "Awaiting published results";

    /// <summary>
    /// Sunday is 0 and Saturday is 6, matching the values in SchoolDays and the slot.DayOfWeek
    /// numbers it is compared against.
    /// </summary>
    private int CurrentDay => (int)DateTime.Today.DayOfWeek;
    /// <summary>
    /// Recomputed on every access. Links are grouped by Component ignoring case, and groups are
    /// ordered by their smallest ComponentSortOrder and then by name. Modules inside a group are
    /// ordered by SortOrder, then Title. For example, links in "Finance" (sort 2) and in
    /// "academics"/"Academics" (sorts 1 and 3) yield the academics group first because its minimum
    /// is 1. That group is labelled with the spelling and icon of its first link.
    /// </summary>
    private IReadOnlyList<HubComponentGroup> VisibleDashboardGroups =>
        hubDashboards
            .GroupBy(item => item.Component, StringComparer.OrdinalIgnoreCase)
            .OrderBy(group => group.Min(item => item.ComponentSortOrder))
            .ThenBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
            .Select(group => new HubComponentGroup(
                group.First().Component,
                group.First().ComponentIcon,
                group.OrderBy(item => item.SortOrder).ThenBy(item => item.Title).ToArray()))
            .ToArray();

    /// <summary>
    /// Counts individual module links, not groups, so the hub header's "modules" figure equals the
    /// total number of cards.
    /// </summary>
    private int VisibleDashboardCount => hubDashboards.Count;

    /// <summary>
    /// Sequence numbers passed to the builder are fixed literals, one per source position, and the
    /// renderer relies on them to diff successive renders. A new call needs a fresh number, and
    /// existing numbers should not be reused or computed at run time.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The page title is emitted before any branching, so it applies in the loading, login and
        // dashboard states alike.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, pageTitle)));
        builder.CloseComponent();

        // Checked before authentication, so an uninitialized client renders the restoring-session
        // panel rather than the login form.
        if (!ApiClient.IsInitialized)
        {
            RenderSessionLoading(builder);
            return;
        }

        if (!IsAuthenticated)
        {
            RenderLogin(builder);
            return;
        }

        builder.OpenElement(109, "div");
        builder.AddAttribute(110, "class", "home-shell");
        builder.AddAttribute(111, CssScope);
        // Role precedence is Student, then Teacher, then Parent. A session holding several of
        // these roles gets only the first match, and a session with none falls through to the
        // module hub. OnAfterRenderAsync and HandleLoginAsync pick their loaders in the same
        // order.
        if (IsStudent)
        {
            RenderStudentHome(builder);
        }
        else if (IsTeacher)
        {
            // The teacher and parent dashboards are components given no parameters. This class
            // loads no data for them.
            builder.OpenComponent<TeacherDashboard>(396);
            builder.CloseComponent();
        }
        else if (IsParent)
        {
            builder.OpenComponent<ParentEngagementDashboard>(397);
            builder.CloseComponent();
        }
        else
        {
            RenderDashboardHub(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Shown while ApiClient.IsInitialized is false. The brand block switches to the trial school
    /// name and a trial subtitle when the client reports a trial session; otherwise it passes a
    /// null school name.
    /// </summary>
    private void RenderSessionLoading(RenderTreeBuilder builder)
    {
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "session-loading-shell");
        builder.AddAttribute(5, "role", "status");
        builder.AddAttribute(6, "aria-live", "polite");
        builder.AddAttribute(7, CssScope);
        builder.OpenElement(8, "section");
        builder.AddAttribute(9, "class", "session-loading-panel");
        builder.AddAttribute(10, CssScope);
        builder.OpenComponent<SchoolBrand>(11);
        builder.AddComponentParameter(12, "PreferProvidedSubtitle", true);
        builder.AddComponentParameter(13, "SchoolName", ApiClient.IsTrialSession ? ApiClient.TrialDisplaySchoolName : null);
        builder.AddComponentParameter(14, "Subtitle", ApiClient.IsTrialSession ? "Trial version" : "Licensed School Management System");
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n            <span class=\"session-loading-spinner\" aria-hidden=\"true\" b-up0bjwr9f1></span>\n            ");
        builder.AddMarkupContent(16, "<div b-up0bjwr9f1><strong b-up0bjwr9f1>Restoring your session</strong>\n                <small b-up0bjwr9f1>Preparing your dashboard and permissions...</small></div>\n            ");
        builder.AddMarkupContent(17, "<a class=\"session-loading-provider\" href=\"https://www.vendor.example\" target=\"_blank\" rel=\"noopener noreferrer\" b-up0bjwr9f1>Powered by Sample Vendor</a>");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the login card: static branding and copy, an EditForm over loginModel whose valid
    /// submission calls HandleLoginAsync, and the status message when one is set.
    /// </summary>
    private void RenderLogin(RenderTreeBuilder builder)
    {
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "auth-shell");
        builder.AddAttribute(20, CssScope);
        builder.OpenElement(21, "section");
        builder.AddAttribute(22, "class", "auth-card");
        builder.AddAttribute(23, CssScope);
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "brand-row");
        builder.AddAttribute(26, CssScope);
        builder.OpenComponent<SchoolBrand>(27);
        builder.AddComponentParameter(28, "Subtitle", "School Management System");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n\n            ");
        builder.AddMarkupContent(30, "<div class=\"auth-copy\" b-up0bjwr9f1><h1 b-up0bjwr9f1>Welcome back</h1>\n                <p b-up0bjwr9f1>Sign in to continue with admissions, fees, attendance, exams, and master data workflows.</p></div>\n\n            ");
        // The role chips are decorative and hidden from assistive technology; they carry no
        // handlers and select nothing.
        builder.AddMarkupContent(31, "<div class=\"role-strip\" aria-hidden=\"true\" b-up0bjwr9f1><span class=\"role-chip selected\" b-up0bjwr9f1><span class=\"role-avatar\" b-up0bjwr9f1>A</span>\n                    <span b-up0bjwr9f1>Admin</span></span>\n                <span class=\"role-chip\" b-up0bjwr9f1><span class=\"role-avatar\" b-up0bjwr9f1>E</span>\n                    <span b-up0bjwr9f1>Employee</span></span>\n                <span class=\"role-chip\" b-up0bjwr9f1><span class=\"role-avatar\" b-up0bjwr9f1>S</span>\n                    <span b-up0bjwr9f1>Student</span></span></div>\n\n            ");
        builder.OpenComponent<EditForm>(32);
        builder.AddComponentParameter(33, "Model", loginModel);
        // OnValidSubmit fires only after validation passes. The callback is created with this
        // component as receiver, so the component re-renders when HandleLoginAsync completes.
        builder.AddComponentParameter(34, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, HandleLoginAsync));
        builder.AddComponentParameter(35, "FormName", "home-login");
        builder.AddComponentParameter(36, "class", "auth-form");
        // The EditContext argument is ignored. The fragment just returns RenderLoginFields, which
        // reads loginModel directly.
        builder.AddAttribute(37, "ChildContent", (RenderFragment<EditContext>)(_ => RenderLoginFields));
        builder.CloseComponent();
        if (!string.IsNullOrWhiteSpace(statusMessage))
        {
            builder.OpenElement(105, "p");
            builder.AddAttribute(106, "class", "status");
            builder.AddAttribute(107, CssScope);
            builder.AddContent(108, statusMessage);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the form body inside the EditForm's cascading edit context, which the validators and
    /// InputText components depend on. It must therefore only be rendered as that form's child
    /// content.
    /// </summary>
    private void RenderLoginFields(RenderTreeBuilder form)
    {
        form.OpenComponent<DataAnnotationsValidator>(38);
        form.CloseComponent();
        form.AddMarkupContent(39, "\n                ");
        form.OpenComponent<ValidationSummary>(40);
        form.CloseComponent();
        form.AddMarkupContent(41, "\n                ");

        form.OpenElement(42, "div");
        form.AddAttribute(43, CssScope);
        form.AddMarkupContent(44, "<label class=\"form-label\" for=\"login-username\" b-up0bjwr9f1>Username</label>\n                    ");
        form.OpenComponent<InputText>(45);
        form.AddComponentParameter(46, "id", "login-username");
        form.AddComponentParameter(47, "class", "form-control");
        form.AddComponentParameter(48, "placeholder", "superadmin@school.example");
        form.AddComponentParameter(49, "autocomplete", "username");
        // Value, ValueChanged and ValueExpression together form a manual two-way binding. Input
        // components throw without a ValueExpression, because it identifies the field for
        // validation messages.
        form.AddComponentParameter(50, "Value", loginModel.Username);
        form.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, value => loginModel.Username = value));
        form.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Username));
        form.CloseComponent();
        form.CloseElement();
        form.AddMarkupContent(53, "\n\n                ");

        form.OpenElement(54, "div");
        form.AddAttribute(55, CssScope);
        form.AddMarkupContent(56, "<label class=\"form-label\" for=\"login-password\" b-up0bjwr9f1>Password</label>\n                    ");
        form.OpenElement(57, "div");
        form.AddAttribute(58, "class", "input-group");
        form.AddAttribute(59, CssScope);
        form.OpenComponent<InputText>(60);
        form.AddComponentParameter(61, "id", "login-password");
        form.AddComponentParameter(62, "class", "form-control");
        // showPassword only switches the input type between text and password; the typed value is
        // unchanged.
        form.AddComponentParameter(63, "type", showPassword ? "text" : "password");
        form.AddComponentParameter(64, "placeholder", "Enter your password");
        form.AddComponentParameter(65, "autocomplete", "current-password");
        form.AddComponentParameter(66, "Value", loginModel.Password);
        form.AddComponentParameter(67, "ValueChanged", EventCallback.Factory.Create<string>(this, value => loginModel.Password = value));
        form.AddComponentParameter(68, "ValueExpression", (Expression<Func<string>>)(() => loginModel.Password));
        form.CloseComponent();
        form.AddMarkupContent(69, "\n                        ");
        form.OpenElement(70, "button");
        form.AddAttribute(71, "class", "btn btn-outline-secondary password-toggle");
        form.AddAttribute(72, "type", "button");
        // A button of type "button" keeps the toggle from submitting the form. The aria-label,
        // aria-pressed and title follow the same flag, so the assistive text matches the eye icon.
        form.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePasswordVisibility));
        form.AddAttribute(74, "aria-label", showPassword ? "Hide password" : "Show password");
        form.AddAttribute(75, "aria-pressed", showPassword);
        form.AddAttribute(76, "title", showPassword ? "Hide password" : "Show password");
        form.AddAttribute(77, CssScope);
        form.OpenElement(78, "i");
        form.AddAttribute(79, "class", "bi " + (showPassword ? "bi-eye-slash" : "bi-eye"));
        form.AddAttribute(80, "aria-hidden", "true");
        form.AddAttribute(81, CssScope);
        form.CloseElement();
        form.CloseElement();
        form.CloseElement();
        form.CloseElement();
        form.AddMarkupContent(82, "\n\n                ");

        form.OpenElement(83, "div");
        form.AddAttribute(84, "class", "auth-meta");
        form.AddAttribute(85, CssScope);
        form.AddMarkupContent(86, "<label class=\"form-check remember-row\" b-up0bjwr9f1><input class=\"form-check-input\" type=\"checkbox\" b-up0bjwr9f1>\n                        <span class=\"form-check-label\" b-up0bjwr9f1>Remember me</span></label>\n                    ");
        form.OpenElement(87, "span");
        form.AddAttribute(88, CssScope);
        // Uses the local clock and current culture, formatted as full weekday name, two-digit day,
        // short month and four-digit year.
        form.AddContent(89, DateTime.Now.ToString("dddd, dd MMM yyyy"));
        form.CloseElement();
        form.AddMarkupContent(90, "\n                    ");
        form.OpenElement(91, "a");
        form.AddAttribute(92, "href", "#");
        // Suppresses the default navigation of the "#" link.
        form.AddEventPreventDefaultAttribute(93, "onclick", true);
        form.AddAttribute(94, CssScope);
        form.AddContent(95, "Forgot password?");
        form.CloseElement();
        form.CloseElement();
        form.AddMarkupContent(96, "\n\n                ");

        form.OpenElement(97, "button");
        form.AddAttribute(98, "class", "btn btn-primary login-button");
        form.AddAttribute(99, "type", "submit");
        // A boolean attribute whose value is false is left out of the markup, so the button is
        // disabled only while a login is in flight. The label switches to a spinner with "Signing
        // in..." at the same time.
        form.AddAttribute(100, "disabled", isLoggingIn);
        form.AddAttribute(101, CssScope);
        if (isLoggingIn)
        {
            form.AddMarkupContent(102, "<span class=\"spinner-border spinner-border-sm\" aria-hidden=\"true\" b-up0bjwr9f1></span>\n                        ");
            form.AddMarkupContent(103, "<span b-up0bjwr9f1>Signing in...</span>");
        }
        else
        {
            form.AddMarkupContent(104, "<span b-up0bjwr9f1>Log in</span>");
        }

        form.CloseElement();
    }

    /// <summary>
    /// Builds the student view: a hero with greeting, class line, refresh and logout, then either a
    /// loading skeleton or the metric, main-grid and timetable sections, then any dashboard
    /// message.
    /// </summary>
    private void RenderStudentHome(RenderTreeBuilder builder)
    {
        builder.OpenElement(112, "section");
        builder.AddAttribute(113, "class", "student-hero");
        builder.AddAttribute(114, CssScope);
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, CssScope);
        builder.AddMarkupContent(117, "<span class=\"student-kicker\" b-up0bjwr9f1>My school day</span>\n                    ");
        builder.OpenElement(118, "h1");
        builder.AddAttribute(119, CssScope);
        builder.AddContent(120, "Good ");
        builder.AddContent(121, DayPart);
        builder.AddContent(122, ", ");
        // Before the dashboard arrives, the greeting uses the session's display name.
        builder.AddContent(123, studentDashboard?.StudentName ?? ApiClient.Session?.DisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(124, "\n                    ");
        builder.OpenElement(125, "p");
        builder.AddAttribute(126, CssScope);
        builder.AddContent(127, StudentClassLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(128, "\n                ");
        builder.OpenElement(129, "div");
        builder.AddAttribute(130, "class", "student-hero-actions");
        builder.AddAttribute(131, CssScope);
        builder.OpenElement(132, "span");
        builder.AddAttribute(133, CssScope);
        builder.AddContent(134, DateTime.Now.ToString("dddd, dd MMM"));
        builder.CloseElement();
        builder.AddMarkupContent(135, "\n                    ");
        builder.OpenElement(136, "button");
        builder.AddAttribute(137, "class", "refresh-button");
        // Refresh reuses LoadStudentDashboardAsync. The button is disabled while that runs, and
        // the current dashboard stays visible during the request.
        builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadStudentDashboardAsync));
        builder.AddAttribute(139, "disabled", isDashboardLoading);
        builder.AddAttribute(140, "title", "Refresh dashboard");
        builder.AddAttribute(141, "aria-label", "Refresh dashboard");
        builder.AddAttribute(142, CssScope);
        builder.AddMarkupContent(143, "<i class=\"bi bi-arrow-clockwise\" aria-hidden=\"true\" b-up0bjwr9f1></i>");
        builder.CloseElement();
        builder.AddMarkupContent(144, "\n                    ");
        builder.OpenElement(145, "button");
        builder.AddAttribute(146, "class", "student-logout");
        // Logout clears only the student data and sets the status message. If the client then
        // reports unauthenticated, the next render shows the login form, where that message
        // appears.
        builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LogoutAsync));
        builder.AddAttribute(148, CssScope);
        builder.AddContent(149, "Log out");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The skeleton appears only on a first load; during a refresh with data already present,
        // the old sections stay up. If loading has finished with no data, only the hero and the
        // message render.
        if (isDashboardLoading && studentDashboard == null)
        {
            builder.AddMarkupContent(150, "<section class=\"student-loading\" aria-label=\"Loading student dashboard\" aria-busy=\"true\" b-up0bjwr9f1><span b-up0bjwr9f1></span><span b-up0bjwr9f1></span><span b-up0bjwr9f1></span><span b-up0bjwr9f1></span></section>");
        }
        else if (studentDashboard != null)
        {
            RenderStudentMetrics(builder, studentDashboard);
            RenderStudentMainGrid(builder, studentDashboard);
            RenderStudentTimetable(builder, studentDashboard);
        }

        // The message renders after whichever branch ran, so a failed refresh shows it beneath the
        // last loaded dashboard.
        if (!string.IsNullOrWhiteSpace(dashboardMessage))
        {
            builder.OpenElement(388, "div");
            builder.AddAttribute(389, "class", "dashboard-message");
            builder.AddAttribute(390, "role", "status");
            builder.AddAttribute(391, CssScope);
            builder.AddMarkupContent(392, "<i class=\"bi bi-info-circle\" b-up0bjwr9f1></i>");
            builder.OpenElement(393, "span");
            builder.AddAttribute(394, CssScope);
            builder.AddContent(395, dashboardMessage);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds six summary tiles, each with a fallback text when its source value is absent.
    /// </summary>
    private void RenderStudentMetrics(RenderTreeBuilder builder, StudentDashboardResponse dashboard)
    {
        builder.OpenElement(151, "section");
        builder.AddAttribute(152, "class", "student-metrics");
        builder.AddAttribute(153, "aria-label", "Student summary");
        builder.AddAttribute(154, CssScope);

        builder.OpenElement(155, "article");
        builder.AddAttribute(156, CssScope);
        builder.AddMarkupContent(157, "<i class=\"bi bi-journal-check\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(158, "<span b-up0bjwr9f1>Assignments due</span>");
        builder.OpenElement(159, "strong");
        builder.AddAttribute(160, CssScope);
        // Counts are read without null checks here, so Assignments and Assessments must be
        // non-null lists whenever a dashboard object exists.
        builder.AddContent(161, dashboard.Assignments.Count);
        builder.CloseElement();
        builder.OpenElement(162, "small");
        builder.AddAttribute(163, CssScope);
        builder.AddContent(164, NextAssignmentText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(165, "\n                    ");

        builder.OpenElement(166, "article");
        builder.AddAttribute(167, CssScope);
        builder.AddMarkupContent(168, "<i class=\"bi bi-ui-checks-grid\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(169, "<span b-up0bjwr9f1>Available tests</span>");
        builder.OpenElement(170, "strong");
        builder.AddAttribute(171, CssScope);
        builder.AddContent(172, dashboard.Assessments.Count);
        builder.CloseElement();
        builder.OpenElement(173, "small");
        builder.AddAttribute(174, CssScope);
        builder.AddContent(175, NextAssessmentText);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(176, "\n                    ");

        builder.OpenElement(177, "article");
        builder.AddAttribute(178, CssScope);
        builder.AddMarkupContent(179, "<i class=\"bi bi-graph-up-arrow\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(180, "<span b-up0bjwr9f1>Latest result</span>");
        builder.OpenElement(181, "strong");
        builder.AddAttribute(182, CssScope);
        // Percentage uses the 0.# pattern, so 87 renders as "87%" and 87.4 as "87.4%". A missing
        // latest result shows "Not published".
        builder.AddContent(183, dashboard.LatestResult == null ? "Not published" : $"{dashboard.LatestResult.Percentage:0.#}%");
        builder.CloseElement();
        builder.OpenElement(184, "small");
        builder.AddAttribute(185, CssScope);
        builder.AddContent(186, LatestResultDetail);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(187, "\n                    ");

        builder.OpenElement(188, "article");
        builder.AddAttribute(189, CssScope);
        builder.AddMarkupContent(190, "<i class=\"bi bi-award\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(191, "<span b-up0bjwr9f1>Cumulative GPA</span>");
        builder.OpenElement(192, "strong");
        builder.AddAttribute(193, CssScope);
        // GPA is shown with two decimals, so 3.5 becomes "3.50". A null GPA shows "Not available".
        builder.AddContent(194, dashboard.CumulativeGpa?.ToString("0.00") ?? "Not available");
        builder.CloseElement();
        builder.OpenElement(195, "small");
        builder.AddAttribute(196, CssScope);
        builder.AddContent(197, dashboard.LatestResult == null ? "Awaiting published results" : $"Class position {dashboard.LatestResult.ClassPosition}");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(198, "\n                    ");

        builder.OpenElement(199, "article");
        // Only a positive balance counts as due. Zero and negative balances both get the "clear"
        // class and the "No balance is due" text.
        builder.AddAttribute(200, "class", "fee-metric " + (dashboard.FeeBalance > 0m ? "due" : "clear"));
        builder.AddAttribute(201, CssScope);
        builder.AddMarkupContent(202, "<i class=\"bi bi-receipt\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(203, "<span b-up0bjwr9f1>Fee balance</span>");
        builder.OpenElement(204, "strong");
        builder.AddAttribute(205, CssScope);
        builder.AddContent(206, Money(dashboard.FeeBalance));
        builder.CloseElement();
        builder.OpenElement(207, "small");
        builder.AddAttribute(208, CssScope);
        builder.AddContent(209, dashboard.FeeBalance > 0m ? "Payment is outstanding" : "No balance is due");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(210, "\n                    ");

        builder.OpenElement(211, "article");
        builder.AddAttribute(212, CssScope);
        builder.AddMarkupContent(213, "<i class=\"bi bi-bell\" b-up0bjwr9f1></i>");
        builder.AddMarkupContent(214, "<span b-up0bjwr9f1>Unread reminders</span>");
        builder.OpenElement(215, "strong");
        builder.AddAttribute(216, CssScope);
        builder.AddContent(217, dashboard.UnreadNotices);
        builder.CloseElement();
        builder.AddMarkupContent(218, "<small b-up0bjwr9f1>Notices for your class</small>");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds four sections: assignments and tests as link lists, published results as a table, and
    /// upcoming events. Each shows a fixed empty-state message when its list has no entries.
    /// </summary>
    private void RenderStudentMainGrid(RenderTreeBuilder builder, StudentDashboardResponse dashboard)
    {
        builder.OpenElement(219, "section");
        builder.AddAttribute(220, "class", "student-main-grid");
        builder.AddAttribute(221, CssScope);

        builder.OpenElement(222, "article");
        builder.AddAttribute(223, "class", "student-section assignment-section");
        builder.AddAttribute(224, CssScope);
        builder.OpenElement(225, "header");
        builder.AddAttribute(226, CssScope);
        builder.AddMarkupContent(227, "<div b-up0bjwr9f1><span b-up0bjwr9f1>Keep on track</span><h2 b-up0bjwr9f1>Assignments</h2></div>");
        builder.OpenComponent<NavLink>(228);
        builder.AddComponentParameter(229, "href", "/communication");
        builder.AddAttribute(230, "ChildContent", (RenderFragment)(link => link.AddContent(231, "View all")));
        builder.CloseComponent();
        builder.CloseElement();
        if (dashboard.Assignments.Count == 0)
        {
            builder.AddMarkupContent(232, "<div class=\"student-empty\" b-up0bjwr9f1><i class=\"bi bi-check2-circle\" b-up0bjwr9f1></i><p b-up0bjwr9f1>No pending assignments. You are up to date.</p></div>");
        }
        else
        {
            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "class", "student-list");
            builder.AddAttribute(235, CssScope);
            // The foreach variable is a fresh variable per iteration in C#. Each row's
            // ChildContent lambda therefore captures its own assignment, even though the fragment
            // runs later.
            foreach (var item in dashboard.Assignments)
            {
                // Every row links to the same /communication route; the link does not address an
                // individual assignment.
                builder.OpenComponent<NavLink>(236);
                builder.AddComponentParameter(237, "href", "/communication");
                builder.AddComponentParameter(238, "class", "student-list-row");
                builder.AddAttribute(239, "ChildContent", (RenderFragment)(row =>
                {
                    row.AddMarkupContent(240, "<span class=\"list-icon assignment\" b-up0bjwr9f1><i class=\"bi bi-journal-text\" b-up0bjwr9f1></i></span>");
                    row.OpenElement(241, "span");
                    row.AddAttribute(242, CssScope);
                    row.OpenElement(243, "strong");
                    row.AddAttribute(244, CssScope);
                    row.AddContent(245, item.Title);
                    row.CloseElement();
                    row.OpenElement(246, "small");
                    row.AddAttribute(247, CssScope);
                    // Assignments without a subject are labelled "General". The due text comes
                    // from DueText, as in the summary tile.
                    row.AddContent(248, item.SubjectName ?? "General");
                    row.AddMarkupContent(249, " · ");
                    row.AddContent(250, DueText(item.DueDate));
                    row.CloseElement();
                    row.CloseElement();
                    row.AddMarkupContent(251, "<i class=\"bi bi-chevron-right\" b-up0bjwr9f1></i>");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(252, "\n\n                    ");

        builder.OpenElement(253, "article");
        builder.AddAttribute(254, "class", "student-section assessment-section");
        builder.AddAttribute(255, CssScope);
        builder.OpenElement(256, "header");
        builder.AddAttribute(257, CssScope);
        builder.AddMarkupContent(258, "<div b-up0bjwr9f1><span b-up0bjwr9f1>Test workspace</span><h2 b-up0bjwr9f1>Tests and quizzes</h2></div>");
        builder.OpenComponent<NavLink>(259);
        builder.AddComponentParameter(260, "href", "/online-assessments");
        builder.AddAttribute(261, "ChildContent", (RenderFragment)(link => link.AddContent(262, "Open")));
        builder.CloseComponent();
        builder.CloseElement();
        if (dashboard.Assessments.Count == 0)
        {
            builder.AddMarkupContent(263, "<div class=\"student-empty\" b-up0bjwr9f1><i class=\"bi bi-calendar2-check\" b-up0bjwr9f1></i><p b-up0bjwr9f1>No online tests are currently available.</p></div>");
        }
        else
        {
            builder.OpenElement(264, "div");
            builder.AddAttribute(265, "class", "student-list");
            builder.AddAttribute(266, CssScope);
            foreach (var item in dashboard.Assessments)
            {
                builder.OpenComponent<NavLink>(267);
                builder.AddComponentParameter(268, "href", "/online-assessments");
                builder.AddComponentParameter(269, "class", "student-list-row");
                builder.AddAttribute(270, "ChildContent", (RenderFragment)(row =>
                {
                    row.AddMarkupContent(271, "<span class=\"list-icon test\" b-up0bjwr9f1><i class=\"bi bi-pencil-square\" b-up0bjwr9f1></i></span>");
                    row.OpenElement(272, "span");
                    row.AddAttribute(273, CssScope);
                    row.OpenElement(274, "strong");
                    row.AddAttribute(275, CssScope);
                    row.AddContent(276, item.Title);
                    row.CloseElement();
                    row.OpenElement(277, "small");
                    row.AddAttribute(278, CssScope);
                    row.AddContent(279, item.SubjectName);
                    row.AddMarkupContent(280, " · ");
                    row.AddContent(281, item.QuestionCount);
                    row.AddMarkupContent(282, " questions · ");
                    // Maximum marks use the 0.# pattern, so 50 shows as "50" and 12.5 as "12.5".
                    row.AddContent(283, item.MaximumMarks.ToString("0.#"));
                    row.AddContent(284, " marks");
                    row.CloseElement();
                    row.CloseElement();
                    row.AddMarkupContent(285, "<i class=\"bi bi-arrow-right\" b-up0bjwr9f1></i>");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(286, "\n\n                    ");

        builder.OpenElement(287, "article");
        builder.AddAttribute(288, "class", "student-section performance-section");
        builder.AddAttribute(289, CssScope);
        builder.AddMarkupContent(290, "<header b-up0bjwr9f1><div b-up0bjwr9f1><span b-up0bjwr9f1>Published performance</span><h2 b-up0bjwr9f1>Exam standing</h2></div></header>");
        if (dashboard.Results.Count == 0)
        {
            builder.AddMarkupContent(291, "<div class=\"student-empty\" b-up0bjwr9f1><i class=\"bi bi-bar-chart\" b-up0bjwr9f1></i><p b-up0bjwr9f1>Your exam results have not been published yet.</p></div>");
        }
        else
        {
            builder.OpenElement(292, "div");
            builder.AddAttribute(293, "class", "result-table");
            builder.AddAttribute(294, CssScope);
            builder.AddMarkupContent(295, "<div class=\"result-head\" b-up0bjwr9f1><span b-up0bjwr9f1>Exam</span><span b-up0bjwr9f1>Marks</span><span b-up0bjwr9f1>Class</span><span b-up0bjwr9f1>Section</span></div>");
            // Rows follow the order of Results as received. Class and section positions are shown
            // as "#" followed by the number.
            foreach (var result in dashboard.Results)
            {
                builder.OpenElement(296, "div");
                builder.AddAttribute(297, CssScope);
                builder.OpenElement(298, "strong");
                builder.AddAttribute(299, CssScope);
                builder.AddContent(300, result.TermName);
                builder.CloseElement();
                builder.OpenElement(301, "span");
                builder.AddAttribute(302, CssScope);
                builder.AddContent(303, result.Percentage.ToString("0.#"));
                builder.AddMarkupContent(304, "% · ");
                builder.AddContent(305, result.Grade ?? "-");
                builder.CloseElement();
                builder.OpenElement(306, "span");
                builder.AddAttribute(307, CssScope);
                builder.AddContent(308, "#");
                builder.AddContent(309, result.ClassPosition);
                builder.CloseElement();
                builder.OpenElement(310, "span");
                builder.AddAttribute(311, CssScope);
                builder.AddContent(312, "#");
                builder.AddContent(313, result.SectionPosition);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.AddMarkupContent(314, "\n\n                    ");

        builder.OpenElement(315, "article");
        builder.AddAttribute(316, "class", "student-section events-section");
        builder.AddAttribute(317, CssScope);
        builder.OpenElement(318, "header");
        builder.AddAttribute(319, CssScope);
        builder.AddMarkupContent(320, "<div b-up0bjwr9f1><span b-up0bjwr9f1>Plan ahead</span><h2 b-up0bjwr9f1>Upcoming events</h2></div>");
        builder.OpenComponent<NavLink>(321);
        builder.AddComponentParameter(322, "href", "/notices/records");
        builder.AddAttribute(323, "ChildContent", (RenderFragment)(link => link.AddContent(324, "Notices")));
        builder.CloseComponent();
        builder.CloseElement();
        if (dashboard.UpcomingEvents.Count == 0)
        {
            builder.AddMarkupContent(325, "<div class=\"student-empty\" b-up0bjwr9f1><i class=\"bi bi-calendar3\" b-up0bjwr9f1></i><p b-up0bjwr9f1>No upcoming exams or scheduled notices.</p></div>");
        }
        else
        {
            builder.OpenElement(326, "div");
            builder.AddAttribute(327, "class", "event-list");
            builder.AddAttribute(328, CssScope);
            foreach (var upcoming in dashboard.UpcomingEvents)
            {
                builder.OpenElement(329, "div");
                builder.AddAttribute(330, CssScope);
                builder.OpenElement(331, "time");
                builder.AddAttribute(332, CssScope);
                builder.OpenElement(333, "strong");
                builder.AddAttribute(334, CssScope);
                // The day number and short month name split the event date into a calendar-style
                // badge; for example, an event on the 7th shows 7 above the month abbreviation.
                builder.AddContent(335, upcoming.EventDate.Day);
                builder.CloseElement();
                builder.OpenElement(336, "span");
                builder.AddAttribute(337, CssScope);
                builder.AddContent(338, upcoming.EventDate.ToString("MMM"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(339, "span");
                builder.AddAttribute(340, CssScope);
                builder.OpenElement(341, "small");
                builder.AddAttribute(342, CssScope);
                builder.AddContent(343, upcoming.EventType);
                builder.CloseElement();
                builder.OpenElement(344, "strong");
                builder.AddAttribute(345, CssScope);
                builder.AddContent(346, upcoming.Title);
                builder.CloseElement();
                builder.OpenElement(347, "em");
                builder.AddAttribute(348, CssScope);
                builder.AddContent(349, upcoming.Detail);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the weekly grid: one column per SchoolDays entry, each listing that day's slots in
    /// period order.
    /// </summary>
    private void RenderStudentTimetable(RenderTreeBuilder builder, StudentDashboardResponse dashboard)
    {
        builder.OpenElement(350, "section");
        builder.AddAttribute(351, "class", "student-section timetable-section");
        builder.AddAttribute(352, CssScope);
        builder.OpenElement(353, "header");
        builder.AddAttribute(354, CssScope);
        builder.AddMarkupContent(355, "<div b-up0bjwr9f1><span b-up0bjwr9f1>Your learning week</span><h2 b-up0bjwr9f1>Weekly subjects</h2></div>");
        builder.OpenComponent<NavLink>(356);
        builder.AddComponentParameter(357, "href", "/timetable");
        builder.AddAttribute(358, "ChildContent", (RenderFragment)(link => link.AddContent(359, "Full timetable")));
        builder.CloseComponent();
        builder.CloseElement();
        // The empty message applies only when the whole timetable is empty. A week with slots on
        // some days still renders every column, and days without slots show a count of 0.
        if (dashboard.Timetable.Count == 0)
        {
            builder.AddMarkupContent(360, "<div class=\"student-empty\" b-up0bjwr9f1><i class=\"bi bi-calendar-week\" b-up0bjwr9f1></i><p b-up0bjwr9f1>A published timetable is not available for your class.</p></div>");
        }
        else
        {
            builder.OpenElement(361, "div");
            builder.AddAttribute(362, "class", "week-grid");
            builder.AddAttribute(363, CssScope);
            foreach (var day in SchoolDays)
            {
                builder.OpenElement(364, "div");
                // Concatenating null gives "week-day " with a trailing space. Only the current
                // weekday gets "today", and on Sunday no column matches.
                builder.AddAttribute(365, "class", "week-day " + (day == CurrentDay ? "today" : null));
                builder.AddAttribute(366, CssScope);
                builder.OpenElement(367, "header");
                builder.AddAttribute(368, CssScope);
                builder.OpenElement(369, "strong");
                builder.AddAttribute(370, CssScope);
                builder.AddContent(371, DayName(day));
                builder.CloseElement();
                builder.OpenElement(372, "span");
                builder.AddAttribute(373, CssScope);
                // DaySlots is evaluated here for the count and again for the loop below. The
                // current day shows "Today" instead of a count.
                builder.AddContent(374, day == CurrentDay ? "Today" : $"{DaySlots(day).Count()} periods");
                builder.CloseElement();
                builder.CloseElement();
                foreach (var slot in DaySlots(day))
                {
                    builder.OpenElement(375, "div");
                    builder.AddAttribute(376, CssScope);
                    builder.OpenElement(377, "time");
                    builder.AddAttribute(378, CssScope);
                    // The TimeSpan is added to today's midnight only so it can be formatted. h:mm
                    // is a 12-hour clock without AM/PM, so 13:30 shows as "1:30".
                    builder.AddContent(379, DateTime.Today.Add(slot.StartTime).ToString("h:mm"));
                    builder.CloseElement();
                    builder.OpenElement(380, "span");
                    builder.AddAttribute(381, CssScope);
                    builder.OpenElement(382, "strong");
                    builder.AddAttribute(383, CssScope);
                    builder.AddContent(384, slot.SubjectName ?? "Study period");
                    builder.CloseElement();
                    builder.OpenElement(385, "small");
                    builder.AddAttribute(386, CssScope);
                    // A blank room leaves just the teacher name; otherwise room and teacher are
                    // joined with a middle dot.
                    builder.AddContent(387, string.IsNullOrWhiteSpace(slot.RoomName) ? slot.TeacherName : slot.RoomName + " · " + slot.TeacherName);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the hub for roles other than student, teacher and parent: a hero with date and module
    /// count, quick-launch cards, an optional implementer nudge, one section per component group,
    /// and a loading or empty notice.
    /// </summary>
    private void RenderDashboardHub(RenderTreeBuilder builder)
    {
        builder.OpenElement(398, "div");
        builder.AddAttribute(399, "class", "dashboard-hub");
        builder.AddAttribute(400, CssScope);
        builder.OpenElement(401, "section");
        builder.AddAttribute(402, "class", "dashboard-hub-hero");
        builder.AddAttribute(403, "aria-label", "Command center");
        builder.AddAttribute(404, CssScope);
        builder.AddMarkupContent(405, "<div class=\"dashboard-hub-hero-glow\" aria-hidden=\"true\" b-up0bjwr9f1></div>\n                ");
        builder.OpenElement(406, "header");
        builder.AddAttribute(407, "class", "dashboard-hub-head");
        builder.AddAttribute(408, CssScope);
        builder.AddMarkupContent(409, "<div b-up0bjwr9f1><span class=\"section-kicker\" b-up0bjwr9f1>Command center</span>\n                        <h1 b-up0bjwr9f1>Dashboard hub</h1></div>\n                    ");
        builder.OpenElement(410, "div");
        builder.AddAttribute(411, "class", "dashboard-hub-meta");
        builder.AddAttribute(412, CssScope);
        builder.OpenElement(413, "span");
        builder.AddAttribute(414, "class", "meta-chip");
        builder.AddAttribute(415, CssScope);
        builder.AddMarkupContent(416, "<i class=\"bi bi-calendar3\" aria-hidden=\"true\" b-up0bjwr9f1></i> ");
        builder.AddContent(417, DateTime.Now.ToString("dddd, dd MMM yyyy"));
        builder.CloseElement();
        builder.AddMarkupContent(418, "\n                        ");
        builder.OpenElement(419, "strong");
        builder.AddAttribute(420, "class", "meta-chip modules");
        builder.AddAttribute(421, CssScope);
        builder.AddMarkupContent(422, "<i class=\"bi bi-grid-3x3-gap\" aria-hidden=\"true\" b-up0bjwr9f1></i> ");
        // Shows the total link count from VisibleDashboardCount, so during the first hub load it
        // reads 0.
        builder.AddContent(423, VisibleDashboardCount);
        builder.AddContent(424, " modules");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(425, "\n\n                ");
        builder.OpenElement(426, "div");
        builder.AddAttribute(427, "class", "dashboard-hub-featured");
        builder.AddAttribute(428, "aria-label", "Quick launches");
        builder.AddAttribute(429, CssScope);
        builder.OpenComponent<NavLink>(430);
        builder.AddComponentParameter(431, "class", "dashboard-hub-featured-card overview");
        builder.AddComponentParameter(432, "href", "/app/overview");
        builder.AddAttribute(433, "ChildContent", (RenderFragment)(card =>
        {
            card.AddMarkupContent(434, "<span class=\"featured-icon\" aria-hidden=\"true\" b-up0bjwr9f1><i class=\"bi bi-speedometer2\" b-up0bjwr9f1></i></span>\n                        ");
            card.AddMarkupContent(435, "<span class=\"featured-copy\" b-up0bjwr9f1><span class=\"featured-kicker\" b-up0bjwr9f1>Management</span>\n                            <strong b-up0bjwr9f1>School Overview</strong>\n                            <small b-up0bjwr9f1>Live pulse of admissions, academics, and operations.</small></span>\n                        ");
            card.AddMarkupContent(436, "<span class=\"featured-action\" b-up0bjwr9f1>Open <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-up0bjwr9f1></i></span>");
        }));
        builder.CloseComponent();
        // The guide card depends on the route check alone. The nudge below additionally needs a
        // SuperAdmin or Admin role, applied in EvaluateImplementerNudgeAsync.
        if (CanOpenImplementer)
        {
            builder.OpenComponent<NavLink>(437);
            builder.AddComponentParameter(438, "class", "dashboard-hub-featured-card guide");
            builder.AddComponentParameter(439, "href", "/implement");
            builder.AddAttribute(440, "ChildContent", (RenderFragment)(card =>
            {
                card.AddMarkupContent(441, "<span class=\"featured-icon\" aria-hidden=\"true\" b-up0bjwr9f1><i class=\"bi bi-signpost-2\" b-up0bjwr9f1></i></span>\n                            ");
                card.AddMarkupContent(442, "<span class=\"featured-copy\" b-up0bjwr9f1><span class=\"featured-kicker\" b-up0bjwr9f1>Go live</span>\n                                <strong b-up0bjwr9f1>Step By Step User Guide</strong>\n                                <small b-up0bjwr9f1>Role-by-role checklist to finish school setup.</small></span>\n                            ");
                card.AddMarkupContent(443, "<span class=\"featured-action\" b-up0bjwr9f1>Start <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-up0bjwr9f1></i></span>");
            }));
            builder.CloseComponent();
        }

        builder.CloseElement();
        builder.CloseElement();

        // Set only by EvaluateImplementerNudgeAsync, so the nudge stays hidden until that check
        // has run.
        if (showImplementerNudge)
        {
            builder.OpenElement(444, "aside");
            builder.AddAttribute(445, "class", "impl-nudge");
            builder.AddAttribute(446, "role", "status");
            builder.AddAttribute(447, CssScope);
            builder.AddMarkupContent(448, "<strong b-up0bjwr9f1>New school? Start the Step By Step User Guide.</strong>\n                    ");
            builder.OpenElement(449, "div");
            builder.AddAttribute(450, "class", "impl-nudge-actions");
            builder.AddAttribute(451, CssScope);
            builder.OpenComponent<NavLink>(452);
            builder.AddComponentParameter(453, "class", "impl-nudge-go");
            builder.AddComponentParameter(454, "href", "/implement/admin");
            builder.AddAttribute(455, "ChildContent", (RenderFragment)(link => link.AddContent(456, "Open Admin track")));
            builder.CloseComponent();
            builder.AddMarkupContent(457, "\n                        ");
            builder.OpenElement(458, "button");
            builder.AddAttribute(459, "type", "button");
            builder.AddAttribute(460, "class", "impl-nudge-dismiss");
            // Dismissal hides the nudge immediately and records the choice in localStorage, so
            // later evaluations skip it.
            builder.AddAttribute(461, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissImplementerNudge));
            builder.AddAttribute(462, CssScope);
            builder.AddContent(463, "Not now");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // VisibleDashboardGroups rebuilds the grouping on each access; iterating it once here
        // means one grouping pass per render.
        foreach (var group in VisibleDashboardGroups)
        {
            builder.OpenElement(464, "section");
            builder.AddAttribute(465, "class", "dashboard-hub-section");
            builder.AddAttribute(466, CssScope);
            // Keying each section by component name lets the diff move a section with its cards
            // when group order changes, instead of rewriting sections in place.
            builder.SetKey(group.Component);
            builder.OpenElement(467, "header");
            builder.AddAttribute(468, "class", "dashboard-hub-section-head");
            builder.AddAttribute(469, CssScope);
            builder.OpenElement(470, "h2");
            builder.AddAttribute(471, CssScope);
            builder.OpenElement(472, "i");
            builder.AddAttribute(473, "class", "bi " + group.Icon);
            builder.AddAttribute(474, "aria-hidden", "true");
            builder.AddAttribute(475, CssScope);
            builder.CloseElement();
            builder.AddContent(476, " ");
            builder.AddContent(477, group.Component);
            builder.CloseElement();
            builder.AddMarkupContent(478, "\n                        ");
            builder.OpenElement(479, "span");
            builder.AddAttribute(480, "class", "section-count");
            builder.AddAttribute(481, CssScope);
            builder.AddContent(482, group.Modules.Count);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(483, "\n                    ");
            builder.OpenElement(484, "div");
            builder.AddAttribute(485, "class", "dashboard-hub-grid");
            builder.AddAttribute(486, "aria-label", group.Component + " module dashboards");
            builder.AddAttribute(487, CssScope);
            foreach (var module in group.Modules)
            {
                builder.OpenComponent<NavLink>(488);
                // The accent class suffix, link target, tooltip, icon and title all come straight
                // from the catalog link.
                builder.AddComponentParameter(489, "class", "dashboard-hub-card accent-" + module.Accent);
                builder.AddComponentParameter(490, "href", module.Route);
                builder.AddComponentParameter(491, "title", module.Description);
                builder.AddAttribute(492, "ChildContent", (RenderFragment)(card =>
                {
                    card.OpenElement(493, "span");
                    card.AddAttribute(494, "class", "card-icon");
                    card.AddAttribute(495, "aria-hidden", "true");
                    card.AddAttribute(496, CssScope);
                    card.AddMarkupContent(497, "<span class=\"card-icon-ring\" b-up0bjwr9f1></span>\n                                    ");
                    card.OpenElement(498, "i");
                    card.AddAttribute(499, "class", "bi " + module.Icon);
                    card.AddAttribute(500, CssScope);
                    card.CloseElement();
                    card.CloseElement();
                    card.AddMarkupContent(501, "\n                                ");
                    card.OpenElement(502, "strong");
                    card.AddAttribute(503, CssScope);
                    card.AddContent(504, module.Title);
                    card.CloseElement();
                }));
                // Module routes key the cards within their section. Two modules with the same
                // route in one group would produce duplicate keys, which the renderer rejects with
                // an exception.
                builder.SetKey(module.Route);
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        // The loading notice can appear beneath groups still shown from an earlier load. The empty
        // notice appears only once loading has finished with no links.
        if (isHubLoading)
        {
            builder.AddMarkupContent(505, "<section class=\"dashboard-hub-empty\" role=\"status\" aria-busy=\"true\" b-up0bjwr9f1><span class=\"session-loading-spinner\" aria-hidden=\"true\" b-up0bjwr9f1></span>\n                    <p b-up0bjwr9f1>Loading module dashboards...</p></section>");
        }
        else if (VisibleDashboardCount == 0)
        {
            builder.AddMarkupContent(506, "<section class=\"dashboard-hub-empty\" role=\"status\" b-up0bjwr9f1><i class=\"bi bi-lock\" aria-hidden=\"true\" b-up0bjwr9f1></i>\n                    <p b-up0bjwr9f1>No module dashboards are available for your role yet.</p></section>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes before the first render, so a school-name change during startup still updates the
    /// title. Dispose removes this handler.
    /// </summary>
    protected override void OnInitialized()
    {
        ApiClient.SchoolNameChanged += OnSchoolNameChanged;
    }

    /// <summary>
    /// Runs only on the first render, after the page has painted, so the loading panel can show
    /// while the client initializes. JavaScript interop, which the nudge check uses, is available
    /// at this point.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;

        try
        {
            await ApiClient.InitializeAsync();
            // Renders straight after initialization, swapping the loading panel for the login form
            // or role view before the slower lookups run.
            StateHasChanged();

            try
            {
                // A failed school-name lookup is swallowed so it cannot block dashboard loading,
                // and the title keeps its previous value.
                pageTitle = await ApiClient.GetSchoolNameAsync();
            }
            catch
            {
            }

            // The load choice mirrors the render precedence. Students get their dashboard,
            // teachers and parents load nothing here, and any other authenticated role gets the
            // hub, with the nudge check running only after the hub load finishes.
            if (IsAuthenticated && IsStudent)
            {
                await LoadStudentDashboardAsync();
            }
            else if (IsAuthenticated && !IsTeacher && !IsParent)
            {
                await LoadDashboardHubAsync();
                await EvaluateImplementerNudgeAsync();
            }
        }
        catch
        {
        }
        finally
        {
            // Runs whether startup succeeded or failed, since any exception above is swallowed.
            // The page therefore always re-renders to reflect the state reached, such as an empty
            // hub.
            StateHasChanged();
        }
    }

    /// <summary>
    /// The event can be raised off the renderer's dispatcher, so the render request goes through
    /// InvokeAsync. The returned task is discarded, making the call fire-and-forget.
    /// </summary>
    private void OnSchoolNameChanged(string schoolName)
    {
        pageTitle = schoolName;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Decides whether to show the admin setup nudge. It starts hidden and requires both access to
    /// /implement and a SuperAdmin or Admin role, then skips if localStorage holds exactly "1"
    /// under the dismissal key. Otherwise it shows when the implementer hub has no admin track or
    /// that track is below 100 percent, so 60 percent complete shows it and 100 hides it.
    /// </summary>
    private async Task EvaluateImplementerNudgeAsync()
    {
        showImplementerNudge = false;
        if (!CanOpenImplementer || !RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin", "Admin"]))
        {
            return;
        }

        try
        {
            var dismissed = await Js.InvokeAsync<string?>("localStorage.getItem", ImplementerNudgeDismissedKey);
            if (string.Equals(dismissed, "1", StringComparison.Ordinal))
            {
                return;
            }

            var hub = await ApiClient.GetImplementerHubAsync();
            // Track keys compare case-insensitively, so "Admin" and "admin" both match. A null hub
            // short-circuits the whole chain to null, and the nudge then shows.
            var admin = hub?.Tracks.FirstOrDefault(track => track.TrackKey.Equals("admin", StringComparison.OrdinalIgnoreCase));
            showImplementerNudge = admin == null || admin.PercentComplete < 100;
        }
        catch
        {
            // Any failure, whether from localStorage or the API, results in the nudge being shown.
            showImplementerNudge = true;
        }
    }

    /// <summary>
    /// Hides the nudge before writing, so the click takes effect even if storage fails. A failed
    /// write means the nudge can return the next time it is evaluated.
    /// </summary>
    private async Task DismissImplementerNudge()
    {
        showImplementerNudge = false;
        try
        {
            await Js.InvokeVoidAsync("localStorage.setItem", ImplementerNudgeDismissedKey, "1");
        }
        catch
        {
        }
    }

    /// <summary>
    /// Unsubscribing stops the client from calling back into this component after it has been
    /// removed.
    /// </summary>
    public void Dispose()
    {
        ApiClient.SchoolNameChanged -= OnSchoolNameChanged;
    }

    /// <summary>
    /// Clears any previous status and marks the login in flight, then calls the API with a trimmed
    /// username and the password exactly as typed.
    /// </summary>
    private async Task HandleLoginAsync()
    {
        statusMessage = null;
        isLoggingIn = true;

        try
        {
            var succeeded = await ApiClient.LoginAsync(loginModel.Username.Trim(), loginModel.Password);

            // A false result means the credentials were rejected. Returning here still runs the
            // finally block, which re-enables the button.
            if (!succeeded)
            {
                statusMessage = "Invalid username or password.";
                return;
            }

            // On success the password is cleared and hidden again, so the field is blank if the
            // form is shown after a later logout.
            loginModel.Password = string.Empty;
            showPassword = false;
            statusMessage = "Login successful.";
            // Renders the role view right away, so the dashboard loaders below can show their own
            // loading states.
            StateHasChanged();

            // Same role precedence as rendering; teachers and parents load nothing here.
            if (IsStudent)
            {
                await LoadStudentDashboardAsync();
            }
            else if (!IsTeacher && !IsParent)
            {
                await LoadDashboardHubAsync();
            }
        }
        catch (HttpRequestException)
        {
            // Connection failures and timeouts get specific messages. Any other exception type
            // propagates out of this method after the finally block runs.
            statusMessage = "Unable to connect to the BelbeTros365 API. Confirm the API is running on port 5299.";
        }
        catch (TaskCanceledException)
        {
            statusMessage = "The login request timed out. Please try again.";
        }
        finally
        {
            isLoggingIn = false;
        }
    }

    /// <summary>
    /// Only flips the flag. The component re-renders after the click callback, which swaps the
    /// input type, icon and labels.
    /// </summary>
    private void TogglePasswordVisibility()
    {
        showPassword = !showPassword;
    }

    private async Task LogoutAsync()
    {
        // Awaits the client's logout before clearing local data, so the cleared dashboard and the
        // message appear together in the render that follows the handler.
        await ApiClient.LogoutAsync();
        studentDashboard = null;
        statusMessage = "Logged out.";
    }

    /// <summary>
    /// Sets the loading flag and renders before fetching, so the hub shows its loading notice.
    /// ModuleDashboardCatalog turns the sidebar menu into hub links, keeping only routes the
    /// current roles and permissions may open. A null menu is treated as empty, and any exception
    /// leaves the hub empty, which then renders the no-dashboards notice.
    /// </summary>
    private async Task LoadDashboardHubAsync()
    {
        isHubLoading = true;
        // InvokeAsync routes the render request through the renderer's dispatcher, whichever path
        // called this loader.
        await InvokeAsync(StateHasChanged);

        try
        {
            var links = await ApiClient.GetSidebarMenuAsync() ?? Array.Empty<SidebarMenuEntry>();

            hubDashboards = ModuleDashboardCatalog.BuildFromSidebar(
                links,
                route => RoleAccessMatrix.CanAccessRoute(route, ApiClient.Session?.Roles, ApiClient.Session?.Permissions));
        }
        catch
        {
            hubDashboards = Array.Empty<ModuleDashboardLink>();
        }
        finally
        {
            isHubLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Shared by startup, login and the refresh button. It clears the old message and renders with
    /// the loading flag set, then fetches.
    /// </summary>
    private async Task LoadStudentDashboardAsync()
    {
        isDashboardLoading = true;
        dashboardMessage = null;
        await InvokeAsync(StateHasChanged);

        try
        {
            // A null response replaces any existing dashboard with null and sets the unavailable
            // message. An exception skips this assignment, keeping the previous dashboard, and
            // sets the refresh-failed message instead.
            studentDashboard = await ApiClient.GetStudentDashboardAsync();
            if (studentDashboard == null)
            {
                dashboardMessage = "Your dashboard information is temporarily unavailable.";
            }
        }
        catch (Exception)
        {
            dashboardMessage = "Your dashboard could not be refreshed. Other student workspaces remain available.";
        }
        finally
        {
            // Always clears the flag and re-renders, so the refresh button is re-enabled after
            // both success and failure.
            isDashboardLoading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Returns one weekday's slots ordered by period number, or an empty sequence when no dashboard
    /// is loaded. A loaded dashboard must carry a non-null Timetable.
    /// </summary>
    private IEnumerable<StudentDashboardTimetableResponse> DaySlots(int day) =>
        studentDashboard?.Timetable
            .Where(slot => slot.DayOfWeek == day)
            .OrderBy(slot => slot.PeriodNumber).AsEnumerable() ?? Array.Empty<StudentDashboardTimetableResponse>();

    /// <summary>
    /// Casts the 1–6 school-day number to DayOfWeek and uses the enum's English name, so 1 gives
    /// "Monday" whatever the current culture.
    /// </summary>
    private static string DayName(int day) => ((DayOfWeek)day).ToString();

    /// <summary>
    /// Compares calendar dates only, ignoring time of day. Yesterday or earlier is "Overdue", today
    /// is "Due today", tomorrow is "Due tomorrow", and two or more days ahead shows the date as
    /// two-digit day and short month. A null date gives "No due date".
    /// </summary>
    private static string DueText(DateTime? dueDate)
    {
        if (dueDate is null) return "No due date";
        var days = (dueDate.Value.Date - DateTime.Today).Days;
        return days switch
        {
            < 0 => "Overdue",
            0 => "Due today",
            1 => "Due tomorrow",
            _ => $"Due {dueDate:dd MMM}"
        };
    }

    /// <summary>
    /// Formats a whole-number amount with group separators in the current culture; under a
    /// comma-grouping culture, 12500.4 shows as "PKR 12,500".
    /// </summary>
    private static string Money(decimal value) => $"PKR {value:N0}";

    /// <summary>
    /// One hub section: the component label and icon taken from its first link, plus its modules
    /// already sorted by SortOrder and Title.
    /// </summary>
    private sealed record HubComponentGroup(
        string Component,
        string Icon,
        IReadOnlyList<ModuleDashboardLink> Modules);

    /// <summary>
    /// Form model for the login card. Both properties start as empty strings, so the Trim call in
    /// HandleLoginAsync does not meet null from the initial state.
    /// </summary>
    private sealed class LoginModel
    {
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;
    }
}
