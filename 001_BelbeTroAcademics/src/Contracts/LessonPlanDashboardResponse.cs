/*
 * Immutable dashboard payload: five integer counts plus a read-only collection of summary records.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record LessonPlanDashboardResponse(
    int DraftCount,
    int SubmittedCount,
    int ApprovedCount,
    int ReturnedCount,
    int UpcomingThisWeek,
    IReadOnlyCollection<LessonPlanSummaryResponse> Recent);
