/*
 * Guards the lesson planner's filters and write paths before they reach the repository. Lists get
 * a capped size and a checked status, duplication gets a bounded day shift, reviews need a known
 * action, and saved plans and curriculum standards are validated and trimmed. Read, submit and
 * delete calls pass through unchanged, with the caller's user id and permission flags forwarded as
 * given.
 */
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Application;

public sealed class LessonPlannerService : ILessonPlannerService
{
    private readonly ILessonPlannerRepository _repository;
    public LessonPlannerService(ILessonPlannerRepository repository) => _repository = repository;

    public Task<LessonPlanDashboardResponse> GetDashboardAsync(long userId, bool canManageAll, bool canReview, CancellationToken token)
        => _repository.GetDashboardAsync(userId, canManageAll, canReview, token);

    public Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetPlansAsync(long? campusId, long? gradeLevelId, long? subjectId, string? status, DateTime? fromDate, DateTime? toDate, int take, long userId, bool canManageAll, bool canReview, CancellationToken token)
        => _repository.GetPlansAsync(campusId, gradeLevelId, subjectId, NormalizeStatus(status), fromDate, toDate, take <= 0 ? 50 : Math.Min(take, 200), userId, canManageAll, canReview, token);

    public Task<LessonPlanDetailResponse> GetPlanAsync(long lessonPlanId, long userId, bool canManageAll, bool canReview, CancellationToken token)
        => _repository.GetPlanAsync(lessonPlanId, userId, canManageAll, canReview, token);

    public Task<LessonPlanSaveResponse> DuplicatePlanAsync(long lessonPlanId, int bumpDays, long userId, bool canManageAll, bool canReview, CancellationToken token)
        => _repository.DuplicatePlanAsync(lessonPlanId, Math.Clamp(bumpDays, 0, 365), userId, canManageAll, canReview, token);

    public Task SubmitPlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token)
        => _repository.SubmitPlanAsync(lessonPlanId, userId, canManageAll, token);

    public Task DeletePlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token)
        => _repository.DeletePlanAsync(lessonPlanId, userId, canManageAll, token);

    public Task<IReadOnlyCollection<CurriculumStandardResponse>> GetStandardsAsync(long? subjectId, long? gradeLevelId, CancellationToken token)
        => _repository.GetStandardsAsync(subjectId, gradeLevelId, token);

    public Task ReviewPlanAsync(long lessonPlanId, ReviewLessonPlanRequest request, long userId, bool canReview, CancellationToken token)
    {
        // The action is trimmed but compared case-sensitively, so " Approve " is accepted and
        // "approve" is rejected. A null action becomes empty and fails the check.
        var action = request.Action?.Trim() ?? string.Empty;
        if (action is not ("Approve" or "Return")) throw new ArgumentException("Review action must be Approve or Return.");
        // Comments are mandatory only for Return. For Approve, a blank comment is sent as null.
        if (action == "Return" && string.IsNullOrWhiteSpace(request.Comments)) throw new ArgumentException("Return comments are required so the teacher knows what to change.");
        return _repository.ReviewPlanAsync(lessonPlanId, action, Trim(request.Comments), userId, canReview, token);
    }

    public Task<CurriculumStandardResponse> CreateStandardAsync(CreateCurriculumStandardRequest request, CancellationToken token)
    {
        // All three fields must contain non-whitespace text. Description is optional and is sent
        // as null when blank.
        if (string.IsNullOrWhiteSpace(request.Framework) || string.IsNullOrWhiteSpace(request.Code) || string.IsNullOrWhiteSpace(request.Title))
            throw new ArgumentException("Framework, code, and title are required.");
        return _repository.CreateStandardAsync(request with
        {
            Framework = request.Framework.Trim(),
            Code = request.Code.Trim(),
            Title = request.Title.Trim(),
            Description = Trim(request.Description)
        }, token);
    }

    public Task<LessonPlanSaveResponse> SavePlanAsync(SaveLessonPlanRequest request, long userId, bool canManageAll, CancellationToken token)
    {
        // Zero or negative ids for any of the four keys are rejected.
        if (request.AcademicYearId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || request.SubjectId <= 0)
            throw new ArgumentException("Academic year, campus, grade, and subject are required.");
        if (string.IsNullOrWhiteSpace(request.Topic)) throw new ArgumentException("Topic is required.");
        // Compares against the default value of the date's type, which an unset field carries.
        if (request.LessonDate == default) throw new ArgumentException("Lesson date is required.");
        // The bounds are inclusive: 5 and 480 are accepted, 4 and 481 are not.
        if (request.DurationMinutes is < 5 or > 480) throw new ArgumentException("Duration must be between 5 and 480 minutes.");
        if (string.IsNullOrWhiteSpace(request.Objectives)) throw new ArgumentException("Write at least one measurable objective using an action verb such as describe, solve, or list.");
        // Each phase is checked separately against 0–240 minutes. The method does not compare
        // their total with DurationMinutes.
        ValidateMinutes(request.HookMinutes, "Hook");
        ValidateMinutes(request.DirectInstructionMinutes, "Direct instruction");
        ValidateMinutes(request.GuidedPracticeMinutes, "Guided practice");
        ValidateMinutes(request.IndependentPracticeMinutes, "Independent practice");
        ValidateMinutes(request.ClosureMinutes, "Closure");
        // A null list becomes empty, non-positive ids are dropped and repeats are removed, so [3,
        // 0, 3, -1, 7] becomes [3, 7].
        var standardIds = (request.StandardIds ?? Array.Empty<long>()).Where(id => id > 0).Distinct().ToArray();
        // Required text is trimmed, optional text collapses to null when blank, and the cleaned id
        // list replaces the original one.
        return _repository.SavePlanAsync(request with
        {
            Topic = request.Topic.Trim(),
            CourseCode = Trim(request.CourseCode),
            PeriodLabel = Trim(request.PeriodLabel),
            Objectives = request.Objectives.Trim(),
            Materials = Trim(request.Materials),
            ResourceLinks = Trim(request.ResourceLinks),
            StandardsNotes = Trim(request.StandardsNotes),
            Hook = Trim(request.Hook),
            DirectInstruction = Trim(request.DirectInstruction),
            GuidedPractice = Trim(request.GuidedPractice),
            IndependentPractice = Trim(request.IndependentPractice),
            Closure = Trim(request.Closure),
            Assessment = Trim(request.Assessment),
            Differentiation = Trim(request.Differentiation),
            Reflection = Trim(request.Reflection),
            StandardIds = standardIds
        }, userId, canManageAll, token);
    }

    private static void ValidateMinutes(int minutes, string label)
    {
        // The range is inclusive, and the label names the phase in the error message.
        if (minutes is < 0 or > 240) throw new ArgumentException($"{label} minutes must be between 0 and 240.");
    }

    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Returns null for a blank filter, so no status restriction is passed on. Otherwise the
    /// trimmed value must exactly match one of the four statuses, case included.
    /// </summary>
    private static string? NormalizeStatus(string? status)
    {
        if (string.IsNullOrWhiteSpace(status)) return null;
        var normalized = status.Trim();
        if (normalized is not ("Draft" or "Submitted" or "Approved" or "Returned")) throw new ArgumentException("Status filter is invalid.");
        return normalized;
    }
}
