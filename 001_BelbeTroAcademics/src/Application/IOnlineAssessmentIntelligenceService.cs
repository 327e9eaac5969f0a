/*
 * Declares the asynchronous contract for assessment question banks, blueprints and generation from
 * them, moderation, remediation and scheduled notifications. Methods that act on an existing
 * assessment or attempt pass an all flag with the user id. Saving bank questions and blueprints,
 * generating, and deciding moderation pass the user id alone.
 */
namespace BelbeTro.Academics.Application;

using BelbeTro.Academics.Contracts;

/// <summary>Orchestrates question banks, blueprint generation, review evidence, and post-attempt learning artifacts.</summary>
public interface IOnlineAssessmentIntelligenceService
{
    Task<OnlineAssessmentIntelligenceResponse> GetAsync(long userId, bool all, CancellationToken token);
    Task<AssessmentBankQuestionResponse> SaveBankQuestionAsync(SaveAssessmentBankQuestionRequest request, long userId, CancellationToken token);
    Task<AssessmentBlueprintResponse> SaveBlueprintAsync(SaveAssessmentBlueprintRequest request, long userId, CancellationToken token);
    Task<BlueprintGenerationResponse> GenerateAssessmentAsync(GenerateBlueprintAssessmentRequest request, long userId, CancellationToken token);
    Task<AssessmentModerationResponse> SubmitModerationAsync(long assessmentId, SubmitAssessmentModerationRequest request, long userId, bool all, CancellationToken token);
    /// <summary>
    /// Moderation is submitted against an assessment id but decided against a revision id.
    /// </summary>
    Task<AssessmentModerationResponse> DecideModerationAsync(long revisionId, DecideAssessmentModerationRequest request, long userId, CancellationToken token);
    /// <summary>
    /// Remediation is generated per attempt and returns a collection.
    /// </summary>
    Task<IReadOnlyCollection<AssessmentRemediationResponse>> GenerateRemediationAsync(long attemptId, GenerateAssessmentRemediationRequest request, long userId, bool all, CancellationToken token);
    Task<AssessmentNotificationResponse> ScheduleNotificationAsync(long assessmentId, ScheduleAssessmentNotificationRequest request, long userId, bool all, CancellationToken token);
}
