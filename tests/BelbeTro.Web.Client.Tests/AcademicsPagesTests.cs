/*
 * Tests for the academic pages. Each one renders a page inside a test context whose fake server is
 * a lambda that maps request paths to responses, and the signed-in session reaches the page
 * through a stubbed JavaScript interop call. Each test then clicks or changes elements and waits
 * for the rendered markup to settle. Afterwards it checks the requests the handler recorded (URL,
 * method, JSON body) and the download interop calls. SignedIn, BodyOf and DownloadedText are
 * shared by most tests, along with the campus, timetable-row and timetable-answer fixtures.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using BelbeTro.Academics.Contracts;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// Exams, online assessment, timetable, study, lesson planning and document pages, each through the
/// real BelbeTroApiClient over a recording handler, with a signed-in session in AuthStore.
/// </summary>
public sealed class AcademicsPagesTests
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading; every stored
    /// session in these tests is serialized with these options.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// A context whose session holds the given roles and whose server answers each path from the map
    /// (method and path, or path alone); anything else gets 503.
    /// </summary>
    private static ClientTestContext SignedIn(Dictionary<string, object> answers, params string[] roles)
    {
        // The lookup tries the method-qualified key before the bare path. This lets a map give GET
        // and PUT on one path different answers (as the exam marks test does), while bare-path
        // entries answer any method. AbsolutePath drops the query string, so filters in the URL
        // never affect which entry matches.
        var context = new ClientTestContext((request, _) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            // Example: a PUT to /api/v1/exams/90/marks first tries "PUT /api/v1/exams/90/marks"
            // and only then "/api/v1/exams/90/marks". A match is wrapped in an ApiEnvelope with
            // the message "OK"; anything else falls through to a bodiless 503.
            return answers.TryGetValue($"{request.Method} {path}", out var data) || answers.TryGetValue(path, out data)
                ? ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(data, "OK"))
                : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        });
        // Calling with no roles leaves the params array empty, so the session falls back to the
        // single role "Admin". SignedIn(answers, "SuperAdmin") gives a session holding only
        // SuperAdmin.
        var stored = JsonSerializer.Serialize(ClientTestContext.Session("School Admin", roles.Length == 0 ? ["Admin"] : roles), Web);
        // The session is handed out through the interop call with this identifier and storage key,
        // so the page reads the signed-in user without any HTTP request.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(stored);
        return context;
    }

    /// <summary>
    /// Assert.Single fails unless exactly one recorded request has this method and a path ending in
    /// pathEnd. Matching on the absolute path keeps query strings from breaking the suffix check.
    /// The body is assumed present, which holds for the POST and PUT requests it is used on.
    /// </summary>
    private static JsonElement BodyOf(ClientTestContext context, HttpMethod method, string pathEnd) =>
        JsonDocument.Parse(Assert.Single(context.Handler.Requests, r => r.Method == method && new Uri(r.Url).AbsolutePath.EndsWith(pathEnd)).Body!).RootElement;

    /// <summary>
    /// The third argument (index 2) of the download interop call carries the file as base64, and it
    /// is decoded here as UTF-8 text. Assert.Single means a test may trigger only one download
    /// before calling this.
    /// </summary>
    private static string DownloadedText(ClientTestContext context) =>
        Encoding.UTF8.GetString(Convert.FromBase64String((string)Assert.Single(context.JSInterop.Invocations, i => i.Identifier == "belbeTroFiles.download").Arguments[2]!));

    /// <summary>
    /// Campus id 3 is the only campus offered, and several tests assert campusId=3 in the query
    /// string of the page's later requests.
    /// </summary>
    private static readonly object[] Campuses = [new CampusResponse(3, "MAIN", "Main Campus", "Lahore", "PK", true)];

    /// <summary>
    /// The first two rows put staff 40, Sara Khan, in two consecutive periods of section 51. The
    /// third row is section 62 with Ali Raza and a subject name containing angle brackets, which is
    /// used to check HTML encoding in exports.
    /// </summary>
    private static readonly object[] TimetableRows =
    [
        new TimetableReportRowResponse(1, "Grade 5 A", true, 5, "Grade 5", 51, "A", 1, 1, new(8, 0, 0), new(8, 40, 0), 9, "MTH", "Mathematics", false, 40, "T-40", "Sara Khan", "Teacher", "R1"),
        new TimetableReportRowResponse(1, "Grade 5 A", true, 5, "Grade 5", 51, "A", 1, 2, new(8, 40, 0), new(9, 20, 0), 9, "MTH", "Mathematics", false, 40, "T-40", "Sara Khan", "Teacher", "R2"),
        new TimetableReportRowResponse(2, "Grade 6 B", false, 6, "Grade 6", 62, "B", 1, 1, new(8, 0, 0), new(8, 40, 0), 10, "ENG", "English <Lit>", false, 41, "T-41", "Ali Raza", "Teacher", "R3")
    ];

    /// <summary>
    /// A new dictionary is built on each call, so a test can replace the report-data entry (as the
    /// conflict test does) without affecting the others. Year 2 and campus 3 are the only choices,
    /// and the run test expects both ids in the report query.
    /// </summary>
    private static Dictionary<string, object> TimetableAnswers() => new()
    {
        ["/api/v1/master-data/academic-years"] = new[] { new AcademicYearResponse(2, "2026-27", new(2026, 4, 1), new(2027, 3, 31), true) },
        ["/api/v1/master-data/campuses"] = Campuses,
        ["/api/v1/master-data/grade-levels"] = new[] { new GradeLevelResponse(5, "Grade 5", 5, true), new GradeLevelResponse(6, "Grade 6", 6, true) },
        ["/api/v1/master-data/sections"] = Array.Empty<object>(),
        ["/api/v1/master-data/staff"] = Array.Empty<object>(),
        ["/api/v1/master-data/subjects"] = Array.Empty<object>(),
        ["/api/v1/timetables/reports/data"] = TimetableRows
    };

    [Fact]
    public void Timetable_report_runs_over_the_report_data_route_and_exports_the_sheet()
    {
        using var context = SignedIn(TimetableAnswers());
        var page = context.Render<TimetableReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        // Picks the report by its button text rather than by position, so reordering the report
        // list does not break the test.
        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Teacher Teaching Load")).Click();
        page.Find("button.run").Click();

        // Three data rows collapse to two sheet rows, one per teacher: Sara Khan with periods 1
        // and 2, and Ali Raza with one period.
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("article.report-sheet tbody tr").Count));
        // Exactly one report-data request must have been made, and its query must carry the only
        // campus and year loaded above.
        var data = Assert.Single(context.Handler.Requests, r => r.Url.Contains("/api/v1/timetables/reports/data"));
        Assert.Contains("campusId=3", data.Url);
        Assert.Contains("academicYearId=2", data.Url);
        // The footer total is 2 + 1 = 3 periods across both teachers.
        Assert.Equal("3", page.Find("article.report-sheet tfoot th.numeric").TextContent);

        // The export is HTML text; its heading, a teacher cell and the footer total are checked in
        // the decoded download.
        page.Find("button.excel").Click();
        var html = DownloadedText(context);
        Assert.Contains("<h1>Teacher Teaching Load</h1>", html);
        Assert.Contains("<td>Sara Khan</td>", html);
        Assert.Contains("Total periods</th><th>3</th>", html);
    }

    [Fact]
    public void Timetable_report_refuses_to_run_without_the_section_it_requires()
    {
        using var context = SignedIn(TimetableAnswers());
        var page = context.Render<TimetableReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        // No sections are loaded, so nothing can be picked for this report, which needs a grade
        // and section.
        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Daily Class Schedule")).Click();
        page.Find("button.run").Click();

        // The run is refused with a parameter message, and no report sheet is rendered.
        Assert.Contains("Select a grade and section", page.Find(".parameter-error").TextContent);
        Assert.Empty(page.FindAll("article.report-sheet"));
    }

    [Fact]
    public void Timetable_conflict_and_coverage_reports_keep_only_their_slots_and_encode_the_export()
    {
        // This row reuses teacher 40 on day 1, period 1, 8:00 to 8:40, the same slot as Grade 5
        // A's first row, and leaves subject id, code and name null. It therefore feeds both the
        // double-booking and the missing-subject reports.
        var clash = new TimetableReportRowResponse(3, "Grade 7 C", true, 7, "Grade 7", 73, "C", 1, 1, new(8, 0, 0), new(8, 40, 0), null, null, null, false, 40, "T-40", "Sara Khan", "Teacher", "R9");
        var answers = TimetableAnswers();
        answers["/api/v1/timetables/reports/data"] = TimetableRows.Append(clash).ToArray();
        using var context = SignedIn(answers);
        var page = context.Render<TimetableReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Teacher Double-Booking")).Click();
        page.Find("button.run").Click();
        // Only one conflict row is expected. Sara Khan's period-2 slot and Ali Raza's slot clash
        // with nothing, so the only clash is period 1, listed with both sections.
        var conflict = Assert.Single(page.FindAll("article.report-sheet tbody tr"));
        Assert.Contains("Sara Khan", conflict.TextContent);
        Assert.Contains("Grade 5 A, Grade 7 C", conflict.TextContent);

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Missing Subject Assignments")).Click();
        page.Find("button.run").Click();
        // Only the added row has no subject, and it is shown as "Unassigned".
        var missing = Assert.Single(page.FindAll("article.report-sheet tbody tr"));
        Assert.Contains("Unassigned", missing.TextContent);

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Subject Allocation Summary")).Click();
        page.Find("button.run").Click();
        // This is the test's only download, so the Single in DownloadedText holds. The subject
        // name "English <Lit>" must arrive entity-encoded.
        page.Find("button.excel").Click();
        Assert.Contains("English &lt;Lit&gt;", DownloadedText(context));
    }

    [Fact]
    public void Attempt_page_submits_the_chosen_option_then_shows_the_graded_result()
    {
        // Attempt 12 has question 301 with two options, 7001 ("3") and 7002 ("4"), and a
        // one-minute window.
        var question = new OnlineAssessmentQuestionResponse(12, 301, 1, 1, "<p>2 + 2?</p>", 60, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(1),
            [new OnlineAssessmentOptionResponse(7001, 1, "3"), new OnlineAssessmentOptionResponse(7002, 2, "4")]);
        // Once any answer request arrives, current-question returns null data instead of the
        // question. Any path not listed gets the string "unexpected" as its data.
        var answered = false;
        using var context = new ClientTestContext((request, _) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            if (path.EndsWith("/answer")) answered = true;
            object? data = path switch
            {
                "/api/v1/online-assessments/attempts/12/current-question" => answered ? null : question,
                "/api/v1/online-assessments/attempts/12/questions/301/answer" => new OnlineAssessmentAnswerResponse(true, false, null),
                "/api/v1/online-assessments/attempts/12/submit" => new OnlineAssessmentResultResponse(12, 4, "Arithmetic", 1, 1, 100, true, DateTime.UtcNow, 1, 1),
                _ => "unexpected"
            };
            // A nullable envelope type is needed so the null current-question answer can be
            // serialized.
            return ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object?>(data, "OK"));
        });
        // This test uses its own handler rather than SignedIn, so the Student session is stubbed
        // directly.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("Student One", "Student"), Web));

        // AttemptId is given as a long literal to match the parameter's type.
        var page = context.Render<OnlineAssessmentAttempt>(parameters => parameters.Add(p => p.AttemptId, 12L));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("button.choice").Count));
        // Index 1 is the second choice button, option 7002.
        page.FindAll("button.choice")[1].Click();
        page.Find("button.submit").Click();

        page.WaitForAssertion(() => Assert.Contains("Arithmetic", page.Find("section.result").TextContent));
        // The answer body must carry the chosen option id, not its display order or text.
        Assert.Equal(7002, BodyOf(context, HttpMethod.Post, "/questions/301/answer").GetProperty("optionId").GetInt64());
        Assert.Contains(context.Handler.Requests, r => r.Method == HttpMethod.Post && r.Url.EndsWith("/attempts/12/submit"));
    }

    [Fact]
    public void Attempt_page_submits_the_chosen_option_when_the_question_time_runs_out()
    {
        // Here the window is two seconds, and the test never clicks submit; the page must post the
        // selected option on its own when the time runs out.
        var question = new OnlineAssessmentQuestionResponse(12, 301, 1, 1, "<p>2 + 2?</p>", 2, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(2),
            [new OnlineAssessmentOptionResponse(7001, 1, "3"), new OnlineAssessmentOptionResponse(7002, 2, "4")]);
        var answered = false;
        using var context = new ClientTestContext((request, _) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            if (path.EndsWith("/answer")) answered = true;
            object? data = path switch
            {
                "/api/v1/online-assessments/attempts/12/current-question" => answered ? null : question,
                "/api/v1/online-assessments/attempts/12/questions/301/answer" => new OnlineAssessmentAnswerResponse(true, false, null),
                "/api/v1/online-assessments/attempts/12/submit" => new OnlineAssessmentResultResponse(12, 4, "Arithmetic", 1, 1, 100, true, DateTime.UtcNow, 1, 1),
                _ => "unexpected"
            };
            return ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object?>(data, "OK"));
        });
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("Student One", "Student"), Web));

        var page = context.Render<OnlineAssessmentAttempt>(parameters => parameters.Add(p => p.AttemptId, 12L));
        page.WaitForAssertion(() => Assert.Equal(2, page.FindAll("button.choice").Count));
        page.FindAll("button.choice")[1].Click();

        // The longer ten-second wait lets the two-second countdown expire and the submit and
        // result round trip finish.
        page.WaitForAssertion(() => Assert.Contains("Arithmetic", page.Find("section.result").TextContent), TimeSpan.FromSeconds(10));
        Assert.Equal(7002, BodyOf(context, HttpMethod.Post, "/questions/301/answer").GetProperty("optionId").GetInt64());
    }

    [Fact]
    public void Exam_marks_workspace_loads_the_roster_and_saves_the_entered_marks()
    {
        // Exam schedule 90 links term 4 to subject 9 for Grade 5 A. The roster read and the marks
        // save share a path, so they are keyed by method.
        var answers = new Dictionary<string, object>
        {
            ["/api/v1/exams/terms"] = new[] { new ExamTermResponse(4, 2, 3, null, null, "Mid Term", null, null, false, 1) },
            ["/api/v1/master-data/campuses"] = Campuses,
            ["/api/v1/exams/schedule"] = new[] { new ExamScheduleResponse(90, 4, "Mid Term", 3, "Main Campus", 5, "Grade 5", 51, "A", 9, "Mathematics", 40, "Sara Khan", "Maths paper", new(2026, 10, 1), new(9, 0, 0), new(10, 0, 0), 50, 100, "Scheduled", true, 1) },
            ["GET /api/v1/exams/90/marks"] = new ExamMarkRosterResponse(90, "Maths paper", 50, "Draft", [new ExamMarkRosterRowResponse(501, "S-501", "Ayesha", "1", null, null, null, null, "Draft", null)]),
            ["PUT /api/v1/exams/90/marks"] = new ExamWorkflowResponse(1, "Saved", "Marks saved.")
        };
        using var context = SignedIn(answers);

        // The Workspace parameter chooses which workspace of the exam page is shown.
        var page = context.Render<ExamOperations>(parameters => parameters.Add(p => p.Workspace, "marks"));
        page.WaitForAssertion(() => Assert.Contains("Grade 5 A - Mathematics", page.Find("section.marks-entry select").TextContent));
        // Choosing schedule 90 in the selector triggers the roster load for that exam.
        page.Find("section.marks-entry select").Change("90");
        page.WaitForAssertion(() => Assert.Contains("Ayesha", page.Find("section.marks-entry tbody").TextContent));
        // The first input on the form becomes the theory mark for the only student, 501.
        page.FindAll("section.marks-entry input")[0].Change("42.5");
        page.Find("section.marks-entry button").Click();

        page.WaitForAssertion(() => Assert.Contains("Marks saved.", page.Find(".status-message").TextContent));
        var body = BodyOf(context, HttpMethod.Put, "/api/v1/exams/90/marks");
        // The subject id in the saved body comes from the schedule row (subject 9), not from the
        // roster response.
        Assert.Equal(9, body.GetProperty("subjectId").GetInt64());
        var mark = Assert.Single(body.GetProperty("marks").EnumerateArray());
        Assert.Equal(501, mark.GetProperty("studentId").GetInt64());
        // The mark is sent as the decimal 42.5, not rounded.
        Assert.Equal(42.5m, mark.GetProperty("theoryMarks").GetDecimal());
    }

    [Fact]
    public void Exam_workspace_that_does_not_exist_says_so()
    {
        // Terms come back empty and campuses load, so the only cause of the message is the unknown
        // workspace name.
        using var context = SignedIn(new Dictionary<string, object> { ["/api/v1/exams/terms"] = Array.Empty<object>(), ["/api/v1/master-data/campuses"] = Campuses });
        var page = context.Render<ExamOperations>(parameters => parameters.Add(p => p.Workspace, "unknown"));
        page.WaitForAssertion(() => Assert.Contains("does not exist", page.Find(".state-panel").TextContent));
    }

    [Fact]
    public void Result_card_preview_asks_the_print_route_for_the_chosen_term_and_its_campus()
    {
        // This page reads campuses through the lookups route, not through the master campus route
        // used by the other exam tests.
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/exams/terms"] = new[] { new ExamTermResponse(4, 2, 3, null, null, "Mid Term", null, null, false, 1) },
            ["/api/v1/master-data/lookups/campuses"] = new[] { new MasterDataOptionResponse(3, "Main Campus") },
            ["/api/v1/master-data/lookups/grades"] = Array.Empty<object>(),
            ["/api/v1/master-data/lookups/cascading-sections"] = Array.Empty<object>(),
            ["/api/v1/exams/terms/4/report-cards/print"] = Array.Empty<object>()
        });
        var page = context.Render<ResultCardPrinting>();
        page.WaitForAssertion(() => Assert.Contains("Mid Term", page.Find("select.input").TextContent));

        // Choosing term 4 and previewing sends a single request to the print route for that term.
        page.Find("select.input").Change("4");
        page.Find("button.primary").Click();

        // An empty print list shows the empty state rather than an error.
        page.WaitForAssertion(() => Assert.Contains("No generated report cards", page.Find(".empty-state").TextContent));
        var print = Assert.Single(context.Handler.Requests, r => r.Url.Contains("/report-cards/print"));
        // The print request must carry campusId=3, the value shared by the term record and the
        // only campus option.
        Assert.Contains("campusId=3", print.Url);
    }

    [Fact]
    public void Study_material_download_fetches_the_document_and_hands_it_to_the_browser()
    {
        var material = new StudyMaterialResponse(15, "Fractions notes", "Notes", "Grade 5", "A", "Mathematics", "fractions.pdf", "application/pdf", 2048, true, null, true, "Sara Khan", "Grade 5 A", false);
        // The list route returns enveloped JSON, while the document route returns raw bytes with a
        // content type and an attachment file name. Any other path gets a 503.
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/study-materials" => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(new[] { material }, "OK")),
            "/api/v1/study-materials/15/document" => new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new ByteArrayContent("PDF"u8.ToArray())
                {
                    Headers =
                    {
                        ContentType = new("application/pdf"),
                        ContentDisposition = new("attachment") { FileName = "fractions.pdf" }
                    }
                }
            },
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("Teacher One", "Teacher"), Web));

        var page = context.Render<Study>();
        page.WaitForAssertion(() => Assert.Contains("Fractions notes", page.Find(".item-card").TextContent));
        // The last action button on the card is the one used for download.
        page.FindAll(".item-card .actions button").Last().Click();

        // The three bytes "PDF" must come back unchanged after the base64 round trip through
        // interop.
        page.WaitForAssertion(() => Assert.Equal("PDF", DownloadedText(context)));
        var download = Assert.Single(context.JSInterop.Invocations, i => i.Identifier == "belbeTroFiles.download");
        // The first two interop arguments come from the response headers: the Content-Disposition
        // file name, then the content type.
        Assert.Equal("fractions.pdf", download.Arguments[0]);
        Assert.Equal("application/pdf", download.Arguments[1]);
    }

    [Fact]
    public void Lesson_plan_review_posts_the_approval_for_the_submitted_plan()
    {
        var plan = new LessonPlanSummaryResponse(31, "Fractions", "Mathematics", "Grade 5", "A", "Sara Khan", new(2026, 10, 5), "P1", 45, "Submitted", false, false, true, false);
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["GET /api/v1/lesson-plans"] = new[] { plan },
            ["GET /api/v1/lesson-plans/31"] = new { lessonPlanId = 31, topic = "Fractions", durationMinutes = 45, standardIds = Array.Empty<long>() },
            ["POST /api/v1/lesson-plans/31/review"] = "reviewed"
        });
        var page = context.Render<LessonPlannerReview>();
        page.WaitForAssertion(() => Assert.Contains("Fractions", page.Find(".queue-card").TextContent));

        page.Find("textarea").Change("Well aligned.");
        // The primary button on the queue card sends an approval with the comments typed above.
        page.Find(".queue-card button.primary").Click();

        page.WaitForAssertion(() => Assert.Contains("Plan approved.", page.Find(".status").TextContent));
        var body = BodyOf(context, HttpMethod.Post, "/api/v1/lesson-plans/31/review");
        Assert.Equal("Approve", body.GetProperty("action").GetString());
        Assert.Equal("Well aligned.", body.GetProperty("comments").GetString());
        // The review queue is loaded with status=Submitted. The first list request that has a
        // query string is checked.
        Assert.Contains("status=Submitted", context.Handler.Requests.First(r => r.Url.Contains("/api/v1/lesson-plans?")).Url);
    }

    [Fact]
    public void Lesson_plan_list_reports_a_failed_reload_after_a_filter_change()
    {
        var plan = new LessonPlanSummaryResponse(31, "Fractions", "Mathematics", "Grade 5", "A", "Sara Khan", new(2026, 10, 5), "P1", 45, "Draft", true, true, false, false);
        using var context = new ClientTestContext((request, _) =>
        {
            var url = request.RequestUri!;
            // Only a list request filtered by campus 3 fails, and it fails as a network exception
            // rather than an HTTP error status. The first, unfiltered load succeeds.
            if (url.AbsolutePath == "/api/v1/lesson-plans" && url.Query.Contains("campusId=3"))
                throw new HttpRequestException("Lesson plan service is unreachable.");
            // Lookups other than campuses get empty arrays, so every filter except campus has
            // nothing to choose.
            object data = url.AbsolutePath switch
            {
                "/api/v1/lesson-plans" => new[] { plan },
                "/api/v1/master-data/lookups/campuses" => new[] { new MasterDataOptionResponse(3, "Main Campus") },
                _ => Array.Empty<object>()
            };
            return ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(data, "OK"));
        });
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("School Admin", "Admin"), Web));
        var page = context.Render<LessonPlannerRecords>();
        page.WaitForAssertion(() => Assert.Contains("Fractions", page.Find("tbody").TextContent));

        // Choosing campus 3 reloads the list with campusId=3, which makes the handler throw.
        page.Find("select.input").Change("3");

        // The exception message is shown verbatim, and the earlier rows are cleared rather than
        // left on screen.
        page.WaitForAssertion(() => Assert.Equal("Lesson plan service is unreachable.", page.Find("p.status").TextContent));
        Assert.DoesNotContain("Fractions", page.Find("tbody").TextContent);
    }

    [Fact]
    public void Online_assessment_report_is_built_from_the_analytics_and_exported_encoded()
    {
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/online-assessments/analytics"] = new
            {
                papers = new[]
                {
                    new { assessmentId = 1, title = "Quiz <1>", termName = "Mid", campusName = "Main", gradeName = "Grade 5", sectionName = "A", subjectId = 9, subjectName = "Mathematics", teacherName = "Sara", status = "Published", questionCount = 10, maximumMarks = 20m, assignedStudents = 0, attemptCount = 4, averagePercentage = 75m, submittedCount = 4, passedCount = 3 },
                    new { assessmentId = 2, title = "Draft quiz", termName = "Mid", campusName = "Main", gradeName = "Grade 5", sectionName = "A", subjectId = 9, subjectName = "Mathematics", teacherName = "Sara", status = "Draft", questionCount = 5, maximumMarks = 10m, assignedStudents = 0, attemptCount = 0, averagePercentage = 0m, submittedCount = 0, passedCount = 0 }
                },
                attempts = Array.Empty<object>(),
                questions = Array.Empty<object>()
            }
        });
        var page = context.Render<OnlineAssessmentReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".oar-tools button")));

        // The fourth selector in the tool bar is the status filter; the first button in the tool
        // bar then applies it.
        page.FindAll(".oar-tools select")[3].Change("Published");
        page.Find(".oar-tools button").Click();
        // Only the published paper remains. Zero assigned students is shown as "Whole class", and
        // averagePercentage 75 as "75%".
        var row = Assert.Single(page.FindAll(".oar-table tbody tr"));
        Assert.Contains("Whole class", row.TextContent);
        Assert.Contains("75%", row.TextContent);

        page.Find("button.excel").Click();
        var html = DownloadedText(context);
        // The export applies the same filter, with the title entity-encoded and the draft left
        // out.
        Assert.Contains("<td>Quiz &lt;1&gt;</td>", html);
        Assert.DoesNotContain("Draft quiz", html);
    }

    [Fact]
    public void Subject_eligibility_loads_the_term_rules_and_saves_the_chosen_rule()
    {
        // The rule for exam 90 in term 4 starts at 75, and the saved body must replace that with
        // the value typed in.
        var rule = new SubjectEligibilityRuleResponse(90, 4, "Maths paper", "Mathematics", "Grade 5", "A", 75, true, false, false, true);
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/exams/terms"] = new[] { new ExamTermResponse(4, 2, 3, null, null, "Mid Term", null, null, false, 1) },
            ["/api/v1/exams/terms/4/subject-eligibility-rules"] = new[] { rule },
            ["GET /api/v1/exams/90/subject-eligibility/students"] = Array.Empty<object>(),
            ["PUT /api/v1/exams/90/subject-eligibility-rule"] = new ExamWorkflowResponse(1, "Saved", "Eligibility rule saved.")
        });
        var page = context.Render<SubjectEligibility>();
        page.WaitForAssertion(() => Assert.Contains("Mid Term", page.Find(".scope-bar select").TextContent));

        // Choosing term 4 loads that term's rules into the subject list.
        page.Find(".scope-bar select").Change("4");
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.subject-item")));
        page.Find("button.subject-item").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".criteria-grid input.input")));
        // The first criteria input holds the minimum attendance percent.
        page.Find(".criteria-grid input.input").Change("80");
        page.Find(".criteria-panel button.primary").Click();

        // The save is asynchronous, so the test waits for the PUT to appear before reading its
        // body.
        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Method == HttpMethod.Put));
        var body = BodyOf(context, HttpMethod.Put, "/api/v1/exams/90/subject-eligibility-rule");
        Assert.Equal(80m, body.GetProperty("minimumAttendancePercent").GetDecimal());
        // A flag left untouched on the form still reaches the saved body as true.
        Assert.True(body.GetProperty("requireHomeworkClearance").GetBoolean());
    }

    [Fact]
    public void Exam_overview_pages_show_the_dashboard_and_the_term_overview_counts()
    {
        // The dashboard figures are 3, 12, 7, 2, 40, 5 and 81.5. Two terms and an overview of 12,
        // 7 and 4 feed the records page.
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/exams/dashboard"] = new ExamDashboardResponse(3, 12, 7, 2, 40, 5, 81.5m),
            ["/api/v1/exams/terms"] = new[] { new ExamTermResponse(4, 2, 3, null, null, "Mid Term", null, null, false, 1), new ExamTermResponse(5, 2, 3, null, null, "Final Term", null, null, true, 0) },
            ["/api/v1/exams/overview"] = new ExamOverviewResponse(null, 12, 7, 4, [])
        });

        var dashboard = context.Render<ExamDashboard>();
        // The first five metric cards show the first five dashboard numbers in order, and the rate
        // appears with a percent sign.
        dashboard.WaitForAssertion(() => Assert.Equal(["3", "12", "7", "2", "40"], dashboard.FindAll("section.metrics article strong").Take(5).Select(s => s.TextContent)));
        Assert.Contains("81.5%", dashboard.Find("section.metrics").TextContent);

        var records = context.Render<Exams>();
        // The records page shows the three overview counts, then 2, the number of terms in the
        // map.
        records.WaitForAssertion(() => Assert.Equal(["12", "7", "4", "2"], records.FindAll("section.metrics article strong").Take(4).Select(s => s.TextContent)));
    }

    [Fact]
    public void Exam_dashboard_shows_its_own_zeroed_metrics_when_the_summary_read_fails()
    {
        // An empty map makes every request get a 503, so the dashboard must fall back to zeros
        // rather than an error.
        using var context = SignedIn(new Dictionary<string, object>());

        var dashboard = context.Render<ExamDashboard>();

        dashboard.WaitForAssertion(() => Assert.Equal(["0", "0", "0", "0", "0"], dashboard.FindAll("section.metrics article strong").Take(5).Select(s => s.TextContent)));
    }

    [Fact]
    public void Grading_scale_saves_each_band_with_the_grade_point_of_its_lower_bound()
    {
        // Scheme 6 has two bands: F covers 0 to 64 with point 0 and no remarks, and B+ covers 65
        // to 100 with point 9 and remarks "PASS".
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/master-data/lookups/academic-years"] = new[] { new MasterDataOptionResponse(2, "2026-27") },
            ["/api/v1/master-data/lookups/campuses"] = Array.Empty<object>(),
            ["/api/v1/exams/grade-schemes"] = new[] { new ExamGradeSchemeResponse(6, 2, "2026-27", null, "All campuses", "Standard", 2, 1) },
            ["/api/v1/exams/grade-scales"] = new[]
            {
                new ExamGradeScaleResponse(1, 6, "Standard", 2, "2026-27", null, "All campuses", "F", 0, 64, 0, null),
                new ExamGradeScaleResponse(2, 6, "Standard", 2, "2026-27", null, "All campuses", "B+", 65, 100, 9, "PASS")
            },
            ["PUT /api/v1/exams/grade-schemes/6/bands"] = "saved"
        });
        var page = context.Render<ExamGradeSettings>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll(".scale-actions button.primary")));

        // The primary scale action saves every band of the scheme in one PUT.
        page.Find(".scale-actions button.primary").Click();

        page.WaitForAssertion(() => Assert.Contains("Grading scale saved successfully.", page.Markup));
        var body = BodyOf(context, HttpMethod.Put, "/api/v1/exams/grade-schemes/6/bands");
        Assert.Equal(6, body.GetProperty("gradeSchemeId").GetInt64());
        var bands = body.GetProperty("bands").EnumerateArray().Select(b => (b.GetProperty("gradeName").GetString(), b.GetProperty("gradePoint").GetDecimal(), b.GetProperty("remarks").GetString())).ToArray();
        // The saved bands are in the order B+ then F. B+ carries 3.30 rather than the loaded 9,
        // which the test name ties to its lower bound of 65. F arrives with the remarks "FAIL"
        // instead of null.
        Assert.Equal([("B+", 3.30m, "PASS"), ("F", 0m, "FAIL")], bands);
    }

    [Fact]
    public void Leaving_certificate_is_issued_for_the_student_picked_from_the_list_of_values()
    {
        // The certificate number in the issued response appears in the success message the page
        // shows.
        var issued = new SchoolDocumentResponse(70, "SLC-2026-0001", "SchoolLeavingCertificate", new(2026, 10, 5), "S-501", "Ayesha Khan", "Main Campus", "Grade 5", "A", null,
            new(2020, 4, 1), new(2026, 10, 5), null, null, "official school record", "On request", "good", "Female", "Principal", "Principal");
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/master-data/staff"] = Array.Empty<object>(),
            ["/api/v1/lookups/students"] = new[] { new StudentLookupResponse(501, "S-501", "Ayesha Khan", "Main Campus", "Grade 5", "A") },
            ["POST /api/v1/school-documents/issue"] = issued
        });
        var page = context.Render<SchoolDocuments>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.lov-button")));

        // The list-of-values button opens the student picker; the first row selects student 501.
        page.Find("button.lov-button").Click();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.lov-select")));
        page.Find("button.lov-select").Click();
        page.Find(".form-actions button.primary").Click();

        page.WaitForAssertion(() => Assert.Contains("School Leaving Certificate SLC-2026-0001 issued successfully.", page.Markup));
        Assert.NotEmpty(page.FindAll(".official-document"));
        var body = BodyOf(context, HttpMethod.Post, "/api/v1/school-documents/issue");
        Assert.Equal("SchoolLeavingCertificate", body.GetProperty("documentType").GetString());
        Assert.Equal(501, body.GetProperty("studentId").GetInt64());
        // GetProperty throws if the key is missing, so staffId must be present in the body with an
        // explicit null.
        Assert.Equal(JsonValueKind.Null, body.GetProperty("staffId").ValueKind);
    }

    [Fact]
    public void Online_assessment_library_previews_a_draft_and_publishes_it()
    {
        // The session holds only the SuperAdmin role. The preview page gives 45 assessable marks,
        // which must appear in the paper header.
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["GET /api/v1/online-assessments"] = new[] { new OnlineAssessmentSummaryResponse(5, "Fractions quiz", "Mid Term", "Main Campus", "Grade 5", "A", "Mathematics", "Draft", null, null, 10, 20, 0, true) },
            ["/api/v1/online-assessments/5/preview-page"] = new OnlineAssessmentPreviewPageResponse(5, 4, 3, 5, null, 9, "Fractions quiz", "<p>Answer all.</p>", 40, 1, "Draft", 30, 45, [new OnlineAssessmentQuestionInput(1, "1/2 + 1/2?", null, null, null, 2, 0, 0, 1, [new OnlineAssessmentOptionInput(1, "1", true, 1)])]),
            ["POST /api/v1/online-assessments/5/publish"] = new OnlineAssessmentPublishResponse(5, 90, 11, "Published")
        }, "SuperAdmin");
        var page = context.Render<OnlineAssessments>();
        page.WaitForAssertion(() => Assert.Contains("Fractions quiz", page.Find(".oa-list article").TextContent));

        // The preview is opened through the button with this exact title text.
        page.Find(".oa-list button[title='View paper and answer key']").Click();
        page.WaitForAssertion(() => Assert.Contains(page.FindAll(".preview-toolbar button"), b => b.TextContent.Contains("Publish paper")));
        Assert.Contains("45 Assessable marks", page.Find(".paper-meta").TextContent);
        page.FindAll(".preview-toolbar button").First(b => b.TextContent.Contains("Publish paper")).Click();

        // Publishing closes the preview. The list route is then read a second time, which gives
        // two GETs on the exact list path.
        page.WaitForAssertion(() => Assert.Empty(page.FindAll(".paper-preview")));
        Assert.Contains(context.Handler.Requests, r => r.Method == HttpMethod.Post && r.Url.EndsWith("/api/v1/online-assessments/5/publish"));
        Assert.Equal(2, context.Handler.Requests.Count(r => r.Method == HttpMethod.Get && new Uri(r.Url).AbsolutePath == "/api/v1/online-assessments"));
    }

    [Fact]
    public void Online_assessment_workspace_shows_its_empty_library_when_the_server_answers_without_a_body()
    {
        // Every request gets a bodiless 401, and the page must still render its empty library
        // instead of failing.
        using var context = new ClientTestContext((_, _) => new HttpResponseMessage(HttpStatusCode.Unauthorized));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("School Admin", "Admin"), Web));

        var page = context.Render<OnlineAssessments>();

        page.WaitForAssertion(() => Assert.Contains("Create your first assessment", page.Find(".oa-empty").TextContent));
        // The terms and students requests are still made even though the library read failed.
        Assert.Contains(context.Handler.Requests, r => r.Url.Contains("/api/v1/exams/terms"));
        Assert.Contains(context.Handler.Requests, r => r.Url.Contains("/api/v1/student-admin/students"));
    }

    [Fact]
    public void Moderation_inbox_approves_the_pending_revision()
    {
        // Moderation 41 is pending for revision 2 of assessment 5.
        var pending = new AssessmentModerationResponse(41, 5, "Fractions quiz", 2, "Pending", "Sara Khan", new(2026, 10, 1, 9, 0, 0), null, null, null);
        using var context = SignedIn(new Dictionary<string, object>
        {
            ["/api/v1/online-assessments/intelligence"] = new OnlineAssessmentIntelligenceResponse([], [], [pending], [], [], [], []),
            ["/api/v1/online-assessments/analytics"] = new OnlineAssessmentAnalyticsResponse([], [], []),
            ["POST /api/v1/online-assessments/moderation/41/decision"] = pending with { Status = "Approved" }
        });
        // The moderation view is chosen through the query string, so navigation happens before the
        // page renders and reads it.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/online-assessments/intelligence?view=moderation");
        var page = context.Render<OnlineAssessmentIntelligence>();
        page.WaitForAssertion(() => Assert.Contains("Fractions quiz · revision 2", page.Find(".decision").TextContent));

        page.Find(".decision button.approve").Click();

        page.WaitForAssertion(() => Assert.Contains("Moderation decision recorded: Approved.", page.Find(".oai-message").TextContent));
        var body = BodyOf(context, HttpMethod.Post, "/api/v1/online-assessments/moderation/41/decision");
        // The approve button sends the decision as the string "Approved".
        Assert.Equal("Approved", body.GetProperty("decision").GetString());
    }
}
