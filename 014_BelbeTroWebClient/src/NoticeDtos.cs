#pragma warning disable CS1591
#nullable enable

using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client
{
    /// <summary>
    /// Parameter names become the JSON property names, so renaming one stops it binding to the
    /// server's field.
    /// </summary>
    public sealed record NoticeboardPostResponse(
        long NoticeId,
        string Title,
        string Body,
        long? CampusId,
        string CampusName,
        long? GradeLevelId,
        string GradeName,
        long? SectionId,
        string SectionName,
        long? RecipientGroupId,
        string RecipientGroupName,
        string AudienceLabel,
        DateTime? PublishStart,
        DateTime? PublishEnd,
        bool IsPinned,
        bool IsPublished,
        string AssetPath,
        string ActionUrl,
        string ActionLabel,
        bool IsRead,
        DateTime? ViewedAt,
        bool CanManage);

    /// <summary>
    /// Record equality compares these collections by reference, so two responses with identical
    /// options are unequal unless they share the same instances.
    /// </summary>
    public sealed record NoticeAudienceOptionsResponse(
        IReadOnlyCollection<MasterDataOptionResponse> AcademicYears,
        IReadOnlyCollection<MasterDataOptionResponse> Campuses,
        IReadOnlyCollection<MasterDataOptionResponse> Grades,
        IReadOnlyCollection<SectionOptionResponse> Sections,
        IReadOnlyCollection<RecipientGroupResponse> RecipientGroups);
}
