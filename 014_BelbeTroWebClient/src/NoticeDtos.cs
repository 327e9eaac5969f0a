/*
 * Declares one immutable positional record holding five read-only option collections, with
 * missing-documentation warnings turned off.
 */
#pragma warning disable CS1591
#nullable enable

using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client
{

    /// <summary>
    /// Record equality compares these collections by reference, so equal contents in different list
    /// instances are not equal.
    /// </summary>
    public sealed record NoticeAudienceOptionsResponse(
        IReadOnlyCollection<MasterDataOptionResponse> AcademicYears,
        IReadOnlyCollection<MasterDataOptionResponse> Campuses,
        IReadOnlyCollection<MasterDataOptionResponse> Grades,
        IReadOnlyCollection<SectionOptionResponse> Sections,
        IReadOnlyCollection<RecipientGroupResponse> RecipientGroups);
}
