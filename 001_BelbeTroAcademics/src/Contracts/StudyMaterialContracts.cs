/*
 * Declares immutable positional records: one carrying the inputs for creating a study material,
 * one returning a file's name, content type and bytes.
 */
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Section, subject, URL, description, recipient groups and file may all be null.
/// </summary>
public sealed record CreateStudyMaterialRequest(
    long AcademicYearId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long? SubjectId,
    string Title,
    string MaterialType,
    string? ExternalUrl,
    string? Description,
    bool IsPublished,
    IReadOnlyCollection<long>? RecipientGroupIds,
    StudyMaterialFileRequest? File);

public sealed record StudyMaterialDocumentResponse(
    string FileName,
    string ContentType,
    byte[] Content);
