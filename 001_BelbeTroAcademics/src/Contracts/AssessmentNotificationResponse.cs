/*
 * Immutable record describing one scheduled assessment notification; recipient count and
 * processing time are nullable, so either may be absent.
 */
using System;

namespace BelbeTro.Academics.Contracts
{
    public sealed record AssessmentNotificationResponse(
        long NotificationScheduleId,
        long AssessmentId,
        string AssessmentTitle,
        string NotificationType,
        DateTime ScheduledAt,
        string Status,
        int? RecipientCount,
        DateTime? ProcessedAt
    );
}
