/*
 * Immutable positional record combining an assessment's scope identifiers, pass percentage,
 * attempt limit, status and totals with its question list.
 */
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// SectionId is the only nullable identifier, and Questions is a read-only collection of
/// OnlineAssessmentQuestionInput values.
/// </summary>
public sealed record OnlineAssessmentPreviewPageResponse(
    long AssessmentId,
    long ExamTermId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long SubjectId,
    string Title,
    string InstructionsHtml,
    decimal PassPercentage,
    int MaxAttempts,
    string Status,
    int TotalQuestions,
    decimal AssessableMarks,
    IReadOnlyCollection<OnlineAssessmentQuestionInput> Questions);
