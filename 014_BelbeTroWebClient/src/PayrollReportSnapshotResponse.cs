namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json fills each collection through the constructor by name; renaming a parameter
/// changes the JSON key read.
/// </summary>
public sealed record PayrollReportSnapshotResponse(
    IReadOnlyCollection<PayrollReportRunRowResponse> Runs,
    IReadOnlyCollection<PayrollReportStaffRowResponse> StaffLines,
    IReadOnlyCollection<PayrollReportComponentRowResponse> ComponentLines,
    IReadOnlyCollection<PayrollReportApprovalRowResponse> Approvals,
    IReadOnlyCollection<PayrollReportDecisionRowResponse> Decisions,
    IReadOnlyCollection<PayrollReportPolicyRowResponse> Policies,
    IReadOnlyCollection<PayrollReportAuditRowResponse> AuditEvents,
    IReadOnlyCollection<PayrollReportComponentCatalogRowResponse> Components);
