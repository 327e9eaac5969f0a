/*
 * Immutable positional record for one exam term; campus, grade scheme, its name and the dates are
 * nullable.
 */
using System;

namespace BelbeTro.Academics.Contracts;

public sealed record ExamTermResponse(
    long ExamTermId,
    long AcademicYearId,
    long? CampusId,
    long? GradeSchemeId,
    string? GradeSchemeName,
    string TermName,
    DateTime? StartDate,
    DateTime? EndDate,
    bool IsFinalTerm,
    int ExamCount);
