/*
 * Declares the asynchronous contract for authoring, previewing and publishing online assessments
 * and for students taking them. Authoring, analytics and result calls pass canManageAll with the
 * user id. The attempt flow of starting, reading the current question, and submitting answers and
 * the attempt passes only the user id.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Application;

/// <summary>Abstracts Academics-owned online-assessment persistence and student-result access.</summary>
public interface IOnlineAssessmentService
{
    Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetAssessmentsAsync(
        long userId,
        bool canManageAll,
        CancellationToken token);

    Task<OnlineAssessmentDetailResponse> GetAssessmentAsync(
        long assessmentId,
        long userId,
        bool canManageAll,
        CancellationToken token);

    /// <summary>
    /// Preview is paged by caller-supplied int page and pageSize values; the contract sets no range
    /// for them.
    /// </summary>
    Task<OnlineAssessmentPreviewPageResponse> GetAssessmentPreviewPageAsync(
        long assessmentId,
        int page,
        int pageSize,
        long userId,
        bool canManageAll,
        CancellationToken token);

    Task<OnlineAssessmentSaveResponse> SaveAssessmentAsync(
        SaveOnlineAssessmentRequest request,
        long userId,
        bool canManageAll,
        CancellationToken token);

    Task<OnlineAssessmentPublishResponse> PublishAssessmentAsync(
        long assessmentId,
        long userId,
        bool canManageAll,
        CancellationToken token);

    /// <summary>
    /// Starting is keyed by assessment id, while the later attempt calls are keyed by the attempt
    /// id.
    /// </summary>
    Task<OnlineAssessmentAttemptResponse> StartAttemptAsync(
        long assessmentId,
        long userId,
        CancellationToken token);

    Task<OnlineAssessmentQuestionResponse> GetCurrentQuestionAsync(
        long attemptId,
        long userId,
        CancellationToken token);

    /// <summary>
    /// An answer names both the attempt and the attempt question it answers.
    /// </summary>
    Task<OnlineAssessmentAnswerResponse> SubmitAnswerAsync(
        long attemptId,
        long attemptQuestionId,
        SubmitOnlineAssessmentAnswerRequest request,
        long userId,
        CancellationToken token);

    Task<OnlineAssessmentResultResponse> SubmitAttemptAsync(
        long attemptId,
        long userId,
        CancellationToken token);

    /// <summary>
    /// Unlike SubmitAttemptAsync, this read may return null, so callers must handle a missing
    /// result.
    /// </summary>
    Task<OnlineAssessmentResultResponse?> GetResultAsync(
        long attemptId,
        long userId,
        bool canManageAll,
        CancellationToken token);

    Task<OnlineAssessmentAnalyticsResponse> GetAnalyticsAsync(
        long userId,
        bool canManageAll,
        CancellationToken token);
}
