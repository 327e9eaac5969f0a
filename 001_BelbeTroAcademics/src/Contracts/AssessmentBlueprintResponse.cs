/*
 * Immutable positional records carrying blueprint data: a blueprint summary with its rules, a
 * request to generate an assessment from a blueprint, and the generation result.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AssessmentBlueprintResponse(
    long BlueprintId, string BlueprintName, long SubjectId, string SubjectName, long GradeLevelId,
    string GradeName, int TargetQuestionCount, decimal TargetMarks, int RuleCount, int AvailableQuestions, string Status,
    IReadOnlyCollection<AssessmentBlueprintRuleInput> Rules);

/// <summary>
/// SectionId and RandomSeed are nullable, so a caller may leave both out.
/// </summary>
public sealed record GenerateBlueprintAssessmentRequest(
    long BlueprintId, long ExamTermId, long CampusId, long? SectionId, string Title, string? InstructionsHtml,
    DateTime? AvailableFrom, DateTime? AvailableUntil, decimal PassPercentage, int MaxAttempts,
    IReadOnlyCollection<long> StudentIds, int? RandomSeed);

/// <summary>
/// RandomSeed is a non-nullable int here, unlike the request's optional seed.
/// </summary>
public sealed record BlueprintGenerationResponse(long AssessmentId, long BlueprintRunId, int RandomSeed, int QuestionCount, decimal TotalMarks, string Status);
