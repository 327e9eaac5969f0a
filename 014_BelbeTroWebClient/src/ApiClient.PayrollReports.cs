namespace BelbeTro.Web.Client;

/// <summary>
/// These positional records bind JSON by parameter name, so renaming a parameter changes which
/// payload field it reads.
/// </summary>
public sealed record PayrollReportPolicyRowResponse(
    long ApprovalPolicyId,
    string PolicyName,
    long? CampusId,
    string? CampusName,
    decimal MinAmount,
    decimal? MaxAmount,
    bool IsActive,
    int StageCount);

/// <summary>
/// DetailsJson stays an unparsed string; readers must parse it themselves.
/// </summary>
public sealed record PayrollReportAuditRowResponse(
    long PayrollAuditEventId,
    long PayrollRunId,
    string RunNumber,
    long? CampusId,
    string? CampusName,
    string ActionName,
    string PerformedBy,
    DateTime PerformedAt,
    string DetailsJson);

public sealed record PayrollReportComponentCatalogRowResponse(
    long PayrollComponentId,
    string ComponentCode,
    string ComponentName,
    string ComponentType,
    string CalculationType,
    decimal DefaultValue,
    bool ApplyByDefault,
    bool IsTaxable,
    bool IsActive);
