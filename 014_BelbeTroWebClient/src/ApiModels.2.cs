namespace BelbeTro.Web.Client;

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
/// System.Text.Json sends Content as a base64 string, and record equality compares the array
/// reference, so requests holding identical bytes are unequal.
/// </summary>
public sealed record HomeworkAssignmentFileRequest(
    string FileName,
    string? ContentType,
    byte[] Content);

/// <summary>
/// Content follows the same base64 and reference-equality rules as the upload request.
/// </summary>
public sealed record HomeworkAssignmentDownloadResponse(
    string FileName,
    string ContentType,
    byte[] Content);

public sealed record HomeworkAssignmentOptionsResponse(
    IReadOnlyCollection<MasterDataOptionResponse> AcademicYears,
    IReadOnlyCollection<MasterDataOptionResponse> Campuses,
    IReadOnlyCollection<MasterDataOptionResponse> Grades,
    IReadOnlyCollection<SectionOptionResponse> Sections,
    IReadOnlyCollection<SubjectResponse> Subjects,
    IReadOnlyCollection<RecipientGroupResponse> RecipientGroups);
