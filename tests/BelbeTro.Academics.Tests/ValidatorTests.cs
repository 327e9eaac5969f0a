/*
 * Tests the input checks of the lesson planner, identity card, study material, school document,
 * assessment bank and exam management code. Services get a RecordingRepository, so a passing call
 * leaves one recorded call whose argument shows the trimmed or normalised request. Other code gets
 * NoDatabase, which throws InvalidOperationException on connecting. There, ArgumentException means
 * validation refused the input, and InvalidOperationException means the input passed and went on
 * to the database.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Tests;

/// <summary>
/// The checks each service or repository makes before any data is stored.
/// </summary>
public class ValidatorTests
{
    /// <summary>
    /// The plan has padded text and standard ids [3, 0, 3, 7], so the saved copy shows trimming and
    /// that the 0 and the repeated 3 are dropped, leaving [3, 7].
    /// </summary>
    private static SaveLessonPlanRequest LessonPlan(int durationMinutes, int hookMinutes = 5) => new(
        null, 1, 1, 1, null, 1, null, " CS-7 ", " Fractions ", new DateTime(2026, 3, 2), null, durationMinutes, " Students can add fractions. ",
        null, null, null, null, hookMinutes, null, 10, null, 10, null, 10, null, 5, null, null, null, [3, 0, 3, 7]);

    [Fact]
    public async Task Lesson_plans_are_checked_and_trimmed_and_returns_need_comments()
    {
        var service = new LessonPlannerService(RecordingRepository.Create<ILessonPlannerRepository>(out var repository));

        // A 4-minute lesson is refused, and so is a 241-minute hook; the second case keeps the
        // duration at 45 so that only the hook is out of range.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SavePlanAsync(LessonPlan(durationMinutes: 4), 1, false, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.SavePlanAsync(LessonPlan(45, hookMinutes: 241), 1, false, default));
        // Both review calls are refused: a "Return" whose comment is a single space, and a
        // lower-case "approve" with a null comment.
        await Assert.ThrowsAsync<ArgumentException>(() => service.ReviewPlanAsync(1, new ReviewLessonPlanRequest("Return", " "), 1, true, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.ReviewPlanAsync(1, new ReviewLessonPlanRequest("approve", null), 1, true, default));
        await service.SavePlanAsync(LessonPlan(45), 1, false, default);

        // Single proves that none of the four refused calls reached the repository.
        var saved = (SaveLessonPlanRequest)repository.Calls.Single().Args[0]!;
        Assert.Equal("Fractions", saved.Topic);
        Assert.Equal([3L, 7L], saved.StandardIds);
    }

    [Fact]
    public async Task Identity_card_templates_need_a_known_layout_and_a_six_digit_colour()
    {
        var service = new IdentityCardService(RecordingRepository.Create<IIdentityCardRepository>(out var repository));
        SaveIdentityCardTemplateRequest Template(string layout, string colour) =>
            new(null, " Main ", layout, colour, "", "", "", null, true, false, true, true, true, true, true, true);

        // An unknown layout and a three-digit colour are refused. "Modern" and "#147D64" pass and
        // are stored lower-cased, and the empty card title is replaced by "Student Identity Card".
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveTemplateAsync(Template("poster", "#147d64"), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveTemplateAsync(Template("modern", "#fff"), 1, default));
        await service.SaveTemplateAsync(Template("Modern", "#147D64"), 1, default);

        var saved = (SaveIdentityCardTemplateRequest)repository.Calls.Single().Args[0]!;
        Assert.Equal(("modern", "#147d64", "Student Identity Card"), (saved.LayoutKey, saved.AccentColor, saved.CardTitle));
    }

    [Fact]
    public async Task Study_materials_need_a_source_recipients_to_publish_and_an_allowed_file()
    {
        var service = new AcademicService(RecordingRepository.Create<IAcademicRepository>(out var repository));
        CreateStudyMaterialRequest Material(string? url, bool publish, StudyMaterialFileRequest? file) =>
            new(1, 1, 1, null, null, "Notes", "Document", url, null, publish, [], file);

        // The refused cases are no URL and no file, publishing with an empty recipient list, an
        // .exe file, and a PDF of 10 × 1024 × 1024 + 1 bytes. The upper-case NOTES.PDF is
        // accepted, so the extension check ignores case.
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateStudyMaterialAsync(Material(null, false, null), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateStudyMaterialAsync(Material("https://example.org", true, null), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateStudyMaterialAsync(Material(null, false, new("run.exe", "application/octet-stream", [1])), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.CreateStudyMaterialAsync(Material(null, false, new("big.pdf", "application/pdf", new byte[10 * 1024 * 1024 + 1])), 1, default));
        await service.CreateStudyMaterialAsync(Material(null, false, new("NOTES.PDF", "application/pdf", [1, 2])), 1, default);

        Assert.Equal(nameof(IAcademicRepository.CreateStudyMaterialAsync), repository.Calls.Single().Method);
    }

    [Fact]
    public async Task School_documents_check_type_person_and_dates()
    {
        var service = new AcademicService(RecordingRepository.Create<IAcademicRepository>(out var repository));
        var issued = new DateOnly(2026, 6, 1);
        IssueSchoolDocumentRequest Document(string type, long? studentId, DateOnly? leaving) =>
            new(type, studentId, null, issued, leaving, null, "Admission elsewhere", null, null, "A. Khan", "Principal");

        // The refused cases are a lower-case type name, a leaving certificate with no student, a
        // leaving date one day after the 1 June issue date, and an experience letter with both id
        // fields null.
        await Assert.ThrowsAsync<ArgumentException>(() => service.IssueSchoolDocumentAsync(Document("schoolleavingcertificate", 5, issued), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.IssueSchoolDocumentAsync(Document("SchoolLeavingCertificate", null, issued), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.IssueSchoolDocumentAsync(Document("SchoolLeavingCertificate", 5, issued.AddDays(1)), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.IssueSchoolDocumentAsync(Document("TeacherExperienceLetter", null, null), 1, default));
        await service.IssueSchoolDocumentAsync(Document("SchoolLeavingCertificate", 5, issued), 1, default);

        Assert.Single(repository.Calls);
    }

    [Fact]
    public async Task Bank_questions_need_exactly_one_correct_option_and_blueprints_must_match_their_targets()
    {
        var service = new OnlineAssessmentIntelligenceService(new NoDatabase());
        SaveAssessmentBankQuestionRequest Question(bool secondCorrect) => new(null, 1, null, "2 + 2?", null, "Arithmetic", null, "Easy", "Apply", 1, 0, 60,
            [new AssessmentBankOptionInput("4", true, 1), new AssessmentBankOptionInput("5", secondCorrect, 2)]);
        // The rules total 10 + 5 = 15 questions and 10 × 1 + 5 × 2 = 20 marks. A blueprint with
        // targets 15 and 20 passes, while 15 and 25 is refused.
        var rules = new[] { new AssessmentBlueprintRuleInput("Algebra", null, "Easy", "Apply", 10, 1, 1), new AssessmentBlueprintRuleInput("Geometry", null, "Hard", "Analyze", 5, 2, 2) };

        // Two correct options are refused, and exactly one correct option passes the checks.
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveBankQuestionAsync(Question(secondCorrect: true), 1, default));
        await Assert.ThrowsAsync<ArgumentException>(() => service.SaveBlueprintAsync(new SaveAssessmentBlueprintRequest("Term 1", 1, 1, 15, 25, rules), 1, default));
        // Valid input passes the checks and goes on to the database.
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SaveBankQuestionAsync(Question(secondCorrect: false), 1, default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => service.SaveBlueprintAsync(new SaveAssessmentBlueprintRequest("Term 1", 1, 1, 15, 20, rules), 1, default));
    }

    [Fact]
    public async Task Halls_are_limited_to_five_thousand_seats()
    {
        var repository = new ExamManagementRepository(new NoDatabase());

        // 50 × 101 = 5,050 is past the 5,000 named in the message and is refused. 50 × 100 gives
        // exactly 5,000 and passes, so a hall at the limit is allowed.
        var error = await Assert.ThrowsAsync<ArgumentException>(() => repository.CreateHallAsync(new SaveExamHallRequest(1, "H1", "Main hall", 50, 101, null), default));
        Assert.Contains("5,000", error.Message);
        // An update is checked too: a blank value where the create case has "H1" is refused, even
        // for a small 10 by 10 hall.
        await Assert.ThrowsAsync<ArgumentException>(() => repository.UpdateHallAsync(1, new SaveExamHallRequest(1, " ", "Main hall", 10, 10, null), default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => repository.CreateHallAsync(new SaveExamHallRequest(1, "H1", "Main hall", 50, 100, null), default));
    }

    [Fact]
    public async Task Schedules_need_a_positive_time_range_marks_and_weightage()
    {
        var repository = new ExamManagementRepository(new NoDatabase());
        CreateExamScheduleRequest Schedule(TimeOnly end, decimal weightage) => new(1, 1, 1, null, 1, null, "Maths", new DateOnly(2026, 3, 2), new TimeOnly(9, 0), end, 100, weightage);

        // A schedule that ends at its own 09:00 start is refused, and so is a weightage of 101. A
        // weightage of 100 with an 11:00 end passes, so 100 is within range.
        await Assert.ThrowsAsync<ArgumentException>(() => repository.CreateScheduleAsync(Schedule(new TimeOnly(9, 0), 50), default));
        await Assert.ThrowsAsync<ArgumentException>(() => repository.UpdateScheduleAsync(1, Schedule(new TimeOnly(11, 0), 101), default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => repository.UpdateScheduleAsync(1, Schedule(new TimeOnly(11, 0), 100), default));
    }

    [Fact]
    public async Task Datesheets_need_a_grade_valid_ranges_spacing_and_working_days()
    {
        var repository = new ExamManagementRepository(new NoDatabase());
        IntelligentDatesheetRequest Request(long gradeLevelId, int freeDays, int[] workingDays, DateOnly end) =>
            new(1, 1, gradeLevelId, [], new DateOnly(2026, 3, 2), end, new TimeOnly(9, 0), new TimeOnly(12, 0), freeDays, workingDays, []);
        var end = new DateOnly(2026, 3, 20);

        // The refused cases are grade 0, 31 free days, a working-day value of 7, an end date
        // before the 2 March start, and a publish scope whose second value is 0. Working days 1 to
        // 5 with one free day pass the checks.
        await Assert.ThrowsAsync<ArgumentException>(() => repository.PreviewIntelligentDatesheetAsync(Request(0, 1, [1], end), default));
        await Assert.ThrowsAsync<ArgumentException>(() => repository.PreviewIntelligentDatesheetAsync(Request(1, 31, [1], end), default));
        await Assert.ThrowsAsync<ArgumentException>(() => repository.GenerateIntelligentDatesheetAsync(Request(1, 1, [7], end), default));
        await Assert.ThrowsAsync<ArgumentException>(() => repository.GenerateIntelligentDatesheetAsync(Request(1, 1, [1], new DateOnly(2026, 3, 1)), default));
        await Assert.ThrowsAsync<ArgumentException>(() => repository.PublishDatesheetAsync(new DatesheetScopeRequest(1, 0, []), default));
        await Assert.ThrowsAsync<InvalidOperationException>(() => repository.PreviewIntelligentDatesheetAsync(Request(1, 1, [1, 2, 3, 4, 5], end), default));
    }
}
