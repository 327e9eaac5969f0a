/*
 * Immutable record reporting one assessment's student counts by completion status, its eligible
 * total, an optional availability end and a decimal completion rate.
 */
using System;

namespace BelbeTro.Academics.Contracts
{
    public sealed record AssessmentCompletionResponse(
        long AssessmentId,
        string AssessmentTitle,
        string SubjectName,
        DateTime? AvailableUntil,
        int EligibleStudents,
        int NotStarted,
        int InProgress,
        int Submitted,
        int Overdue,
        decimal CompletionRate
    );
}
