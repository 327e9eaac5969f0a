using System;

namespace BelbeTro.Web.Client;
/// <summary>
/// Positional record, so renaming a parameter changes the JSON property it binds to.
/// </summary>
public sealed record AccountingReportPostingProfileRowResponse(
    long PostingProfileId,
    string ProfileKey,
    long? CampusId,
    string CampusName,
    long AccountId,
    string AccountCode,
    string AccountName,
    string AccountType,
    bool IsActive,
    DateTime UpdatedAt,
    string UpdatedBy);
