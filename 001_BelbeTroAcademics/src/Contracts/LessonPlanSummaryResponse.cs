/*
 * Immutable record pairing a lesson plan's display fields (topic, names, date, duration, status
 * text) with four Can* flags; grade, section and period names may be null.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record LessonPlanSummaryResponse(
    long LessonPlanId,
    string Topic,
    string SubjectName,
    string? GradeName,
    string? SectionName,
    string TeacherName,
    DateTime LessonDate,
    string? PeriodLabel,
    int DurationMinutes,
    string Status,
    bool CanEdit,
    bool CanSubmit,
    bool CanReview,
    bool CanDelete);
