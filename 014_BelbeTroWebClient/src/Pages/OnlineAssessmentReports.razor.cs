/*
 * Code-behind for a Blazor page that loads online assessment analytics once after the first
 * render, then builds one of four tabular reports from that data. The assessment, subject and
 * status selections filter papers, attempts and questions before each report turns rows into
 * invariant-culture strings. The finished grid is kept in `result`, which printing and export
 * read, so `RunReport` must run before export has anything to write.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class OnlineAssessmentReports
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Stays true until the first-render load finishes, whether or not analytics was fetched.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Any key not matched in `RunReport`, including this default, produces the paper register.
    /// </summary>
    private string reportKey = "paper-register";
    /// <summary>
    /// Zero means no assessment filter; `subjectId` below uses the same rule.
    /// </summary>
    private long assessmentId;
    private long subjectId;
    /// <summary>
    /// Empty or whitespace means no status filter.
    /// </summary>
    private string status = string.Empty;
    private OnlineAssessmentAnalyticsResponse? analytics;
    private ReportResult? result;

    /// <summary>
    /// Re-evaluated on each read; with no session, null roles and permissions are passed to the
    /// access check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/online-assessments", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    private string RunBy => ApiClient.Session?.DisplayName ?? "BelbeTros365 User";
    private IReadOnlyCollection<OnlineAssessmentAnalyticsPaperResponse> Papers => analytics?.Papers ?? [];
    /// <summary>
    /// An id not found among the loaded papers falls back to the generic label rather than failing.
    /// </summary>
    private string SelectedAssessment => assessmentId == 0 ? "All assessments" : Papers.FirstOrDefault(x => x.AssessmentId == assessmentId)?.Title ?? "Selected assessment";
    private string SelectedSubject => subjectId == 0 ? "All subjects" : Papers.FirstOrDefault(x => x.SubjectId == subjectId)?.SubjectName ?? "Selected subject";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs once; later renders return immediately.
        if (!firstRender) return;
        await ApiClient.InitializeAsync();
        // When the user is unauthenticated or lacks access, `analytics` stays null and every
        // report yields zero rows.
        if (ApiClient.IsAuthenticated && HasAccess) analytics = await ApiClient.GetOnlineAssessmentAnalyticsAsync();
        loading = false;
        // Needed because field changes made after a render are not shown until another render is
        // requested.
        StateHasChanged();
    }

    private void RunReport() => result = reportKey switch
    {
        "student-results" => StudentResults(),
        "incomplete-attempts" => IncompleteAttempts(),
        "question-performance" => QuestionPerformance(),
        _ => PaperRegister(),
    };

    private bool MatchPaper(OnlineAssessmentAnalyticsPaperResponse row) =>
        (assessmentId == 0 || row.AssessmentId == assessmentId)
        && (subjectId == 0 || row.SubjectId == subjectId)
        && (string.IsNullOrWhiteSpace(status) || row.Status == status);

    /// <summary>
    /// Attempts carry no subject id, so the subject filter keeps an attempt only when some loaded
    /// paper has the same assessment id and the chosen subject.
    /// </summary>
    private bool MatchAttempt(OnlineAssessmentAnalyticsAttemptResponse row)
    {
        if (assessmentId != 0 && row.AssessmentId != assessmentId) return false;
        if (subjectId != 0 && !Papers.Any(x => x.AssessmentId == row.AssessmentId && x.SubjectId == subjectId)) return false;
        return string.IsNullOrWhiteSpace(status) || row.Status == status;
    }

    /// <summary>
    /// Unlike papers and attempts, questions ignore the status filter.
    /// </summary>
    private bool MatchQuestion(OnlineAssessmentAnalyticsQuestionResponse row) =>
        (assessmentId == 0 || row.AssessmentId == assessmentId)
        && (subjectId == 0 || Papers.Any(x => x.AssessmentId == row.AssessmentId && x.SubjectId == subjectId));

    /// <summary>
    /// Pass rate is passed over submitted, e.g. 9 of 12 gives 75%; zero submitted shows 0% instead
    /// of dividing by zero. Zero assigned students shows as "Whole class".
    /// </summary>
    private ReportResult PaperRegister() => R("Assessment Paper Register", "Paper setup, publishing state, participation, and outcome summary.",
        ["Assessment", "Term", "Campus", "Grade / Section", "Subject", "Teacher", "Status", "Questions", "Marks", "Assigned", "Attempts", "Average", "Pass Rate"],
        Papers.Where(MatchPaper).Select(x => (IReadOnlyList<string>)Values(x.Title, x.TermName, x.CampusName, x.GradeName + " " + x.SectionName, x.SubjectName, x.TeacherName,
            x.Status, x.QuestionCount, x.MaximumMarks.ToString("0.##"), x.AssignedStudents == 0 ? "Whole class" : x.AssignedStudents, x.AttemptCount,
            $"{x.AveragePercentage:0.#}%", $"{(x.SubmittedCount == 0 ? 0 : x.PassedCount * 100m / x.SubmittedCount):0.#}%")));

    /// <summary>
    /// Only attempts with status "Submitted"; a null or false `Passed` both show "Needs support".
    /// </summary>
    private ReportResult StudentResults() => R("Student Result Register", "Submitted scores, accuracy, and pass outcomes by learner.",
        ["Student Code", "Student", "Assessment", "Subject", "Grade / Section", "Attempt", "Submitted", "Score", "Percentage", "Correct", "Result"],
        (analytics?.Attempts ?? []).Where(x => x.Status == "Submitted").Where(MatchAttempt).Select(x => (IReadOnlyList<string>)Values(x.StudentCode, x.StudentName, x.AssessmentTitle, x.SubjectName,
            $"{x.GradeName} {x.SectionName}", x.AttemptNumber, x.SubmittedAt?.ToString("dd MMM yyyy HH:mm") ?? "-", $"{x.Score:0.##} / {x.MaximumScore:0.##}",
            $"{x.Percentage:0.#}%", x.CorrectAnswers, x.Passed == true ? "Pass" : "Needs support")));

    /// <summary>
    /// Takes every attempt whose status is anything other than "Submitted", the complement of the
    /// student register.
    /// </summary>
    private ReportResult IncompleteAttempts() => R("Incomplete Attempt Control", "In-progress or expired attempts requiring teacher follow-up.",
        ["Student Code", "Student", "Assessment", "Subject", "Started", "Status", "Answered", "Maximum Score"],
        (analytics?.Attempts ?? []).Where(x => x.Status != "Submitted").Where(MatchAttempt).Select(x => (IReadOnlyList<string>)Values(x.StudentCode, x.StudentName,
            x.AssessmentTitle, x.SubjectName, x.StartedAt.ToString("dd MMM yyyy HH:mm"), x.Status, x.AnsweredQuestions, x.MaximumScore.ToString("0.##"))));

    /// <summary>
    /// Success rate divides correct by attempts, not by answered, e.g. 3 correct of 4 attempts
    /// gives 75%. The stem is shown as plain text.
    /// </summary>
    private ReportResult QuestionPerformance() => R("Question Performance Analysis", "Success rate, response time, and marks evidence for each question.",
        ["Assessment", "Subject", "Question", "Topic", "Difficulty", "Marks", "Attempts", "Answered", "Correct", "Success Rate", "Average Seconds", "Average Marks"],
        (analytics?.Questions ?? []).Where(MatchQuestion).Select(x => (IReadOnlyList<string>)Values(x.AssessmentTitle, x.SubjectName, $"Q{x.SortOrder}: {PlainText(x.StemHtml)}",
            x.Topic ?? "Unclassified", x.Difficulty, x.Marks.ToString("0.##"), x.AttemptCount, x.AnsweredCount, x.CorrectCount,
            $"{(x.AttemptCount == 0 ? 0 : x.CorrectCount * 100m / x.AttemptCount):0.#}%", x.AverageSeconds.ToString("0.#"), x.AverageMarks.ToString("0.##"))));

    private static ReportResult R(string title, string description, IReadOnlyList<string> columns, IEnumerable<IReadOnlyList<string>> rows) =>
        new(title, description, columns, rows.ToArray(), DateTime.Now);

    /// <summary>
    /// Invariant culture keeps decimal points as '.'; a null value becomes an empty cell.
    /// </summary>
    private static IReadOnlyList<string> Values(params object?[] values) => values.Select(x => Convert.ToString(x, CultureInfo.InvariantCulture) ?? string.Empty).ToArray();
    /// <summary>
    /// Tags become spaces so words on either side do not merge; entities are decoded after
    /// stripping.
    /// </summary>
    private static string PlainText(string html) => System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(html, "<[^>]+>", " ")).Trim();
    private async Task PrintAsync() => await JS.InvokeVoidAsync("print");

    private async Task ExportAsync()
    {
        // Nothing is exported until a report has been run.
        if (result is null) return;
        var html = new System.Text.StringBuilder("<html><head><meta charset='utf-8'></head><body><h1>").Append(E(result.Title)).Append("</h1><table border='1'><tr>");
        foreach (var column in result.Columns) html.Append("<th>").Append(E(column)).Append("</th>");
        html.Append("</tr>");
        foreach (var row in result.Rows) { html.Append("<tr>"); foreach (var cell in row) html.Append("<td>").Append(E(cell)).Append("</td>"); html.Append("</tr>"); }
        html.Append("</table></body></html>");
        // The body is an HTML table sent with an Excel MIME type and `.xls` name, passed to
        // JavaScript as base64 of its UTF-8 bytes.
        await JS.InvokeVoidAsync("belbeTroFiles.download", $"online-assessment-{reportKey}-{DateTime.Now:yyyyMMdd-HHmm}.xls", "application/vnd.ms-excel", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(html.ToString())));
    }

    private static string E(string value) => System.Net.WebUtility.HtmlEncode(value);
    private sealed record ReportResult(string Title, string Description, IReadOnlyList<string> Columns, IReadOnlyList<IReadOnlyList<string>> Rows, DateTime RunAt);
}
