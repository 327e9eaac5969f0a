/*
 * Checks online assessment definitions and answer submissions, and sanitizes author-supplied HTML
 * before saving. SaveAssessmentAsync validates the assessment-level settings, then runs each
 * question through SanitizeQuestion. That method validates the question's limits and options and
 * cleans its stem, explanation and option HTML through Clean. Every Clean call shares one static
 * HtmlSanitizer built by CreateSanitizer. The remaining operations forward their arguments to the
 * repository unchanged.
 */
using Ganss.Xss;
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Application;

public sealed class OnlineAssessmentService : IOnlineAssessmentService
{
    /// <summary>
    /// Created once when the type is initialized and reused for every Clean call.
    /// </summary>
    private static readonly HtmlSanitizer Sanitizer = CreateSanitizer();
    private readonly IOnlineAssessmentRepository _repository;
    public OnlineAssessmentService(IOnlineAssessmentRepository repository) => _repository = repository;

    /// <summary>
    /// These calls add no checks; userId and the all flag go to the repository as given.
    /// </summary>
    public Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetAssessmentsAsync(long userId, bool all, CancellationToken token) => _repository.GetAssessmentsAsync(userId, all, token);
    public Task<OnlineAssessmentDetailResponse> GetAssessmentAsync(long id, long userId, bool all, CancellationToken token) => _repository.GetAssessmentAsync(id, userId, all, token);
    public Task<OnlineAssessmentPreviewPageResponse> GetAssessmentPreviewPageAsync(long id, int page, int pageSize, long userId, bool all, CancellationToken token) => _repository.GetAssessmentPreviewPageAsync(id, page, pageSize, userId, all, token);
    public Task<OnlineAssessmentPublishResponse> PublishAssessmentAsync(long id, long userId, bool all, CancellationToken token) => _repository.PublishAssessmentAsync(id, userId, all, token);
    public Task<OnlineAssessmentAttemptResponse> StartAttemptAsync(long id, long userId, CancellationToken token) => _repository.StartAttemptAsync(id, userId, token);
    public Task<OnlineAssessmentQuestionResponse> GetCurrentQuestionAsync(long id, long userId, CancellationToken token) => _repository.GetCurrentQuestionAsync(id, userId, token);
    public Task<OnlineAssessmentResultResponse> SubmitAttemptAsync(long id, long userId, CancellationToken token) => _repository.SubmitAttemptAsync(id, userId, token);
    public Task<OnlineAssessmentResultResponse> GetResultAsync(long id, long userId, bool all, CancellationToken token) => _repository.GetResultAsync(id, userId, all, token);
    public Task<OnlineAssessmentAnalyticsResponse> GetAnalyticsAsync(long userId, bool all, CancellationToken token) => _repository.GetAnalyticsAsync(userId, all, token);
    public Task<OnlineAssessmentAnswerResponse> SubmitAnswerAsync(long attemptId, long questionId, SubmitOnlineAssessmentAnswerRequest request, long userId, CancellationToken token)
    {
        // Only a positive option id is required here. The attempt and question ids are passed on
        // unchecked.
        if (request.OptionId <= 0) throw new ArgumentException("Select an answer option.");
        return _repository.SubmitAnswerAsync(attemptId, questionId, request, userId, token);
    }

    public Task<OnlineAssessmentSaveResponse> SaveAssessmentAsync(SaveOnlineAssessmentRequest request, long userId, bool all, CancellationToken token)
    {
        if (request.ExamTermId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || request.SubjectId <= 0 || string.IsNullOrWhiteSpace(request.Title))
            throw new ArgumentException("Term, campus, grade, subject, and title are required.");
        // Either bound may be null, which skips the comparison. Equal opening and closing times
        // are rejected.
        if (request.AvailableFrom is not null && request.AvailableUntil is not null && request.AvailableUntil <= request.AvailableFrom)
            throw new ArgumentException("Closing time must be after opening time.");
        // The PassPercentage range 0–100 and the MaxAttempts range 1–10 are inclusive, and at
        // least one question is needed.
        if (request.PassPercentage is < 0 or > 100 || request.MaxAttempts is < 1 or > 10 || request.Questions.Count == 0)
            throw new ArgumentException("Assessment settings or questions are invalid.");
        // An empty student list passes. Any id of zero or less, or any repeated id, fails.
        if (request.StudentIds.Any(id => id <= 0) || request.StudentIds.Distinct().Count() != request.StudentIds.Count)
            throw new ArgumentException("Selected students must be unique and valid.");
        var orders = request.Questions.Select(q => q.SortOrder).ToArray();
        // Sort orders must be positive and distinct but need not be contiguous: [1, 3, 7] passes,
        // while [1, 1] or [0, 2] fails.
        if (orders.Any(x => x <= 0) || orders.Distinct().Count() != orders.Length)
            throw new ArgumentException("Question order must be unique.");
        // Questions are numbered from 1 by list position, not by SortOrder, for error messages.
        // The first invalid question throws and stops the save.
        var sanitizedQuestions = request.Questions.Select((question, index) => SanitizeQuestion(question, index + 1)).ToArray();
        return _repository.SaveAssessmentAsync(request with { Title = request.Title.Trim(), InstructionsHtml = Clean(request.InstructionsHtml), Questions = sanitizedQuestions }, userId, all, token);
    }

    private static OnlineAssessmentQuestionInput SanitizeQuestion(OnlineAssessmentQuestionInput question, int questionNumber)
    {
        // A stem that is blank, or that sanitizes to nothing, counts as missing.
        var stem = Clean(question.StemHtml) ?? throw new ArgumentException($"Question {questionNumber} has no question content.");
        if (question.TimeLimitSeconds is < 10 or > 3600)
            throw new ArgumentException($"Question {questionNumber} must have a time limit between 10 and 3,600 seconds.");
        // Negative marks may equal the marks but not exceed them. With Marks 2, NegativeMarks 2
        // passes and 3 fails.
        if (question.Marks <= 0 || question.NegativeMarks < 0 || question.NegativeMarks > question.Marks)
            throw new ArgumentException($"Question {questionNumber} has invalid marks or negative marks.");
        if (question.Difficulty is not ("Easy" or "Medium" or "Hard"))
            throw new ArgumentException($"Question {questionNumber} must have Easy, Medium, or Hard difficulty.");

        if (question.Options.Count is < 2 or > 10) throw new ArgumentException($"Question {questionNumber} must contain 2 to 10 options.");
        // Zero or one option may be marked correct; this check only rejects two or more.
        if (question.Options.Count(x => x.IsCorrect) > 1) throw new ArgumentException($"Question {questionNumber} has more than one correct answer.");
        var orders = question.Options.Select(x => x.SortOrder).ToArray();
        if (orders.Any(x => x <= 0) || orders.Distinct().Count() != orders.Length) throw new ArgumentException($"Question {questionNumber} has invalid or duplicate option ordering.");
        var options = question.Options.Select((option, index) => option with
        {
            ContentHtml = Clean(option.ContentHtml) ?? throw new ArgumentException($"Question {questionNumber}, option {index + 1} is empty.")
        }).ToArray();
        return question with { StemHtml = stem, ExplanationHtml = Clean(question.ExplanationHtml), Topic = string.IsNullOrWhiteSpace(question.Topic) ? null : question.Topic.Trim(), Options = options };
    }

    /// <summary>
    /// Returns null both for blank input and for HTML whose sanitized, trimmed form is empty, so
    /// callers treat both as absent.
    /// </summary>
    private static string? Clean(string? html)
    {
        if (string.IsNullOrWhiteSpace(html)) return null;
        var cleaned = Sanitizer.Sanitize(html).Trim();
        return cleaned.Length == 0 ? null : cleaned;
    }

    private static HtmlSanitizer CreateSanitizer()
    {
        var sanitizer = new HtmlSanitizer();
        // Adds these attributes to the sanitizer's default allow-list, so CSS classes, data-latex
        // values and table cell spans survive in saved HTML.
        sanitizer.AllowedAttributes.UnionWith(["class", "data-latex", "colspan", "rowspan"]);
        return sanitizer;
    }
}
