/*
 * Immutable record for one noticeboard post in a response: its content, optional campus, grade,
 * section and recipient-group ids, each paired with a nullable name, an audience label, a publish
 * window, read state and a CanManage flag.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record NoticeboardPostResponse(
    long NoticeId,
    string Title,
    string Body,
    long? CampusId,
    string? CampusName,
    long? GradeLevelId,
    string? GradeName,
    long? SectionId,
    string? SectionName,
    long? RecipientGroupId,
    string? RecipientGroupName,
    string AudienceLabel,
    DateTime? PublishStart,
    DateTime? PublishEnd,
    bool IsPinned,
    bool IsPublished,
    string? AssetPath,
    string? ActionUrl,
    string? ActionLabel,
    bool IsRead,
    DateTime? ViewedAt,
    bool CanManage);
