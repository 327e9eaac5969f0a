/*
 * Immutable record pairing an optional exam term id with exam counts and items.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamOverviewResponse(
    long? ExamTermId,
    int TotalExams,
    int PublishedExams,
    int MarkedExams,
    IReadOnlyCollection<ExamItemResponse> Exams);
