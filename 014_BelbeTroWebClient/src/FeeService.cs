using System.Net.Http.Json;
using System.Text.Json;

namespace BelbeTro.Web.Client;

/// <summary>
/// Positional record, so each parameter name is also its JSON property name; renaming one breaks
/// binding with the server payload.
/// </summary>
public sealed record FeeReportFamilyRowResponse(
    long FamilyAccountId,
    string FamilyCode,
    string PrimaryParentName,
    decimal CreditLimit,
    decimal OpeningBalance,
    decimal CurrentBalance,
    bool IsActive,
    int StudentCount,
    decimal TotalInvoiced,
    decimal TotalPaid,
    decimal OutstandingAmount);

/// <summary>
/// Aggregates one whole report; collections are read-only, so callers cannot modify them.
/// </summary>
public sealed record FeeReportSnapshotResponse(
    IReadOnlyCollection<FeeReportInvoiceRowResponse> Invoices,
    IReadOnlyCollection<FeeReportLineRowResponse> Lines,
    IReadOnlyCollection<FeeReportPaymentRowResponse> Payments,
    IReadOnlyCollection<FeeReportConcessionRowResponse> Concessions,
    IReadOnlyCollection<FeeReportStructureRowResponse> Structures,
    IReadOnlyCollection<FeeReportLedgerRowResponse> Ledger,
    IReadOnlyCollection<FeeReportFamilyRowResponse> Families,
    IReadOnlyCollection<FeeInvoiceBatchResponse> Batches);
