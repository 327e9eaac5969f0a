/*
 * Declares async access to lesson plans and curriculum standards. Plan members carry the caller's
 * id together with canManageAll and canReview flags, so the caller decides each permission before
 * calling. Plans move through save, submit, review and delete, and can also be duplicated.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Infrastructure;

public interface ILessonPlannerRepository
{
    Task<LessonPlanDashboardResponse> GetDashboardAsync(long userId, bool canManageAll, bool canReview, CancellationToken token);
    /// <summary>
    /// Every filter is nullable, including status as a string and the date range bounds.
    /// </summary>
    Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetPlansAsync(long? campusId, long? gradeLevelId, long? subjectId, string? status, DateTime? fromDate, DateTime? toDate, int take, long userId, bool canManageAll, bool canReview, CancellationToken token);
    Task<LessonPlanDetailResponse> GetPlanAsync(long lessonPlanId, long userId, bool canManageAll, bool canReview, CancellationToken token);
    Task<LessonPlanSaveResponse> SavePlanAsync(SaveLessonPlanRequest request, long userId, bool canManageAll, CancellationToken token);
    /// <summary>
    /// bumpDays is an int passed with the source plan id.
    /// </summary>
    Task<LessonPlanSaveResponse> DuplicatePlanAsync(long lessonPlanId, int bumpDays, long userId, bool canManageAll, bool canReview, CancellationToken token);
    /// <summary>
    /// Submitting and deleting take only canManageAll, and saving does too, while reviewing takes
    /// only canReview.
    /// </summary>
    Task SubmitPlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token);
    /// <summary>
    /// The review action is passed as free text, and comments may be null.
    /// </summary>
    Task ReviewPlanAsync(long lessonPlanId, string action, string? comments, long userId, bool canReview, CancellationToken token);
    Task DeletePlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token);

    /// <summary>
    /// Standards take no caller arguments and both filters are optional.
    /// </summary>
    Task<IReadOnlyCollection<CurriculumStandardResponse>> GetStandardsAsync(long? subjectId, long? gradeLevelId, CancellationToken token);
    Task<CurriculumStandardResponse> CreateStandardAsync(CreateCurriculumStandardRequest request, CancellationToken token);
}
