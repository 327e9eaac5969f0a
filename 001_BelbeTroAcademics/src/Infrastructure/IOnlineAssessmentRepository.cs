/*
 * Declares async access to online assessments in two groups. Authoring members take the caller's
 * id and an all flag. Student runtime members take only the caller's id, so no broader access flag
 * reaches them. Results and analytics go back to the all flag.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Infrastructure;

public interface IOnlineAssessmentRepository
{
    Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetAssessmentsAsync(long userId, bool all, CancellationToken token);
    Task<OnlineAssessmentDetailResponse> GetAssessmentAsync(long id, long userId, bool all, CancellationToken token);
    /// <summary>
    /// Preview is served a page at a time, with page and pageSize supplied by the caller.
    /// </summary>
    Task<OnlineAssessmentPreviewPageResponse> GetAssessmentPreviewPageAsync(long id, int page, int pageSize, long userId, bool all, CancellationToken token);
    Task<OnlineAssessmentSaveResponse> SaveAssessmentAsync(SaveOnlineAssessmentRequest request, long userId, bool all, CancellationToken token);
    Task<OnlineAssessmentPublishResponse> PublishAssessmentAsync(long id, long userId, bool all, CancellationToken token);

    // student runtime
    Task<OnlineAssessmentAttemptResponse> StartAttemptAsync(long id, long userId, CancellationToken token);
    /// <summary>
    /// Reads the current question by assessment id rather than by attempt id.
    /// </summary>
    Task<OnlineAssessmentQuestionResponse> GetCurrentQuestionAsync(long id, long userId, CancellationToken token);
    /// <summary>
    /// Unlike the other runtime members, an answer is addressed by attempt id and question id
    /// instead of the assessment id.
    /// </summary>
    Task<OnlineAssessmentAnswerResponse> SubmitAnswerAsync(long attemptId, long questionId, SubmitOnlineAssessmentAnswerRequest request, long userId, CancellationToken token);
    /// <summary>
    /// Submitting the attempt and reading a result both return OnlineAssessmentResultResponse.
    /// </summary>
    Task<OnlineAssessmentResultResponse> SubmitAttemptAsync(long id, long userId, CancellationToken token);
    Task<OnlineAssessmentResultResponse> GetResultAsync(long id, long userId, bool all, CancellationToken token);
    /// <summary>
    /// Analytics take no assessment id, only the caller's id and the all flag.
    /// </summary>
    Task<OnlineAssessmentAnalyticsResponse> GetAnalyticsAsync(long userId, bool all, CancellationToken token);
}
