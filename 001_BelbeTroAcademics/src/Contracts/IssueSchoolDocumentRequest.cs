/*
 * Defines an immutable positional record holding the inputs for issuing one school document.
 */
using System;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Student and staff identifiers are both nullable, as are the leaving and experience-end dates.
/// </summary>
public sealed record IssueSchoolDocumentRequest(
    string DocumentType,
    long? StudentId,
    long? StaffId,
    DateOnly IssueDate,
    DateOnly? LeavingDate,
    DateOnly? ExperienceEndDate,
    string? Purpose,
    string? LeavingReason,
    string? Conduct,
    string SignatoryName,
    string? SignatoryTitle);
