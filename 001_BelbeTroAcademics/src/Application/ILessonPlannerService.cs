/*
 * Declares the asynchronous lesson-plan contract with two separate permission flags, canManageAll
 * and canReview. Read and duplicate calls pass both flags. Saving, submitting and deleting pass
 * only canManageAll, and reviewing passes only canReview. The curriculum-standard methods take no
 * caller identity.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Application;

/// <summary>Abstracts lesson-plan persistence, access validation, workflow, reviews, and standards.</summary>
public interface ILessonPlannerService
{
    Task<LessonPlanDashboardResponse> GetDashboardAsync(long userId, bool canManageAll, bool canReview, CancellationToken token);
    /// <summary>
    /// Status is filtered as a free string and the date range as two nullable DateTime bounds, next
    /// to an int take.
    /// </summary>
    Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetPlansAsync(
        long? campusId,
        long? gradeLevelId,
        long? subjectId,
        string? status,
        DateTime? fromDate,
        DateTime? toDate,
        int take,
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token);
    Task<LessonPlanDetailResponse> GetPlanAsync(
        long lessonPlanId,
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token);
    Task<LessonPlanSaveResponse> SavePlanAsync(
        SaveLessonPlanRequest request,
        long userId,
        bool canManageAll,
        CancellationToken token);
    /// <summary>
    /// A duplicate is addressed by the source plan id plus an int bumpDays argument.
    /// </summary>
    Task<LessonPlanSaveResponse> DuplicatePlanAsync(
        long lessonPlanId,
        int bumpDays,
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token);
    /// <summary>
    /// Submit, review and delete return a bare Task, so the outcome shows only through completion
    /// or a thrown exception.
    /// </summary>
    Task SubmitPlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token);
    Task ReviewPlanAsync(
        long lessonPlanId,
        ReviewLessonPlanRequest request,
        long userId,
        bool canReview,
        CancellationToken token);
    Task DeletePlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token);
    Task<IReadOnlyCollection<CurriculumStandardResponse>> GetStandardsAsync(
        long? subjectId,
        long? gradeLevelId,
        CancellationToken token);
    Task<CurriculumStandardResponse> CreateStandardAsync(
        CreateCurriculumStandardRequest request,
        CancellationToken token);
}
