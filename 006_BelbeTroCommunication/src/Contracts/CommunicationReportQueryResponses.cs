/*
 * Declares two immutable, value-compared record shapes for communication report rows: one per
 * notice and one per recipient group. They carry no logic of their own.
 */
namespace BelbeTro.Communication.Contracts;

/// <summary>
/// The campus fields and both publish bounds are nullable, so a row may lack them.
/// </summary>
public sealed record CommunicationReportNoticeRowResponse(
    long NoticeId,
    string Title,
    long? CampusId,
    string? CampusName,
    string Audience,
    DateTime? PublishStart,
    DateTime? PublishEnd,
    bool IsPinned,
    bool IsPublished,
    int ViewCount);

/// <summary>
/// The counts are independent ints; nothing here ties them to MemberCount.
/// </summary>
public sealed record CommunicationReportAudienceRowResponse(
    long RecipientGroupId,
    string GroupName,
    string? Purpose,
    long? CampusId,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    bool IsActive,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    int MemberCount,
    int StudentCount,
    int ParentCount,
    int StaffCount,
    int ContactCount,
    int ContactableCount);
