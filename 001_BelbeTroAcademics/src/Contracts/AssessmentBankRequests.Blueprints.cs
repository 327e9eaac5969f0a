/*
 * Immutable records carrying a bank question with its options outward, and a blueprint save
 * request whose rules each ask for a count of questions at a set mark value.
 */
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

public sealed record AssessmentBankQuestionResponse(
    long BankQuestionId,
    long RootQuestionId,
    int VersionNumber,
    long SubjectId,
    string SubjectName,
    long? GradeLevelId,
    string? GradeName,
    string StemHtml,
    string? ExplanationHtml,
    string? Topic,
    string? CurriculumOutcome,
    string Difficulty,
    string CognitiveLevel,
    decimal Marks,
    decimal NegativeMarks,
    int TimeLimitSeconds,
    string Status,
    IReadOnlyCollection<AssessmentBankOptionResponse> Options);

/// <summary>
/// Topic, CurriculumOutcome and Difficulty may be null, while CognitiveLevel may not.
/// </summary>
public sealed record AssessmentBlueprintRuleInput(
    string? Topic,
    string? CurriculumOutcome,
    string? Difficulty,
    string CognitiveLevel,
    int QuestionCount,
    decimal MarksPerQuestion,
    int SortOrder);

/// <summary>
/// Nothing in this record checks that the rules' question counts or marks add up to
/// TargetQuestionCount or TargetMarks.
/// </summary>
public sealed record SaveAssessmentBlueprintRequest(
    string BlueprintName,
    long SubjectId,
    long GradeLevelId,
    int TargetQuestionCount,
    decimal TargetMarks,
    IReadOnlyCollection<AssessmentBlueprintRuleInput> Rules);
