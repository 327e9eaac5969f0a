namespace BelbeTro.Finance.Contracts;

/// <summary>The immutable reporting contract for payroll. Eight row sets: runs, staff lines,
/// component lines, approvals, decisions, policies, audit events and the component catalog.</summary>
public sealed record PayrollReportSnapshotResponse(
    IReadOnlyCollection<PayrollReportRunRowResponse> Runs,
    IReadOnlyCollection<PayrollReportStaffRowResponse> StaffLines,
    IReadOnlyCollection<PayrollReportComponentRowResponse> ComponentLines,
    IReadOnlyCollection<PayrollReportApprovalRowResponse> Approvals,
    IReadOnlyCollection<PayrollReportDecisionRowResponse> Decisions,
    IReadOnlyCollection<PayrollReportPolicyRowResponse> Policies,
    IReadOnlyCollection<PayrollReportAuditRowResponse> AuditEvents,
    IReadOnlyCollection<PayrollReportComponentCatalogRowResponse> Components);
