/*
 * Immutable positional record holding an assessment identifier, its status text and question
 * count.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record OnlineAssessmentSaveResponse(
    long AssessmentId,
    string Status,
    int QuestionCount);
