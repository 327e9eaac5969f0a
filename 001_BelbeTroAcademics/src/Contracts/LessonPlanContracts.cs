/*
 * Immutable records carrying lesson-plan data: one to save a plan, one to review it, and one
 * returned after a save with the plan id and a status string.
 */
using System.ComponentModel.DataAnnotations;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Each lesson stage pairs optional text with a plain int minute count; this record does not check
/// that those minutes add up to DurationMinutes.
/// </summary>
public sealed record SaveLessonPlanRequest(
    long? LessonPlanId,
    long AcademicYearId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long SubjectId,
    long? StaffId,
    string? CourseCode,
    string Topic,
    DateTime LessonDate,
    string? PeriodLabel,
    int DurationMinutes,
    string? Objectives,
    string? Materials,
    string? ResourceLinks,
    string? StandardsNotes,
    string? Hook,
    int HookMinutes,
    string? DirectInstruction,
    int DirectInstructionMinutes,
    string? GuidedPractice,
    int GuidedPracticeMinutes,
    string? IndependentPractice,
    int IndependentPracticeMinutes,
    string? Closure,
    int ClosureMinutes,
    string? Assessment,
    string? Differentiation,
    string? Reflection,
    IReadOnlyCollection<long> StandardIds);

/// <summary>
/// Only Action is marked Required; Comments may be null.
/// </summary>
public sealed record ReviewLessonPlanRequest(
    [Required] string Action,
    string? Comments);

/// <summary>
/// Status is a free-form string, not an enum.
/// </summary>
public sealed record LessonPlanSaveResponse(long LessonPlanId, string Status);
