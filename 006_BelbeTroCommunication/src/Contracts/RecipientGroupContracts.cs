/*
 * Immutable records carry recipient group data in and out, with members and optional campus, grade
 * level and section ids, and homework assignment files as name, content type and raw bytes.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record SaveRecipientGroupRequest(
    string GroupName,
    string Purpose,
    long? CampusId,
    long? GradeLevelId,
    long? SectionId,
    bool IsActive,
    IReadOnlyCollection<RecipientGroupMemberRequest> Members);

/// <summary>
/// Unlike the request, it pairs each optional campus, grade and section id with a nullable display
/// name and adds creation and update times.
/// </summary>
public sealed record RecipientGroupResponse(
    long RecipientGroupId,
    string GroupName,
    string Purpose,
    long? CampusId,
    string? CampusName,
    long? GradeLevelId,
    string? GradeName,
    long? SectionId,
    string? SectionName,
    bool IsActive,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    IReadOnlyCollection<RecipientGroupMemberResponse> Members);

/// <summary>
/// Content holds the whole file in memory as one byte array.
/// </summary>
public sealed record HomeworkAssignmentFileRequest(
    string FileName,
    string ContentType,
    byte[] Content);

public sealed record HomeworkAssignmentDocumentResponse(
    string FileName,
    string ContentType,
    byte[] Content);
