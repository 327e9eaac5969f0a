/*
 * Sealed records for homework assignment responses: a downloaded file with its name, content type
 * and bytes, and the lists of selectable options.
 */
namespace BelbeTro.Web.Client;


/// <summary>
/// Record equality compares the Content array by reference, not by its bytes.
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
