/*
 * Immutable records for homework assignments: one carries what a caller submits when saving, and
 * one returns the saved assignment with a name next to each id.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record SaveHomeworkAssignmentRequest(
    long AcademicYearId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long? SubjectId,
    long? RecipientGroupId,
    string Title,
    string? Details,
    DateOnly? DueDate,
    bool IsPublished,
    HomeworkAssignmentFileRequest? File);

/// <summary>
/// Due date comes back as a nullable DateTime though the request takes a DateOnly, and
/// RecipientGroupName is non-nullable even when RecipientGroupId is null.
/// </summary>
public sealed record HomeworkAssignmentResponse(
    long HomeworkId,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? SubjectId,
    string? SubjectName,
    long StaffId,
    string StaffName,
    long? RecipientGroupId,
    string RecipientGroupName,
    string Title,
    string? Details,
    DateTime? DueDate,
    bool IsPublished,
    string? FileName,
    string? ContentType,
    long? FileSizeBytes,
    bool HasDocument,
    bool CanManage);
