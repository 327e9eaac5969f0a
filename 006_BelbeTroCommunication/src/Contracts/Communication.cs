/*
 * Immutable record types carrying data in and out of the communication module for leave decision
 * history, media asset uploads, noticeboard posts and gallery items.
 */
using System;

namespace BelbeTro.Communication.Contracts
{
    public sealed record LeaveHistoryResponse(long LeaveDecisionId, string Decision, string FromStatus, string ToStatus, string StageKey, string? Comments, DateTime DecidedAt);
    public sealed record CreateMediaAssetRequest(string FileName, string OriginalFileName, string ContentType, long? FileSizeBytes, string StoragePath, bool IsPublic, long? UploadedByUserId);
    /// <summary>
    /// Campus, grade level, section, recipient group and asset are all nullable here, so a post may
    /// omit any of them.
    /// </summary>
    public sealed record CreateNoticeboardPostRequest(long? CampusId, long? GradeLevelId, long? SectionId, long? RecipientGroupId, string Title, string Body, DateTime? PublishStart, DateTime? PublishEnd, bool IsPinned, bool IsPublished, long? AssetId);
    /// <summary>
    /// AssetId is non-nullable here, unlike the noticeboard request, so every gallery item must
    /// reference an asset.
    /// </summary>
    public sealed record CreateGalleryItemRequest(long? CampusId, string Title, string? Description, long AssetId, int SortOrder, bool IsPublished);
}
