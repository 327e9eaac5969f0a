/*
 * Shows a filterable table of lesson plans and builds its markup by hand in BuildRenderTree. After
 * the first render it initializes the API client. If the session is signed in and allowed on this
 * route, it loads the campus, grade and subject lists in parallel and then runs the first plan
 * query. Each of the campus, grade, subject and status dropdowns stores its choice and calls
 * LoadAsync, which queries the server again and keeps only the newest response; the search box
 * filters the loaded rows in memory without a request. Row buttons open a plan, duplicate it and
 * open the copy, or delete it and reload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// The same path string is checked in HasAccess, so both must change together.
    /// </summary>
    [Route("/lesson-planner/records")]
    public class LessonPlannerRecords : ComponentBase
    {
        [Inject] private NavigationManager Navigation { get; set; } = null!;
        [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;

        /// <summary>
        /// Filled only by LoadAsync, which clears and refills this list in place; the field itself
        /// is never reassigned.
        /// </summary>
        private readonly List<LessonPlanSummaryResponse> plans = [];
        private IReadOnlyCollection<MasterDataOptionResponse> campusOptions = [];
        private IReadOnlyCollection<MasterDataOptionResponse> gradeOptions = [];
        private IReadOnlyCollection<SubjectResponse> subjects = [];
        /// <summary>
        /// Zero, the value posted by each "All ..." option, means no filter on that field.
        /// </summary>
        private long campusId;
        private long gradeLevelId;
        private long subjectId;
        /// <summary>
        /// Empty means every status; otherwise it holds the text of the chosen status option.
        /// </summary>
        private string status = "";
        /// <summary>
        /// Applied only in memory through Filtered; changing it never triggers a server request.
        /// </summary>
        private string search = "";
        /// <summary>
        /// Shown above the table only when not blank; written by load failures, duplicate failures
        /// and delete results, and kept until one of those writes replaces it.
        /// </summary>
        private string statusMessage;
        /// <summary>
        /// Guards the one-time setup in OnAfterRenderAsync.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Incremented by each LoadAsync call; a response is applied only if its call still holds
        /// the latest number.
        /// </summary>
        private int loadVersion;

        private bool IsReady => ApiClient.IsAuthenticated;
        /// <summary>
        /// Evaluated on every render from the current session roles and permissions, so a change of
        /// session shows or hides the page body on the next render.
        /// </summary>
        private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/lesson-planner/records", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
        /// <summary>
        /// Re-runs the match over all loaded plans each time it is enumerated; a blank search keeps
        /// every row, otherwise a row stays if its topic, teacher or subject name contains the text
        /// ignoring case, so "math" matches a subject named "Mathematics"; null fields simply don't
        /// match.
        /// </summary>
        private IEnumerable<LessonPlanSummaryResponse> Filtered => plans.Where(plan =>
            string.IsNullOrWhiteSpace(search) ||
            plan.Topic?.Contains(search, System.StringComparison.OrdinalIgnoreCase) == true ||
            plan.TeacherName?.Contains(search, System.StringComparison.OrdinalIgnoreCase) == true ||
            plan.SubjectName?.Contains(search, System.StringComparison.OrdinalIgnoreCase) == true);

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Setup runs once; later renders and any repeat first render return at once.
            if (!firstRender || initialized)
            {
                return;
            }

            initialized = true;
            try
            {
                // The first render runs before this call, so IsReady and HasAccess are read again
                // only after it; the StateHasChanged at the end redraws the page with the
                // initialized session.
                await ApiClient.InitializeAsync();
                if (IsReady && HasAccess)
                {
                    var campusTask = ApiClient.GetCampusOptionsAsync();
                    var gradeTask = ApiClient.GetGradeOptionsAsync();
                    var subjectTask = ApiClient.GetSubjectsAsync();
                    // The three lookups run at the same time; if any fails, WhenAll throws, the
                    // catch below reports it, and no plans are loaded.
                    await Task.WhenAll(campusTask, gradeTask, subjectTask);
                    // The tasks are already complete here, so these awaits only read the results;
                    // a null result becomes an empty list so the option loops have something to
                    // enumerate.
                    campusOptions = await campusTask ?? [];
                    gradeOptions = await gradeTask ?? [];
                    // Inactive subjects are dropped, so they never appear as a filter choice.
                    subjects = (await subjectTask ?? []).Where(item => item.IsActive).ToArray();
                    await LoadAsync();
                }
            }
            catch (System.Exception exception)
            {
                // Falls back to a fixed message when the exception's message is blank.
                statusMessage = string.IsNullOrWhiteSpace(exception.Message) ? "Lesson plans could not be loaded." : exception.Message;
            }

            StateHasChanged();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are constants per source position, which lets Blazor diff renders;
            // elements inside loops reuse the same numbers for each item.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Lesson Plans")));
            builder.CloseComponent();

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "planner-records");

            builder.OpenElement(5, "header");
            builder.AddAttribute(6, "class", "page-head");
            builder.AddMarkupContent(7, "<div><div class=\"eyebrow\">Lesson Planner</div><h1>Plans</h1></div>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "head-actions");
            builder.OpenComponent<NavLink>(10);
            builder.AddComponentParameter(11, "class", "ghost page-action");
            builder.AddComponentParameter(12, "href", "/lesson-planner/entry");
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(14, "<i class=\"bi bi-plus-lg\" aria-hidden=\"true\"></i> New plan")));
            builder.CloseComponent();
            builder.OpenComponent<NavLink>(15);
            builder.AddComponentParameter(16, "class", "ghost page-action");
            builder.AddComponentParameter(17, "href", "/lesson-planner");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(19, "<i class=\"bi bi-grid-1x2\" aria-hidden=\"true\"></i> Dashboard")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // Only one of the sign-in note, the no-access note, or the filters and table is
            // rendered, checked in that order.
            if (!IsReady)
            {
                builder.AddMarkupContent(20, "<section class=\"panel\"><p>Sign in from the dashboard to use Lesson Planner.</p></section>");
            }
            else if (!HasAccess)
            {
                builder.AddMarkupContent(21, "<section class=\"panel\"><p>You do not have access to lesson plans.</p></section>");
            }
            else
            {
                builder.OpenElement(22, "section");
                builder.AddAttribute(23, "class", "panel filters");

                builder.OpenElement(24, "label");
                builder.AddContent(25, "Campus");
                builder.OpenElement(26, "select");
                builder.AddAttribute(27, "class", "input");
                builder.AddAttribute(28, "value", BindConverter.FormatValue(campusId));
                // The binder parses the selected value as a long, stores it, then reloads from the
                // server; SetUpdatesAttributeName lets the value attribute follow the user's
                // change.
                builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, async (long value) => { campusId = value; await LoadAsync(); }, campusId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(30, "option");
                // Posting 0 selects the no-filter case in LoadAsync.
                builder.AddAttribute(31, "value", "0");
                builder.AddContent(32, "All campuses");
                builder.CloseElement();
                foreach (var option in campusOptions)
                {
                    builder.OpenElement(33, "option");
                    builder.AddAttribute(34, "value", option.Id);
                    builder.AddContent(35, option.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(36, "label");
                builder.AddContent(37, "Grade");
                builder.OpenElement(38, "select");
                builder.AddAttribute(39, "class", "input");
                builder.AddAttribute(40, "value", BindConverter.FormatValue(gradeLevelId));
                builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, async (long value) => { gradeLevelId = value; await LoadAsync(); }, gradeLevelId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(42, "option");
                builder.AddAttribute(43, "value", "0");
                builder.AddContent(44, "All grades");
                builder.CloseElement();
                foreach (var option in gradeOptions)
                {
                    builder.OpenElement(45, "option");
                    builder.AddAttribute(46, "value", option.Id);
                    builder.AddContent(47, option.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(48, "label");
                builder.AddContent(49, "Subject");
                builder.OpenElement(50, "select");
                builder.AddAttribute(51, "class", "input");
                builder.AddAttribute(52, "value", BindConverter.FormatValue(subjectId));
                builder.AddAttribute(53, "onchange", EventCallback.Factory.CreateBinder(this, async (long value) => { subjectId = value; await LoadAsync(); }, subjectId));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(54, "option");
                builder.AddAttribute(55, "value", "0");
                builder.AddContent(56, "All subjects");
                builder.CloseElement();
                foreach (var item in subjects)
                {
                    builder.OpenElement(57, "option");
                    builder.AddAttribute(58, "value", item.SubjectId);
                    builder.AddContent(59, item.SubjectName);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(60, "label");
                builder.AddContent(61, "Status");
                builder.OpenElement(62, "select");
                builder.AddAttribute(63, "class", "input");
                builder.AddAttribute(64, "value", BindConverter.FormatValue(status));
                // The status options below have no value attribute, so the browser posts their
                // text, which is the exact string sent to the server; the first option posts an
                // empty string, meaning all statuses.
                builder.AddAttribute(65, "onchange", EventCallback.Factory.CreateBinder(this, async (string value) => { status = value; await LoadAsync(); }, status));
                builder.SetUpdatesAttributeName("value");
                builder.OpenElement(66, "option");
                builder.AddAttribute(67, "value", "");
                builder.AddContent(68, "All statuses");
                builder.CloseElement();
                builder.OpenElement(69, "option");
                builder.AddContent(70, "Draft");
                builder.CloseElement();
                builder.OpenElement(71, "option");
                builder.AddContent(72, "Submitted");
                builder.CloseElement();
                builder.OpenElement(73, "option");
                builder.AddContent(74, "Approved");
                builder.CloseElement();
                builder.OpenElement(75, "option");
                builder.AddContent(76, "Returned");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(77, "label");
                builder.AddContent(78, "Search");
                builder.OpenElement(79, "input");
                builder.AddAttribute(80, "class", "input");
                builder.AddAttribute(81, "placeholder", "Topic or teacher");
                builder.AddAttribute(82, "value", BindConverter.FormatValue(search));
                // Updates search on every keystroke, and finishing the handler re-renders, so the
                // table narrows as the user types without calling LoadAsync.
                builder.AddAttribute(83, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => search = value, search));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(84, "section");
                builder.AddAttribute(85, "class", "panel");
                if (!string.IsNullOrWhiteSpace(statusMessage))
                {
                    builder.OpenElement(86, "p");
                    builder.AddAttribute(87, "class", "status");
                    builder.AddContent(88, statusMessage);
                    builder.CloseElement();
                }
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "table-wrap");
                builder.OpenElement(91, "table");
                builder.AddMarkupContent(92, "<thead><tr><th>Date</th><th>Topic</th><th>Class</th><th>Teacher</th><th>Duration</th><th>Status</th><th>Actions</th></tr></thead>");
                builder.OpenElement(93, "tbody");
                // Filtered is evaluated here and again by the loop below.
                if (!Filtered.Any())
                {
                    builder.AddMarkupContent(94, "<tr><td colspan=\"7\">No lesson plans match the current filters.</td></tr>");
                }
                else
                {
                    // Each row's button lambdas capture that iteration's plan, so every button
                    // acts on its own plan id.
                    foreach (var plan in Filtered)
                    {
                        builder.OpenElement(95, "tr");

                        builder.OpenElement(96, "td");
                        builder.AddContent(97, plan.LessonDate.ToString("dd MMM yyyy"));
                        builder.AddContent(98, " ");
                        builder.AddContent(99, plan.PeriodLabel);
                        builder.CloseElement();

                        builder.OpenElement(100, "td");
                        builder.OpenElement(101, "strong");
                        builder.AddContent(102, plan.Topic);
                        builder.CloseElement();
                        builder.OpenElement(103, "small");
                        builder.AddContent(104, plan.SubjectName);
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(105, "td");
                        builder.AddContent(106, plan.GradeName);
                        builder.AddContent(107, " ");
                        // Grade and section render as, for example, "Grade 7 / B"; with a blank
                        // section only the grade and a trailing space remain.
                        builder.AddContent(108, string.IsNullOrWhiteSpace(plan.SectionName) ? "" : "/ " + plan.SectionName);
                        builder.CloseElement();

                        builder.OpenElement(109, "td");
                        builder.AddContent(110, plan.TeacherName);
                        builder.CloseElement();

                        builder.OpenElement(111, "td");
                        builder.AddContent(112, plan.DurationMinutes);
                        builder.AddContent(113, " min");
                        builder.CloseElement();

                        builder.OpenElement(114, "td");
                        builder.OpenElement(115, "span");
                        // The lowercased status becomes a style class, so "Submitted" gives "badge
                        // submitted".
                        builder.AddAttribute(116, "class", "badge " + plan.Status.ToLowerInvariant());
                        builder.AddContent(117, plan.Status);
                        builder.CloseElement();
                        builder.OpenElement(118, "small");
                        builder.AddContent(119, StatusHint(plan.Status));
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(120, "td");
                        builder.AddAttribute(121, "class", "actions");
                        builder.OpenElement(122, "button");
                        builder.AddAttribute(123, "type", "button");
                        builder.AddAttribute(124, "class", "ghost primary-action");
                        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(plan.LessonPlanId)));
                        // Both labels open the same entry page; CanEdit changes only the wording.
                        builder.AddContent(126, plan.CanEdit ? "Continue plan" : "View roadmap");
                        builder.CloseElement();
                        builder.OpenElement(127, "button");
                        builder.AddAttribute(128, "type", "button");
                        builder.AddAttribute(129, "class", "ghost");
                        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DuplicateAsync(plan.LessonPlanId)));
                        builder.AddMarkupContent(131, "<i class=\"bi bi-copy\"></i> Reuse");
                        builder.CloseElement();
                        // The delete button appears only for plans the server marks as deletable.
                        if (plan.CanDelete)
                        {
                            builder.OpenElement(132, "button");
                            builder.AddAttribute(133, "type", "button");
                            builder.AddAttribute(134, "class", "ghost danger");
                            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteAsync(plan.LessonPlanId)));
                            builder.AddContent(136, "Delete");
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// A filter id of 0 or less, or a blank status, is sent as null, which means no filter. The
        /// "All ..." options post "0" or "", so picking one clears that filter. The list is
        /// replaced only after the latest request returns; older responses are discarded.
        /// </summary>
        private async Task LoadAsync()
        {
            // Example: picking a campus starts call 1, then picking a grade starts call 2; when
            // call 1 returns, loadVersion is 2, so its rows are dropped and only call 2's rows are
            // shown.
            var version = ++loadVersion;
            try
            {
                // The two nulls and the final 100 are the same for every request from this page.
                var result = await ApiClient.GetLessonPlansAsync(
                    campusId <= 0 ? null : campusId,
                    gradeLevelId <= 0 ? null : gradeLevelId,
                    subjectId <= 0 ? null : subjectId,
                    string.IsNullOrWhiteSpace(status) ? null : status,
                    null,
                    null,
                    100);
                if (version != loadVersion)
                {
                    return;
                }
                // Clearing before adding replaces the rows rather than appending them to the
                // previous query's rows.
                plans.Clear();
                plans.AddRange(result);
            }
            catch (System.Exception exception)
            {
                // A failed stale call is ignored so it cannot blank the rows or message of a newer
                // one.
                if (version != loadVersion)
                {
                    return;
                }
                // The rows of the earlier filters would no longer match the chosen ones.
                plans.Clear();
                statusMessage = string.IsNullOrWhiteSpace(exception.Message) ? "Lesson plans could not be loaded." : exception.Message;
            }
            // Redraws once the newest result or error is applied; stale calls return before this
            // line and skip it.
            StateHasChanged();
        }

        private async Task DuplicateAsync(long lessonPlanId)
        {
            var (saved, error) = await ApiClient.DuplicateLessonPlanAsync(lessonPlanId, 7);
            // A null saved plan means failure; the returned error text is used when present,
            // otherwise a fixed message.
            if (saved == null)
            {
                // The message appears because the event callback re-renders this component when
                // the handler finishes.
                statusMessage = error ?? "The plan could not be duplicated.";
                return;
            }

            // Opens the entry page for the new copy's id, not the source plan's id.
            Navigation.NavigateTo($"/lesson-planner/entry?planId={saved.LessonPlanId}");
        }

        private async Task DeleteAsync(long lessonPlanId)
        {
            var (ok, error) = await ApiClient.DeleteLessonPlanAsync(lessonPlanId);
            // On failure the error text is shown as returned; if it is blank, the status paragraph
            // stays hidden.
            statusMessage = ok ? "Draft deleted." : error;
            if (ok)
            {
                // Reloading with the current filters refreshes the table; the success message
                // stays because LoadAsync only writes statusMessage on failure.
                await LoadAsync();
            }
        }

        private void OpenPlan(long lessonPlanId)
        {
            // Uses the same entry URL pattern as DuplicateAsync, so viewing and continuing a plan
            // both go through the entry page.
            Navigation.NavigateTo($"/lesson-planner/entry?planId={lessonPlanId}");
        }

        /// <summary>
        /// Matches the exact, case-sensitive status text; any other value gives an empty hint.
        /// </summary>
        private static string StatusHint(string status) => status switch
        {
            "Draft" => "Continue planning",
            "Returned" => "Changes requested",
            "Submitted" => "Waiting for review",
            "Approved" => "Ready to teach",
            _ => ""
        };
    }
}
