/*
 * Immutable positional record pairing an assessment identifier with exam and notice identifiers
 * and a status string.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentPublishResponse(
    long AssessmentId,
    long ExamId,
    long NoticeId,
    string Status);
