/*
 * Immutable record types carry exam eligibility data: subject-level rules with attendance
 * threshold and clearance flags, per-student results, and the request bodies for saving a rule or
 * updating one student.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record SubjectEligibilityRuleResponse(
    long ExamId,
    long ExamTermId,
    string ExamName,
    string SubjectName,
    string GradeName,
    string SectionName,
    decimal MinimumAttendancePercent,
    bool RequireHomeworkClearance,
    bool RequireFeeClearance,
    bool RequireDisciplinaryClearance,
    bool CanModify
);

/// <summary>
/// Holds only the rule's thresholds and flags; no exam identifiers.
/// </summary>
public sealed record SaveSubjectEligibilityRuleRequest(
    decimal MinimumAttendancePercent,
    bool RequireHomeworkClearance,
    bool RequireFeeClearance,
    bool RequireDisciplinaryClearance
);

/// <summary>
/// Reason and OverrideReason are nullable strings.
/// </summary>
public sealed record SubjectEligibilityStudentResponse(
    long ExamId,
    long StudentId,
    string StudentCode,
    string StudentName,
    decimal AttendancePercent,
    decimal OutstandingFees,
    bool HomeworkCleared,
    bool DisciplineCleared,
    bool IsEligible,
    string? Reason,
    bool IsManualOverride,
    string? OverrideReason
);

/// <summary>
/// EligibilityOverride is nullable, so a request can carry no override value at all.
/// </summary>
public sealed record UpdateSubjectEligibilityRequest(
    bool HomeworkCleared,
    bool DisciplineCleared,
    bool? EligibilityOverride,
    string? Reason
);
