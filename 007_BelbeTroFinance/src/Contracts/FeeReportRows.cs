/*
 * Records for the fee report rows: invoices, invoice lines, payments, concessions, fee structures,
 * student ledger entries and family account totals. Most rows carry both the ids and the display
 * names for campus, grade and section, so each row stands alone. The records differ in which of
 * those names may be null.
 */
namespace BelbeTro.Finance.Contracts;

/// <summary>
/// InvoiceMonth and CreatedAt are optional trailing parameters that default to null. The record can
/// therefore be built from the first 22 values alone. SectionName is a non-nullable string even
/// though SectionId may be null, and BatchId and BatchNumber are null for an invoice outside a
/// batch.
/// </summary>
public sealed record FeeReportInvoiceRowResponse(
    long InvoiceId,
    string InvoiceNumber,
    long StudentId,
    string StudentCode,
    string StudentName,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    DateTime InvoiceDate,
    DateTime DueDate,
    string Status,
    decimal TotalAmount,
    decimal DiscountAmount,
    decimal PaidAmount,
    decimal BalanceAmount,
    long? BatchId,
    string? BatchNumber,
    string? InvoiceMonth = null,
    DateTime? CreatedAt = null);

/// <summary>
/// One invoice line. It carries the campus, grade, section and InvoiceDate of its invoice next to
/// InvoiceNumber, so lines can be grouped without the invoice row.
/// </summary>
public sealed record FeeReportLineRowResponse(
    long InvoiceLineId,
    long InvoiceId,
    string InvoiceNumber,
    long FeeHeadId,
    string FeeHeadCode,
    string FeeHeadName,
    string Category,
    string Description,
    decimal Quantity,
    decimal UnitAmount,
    decimal DiscountAmount,
    decimal NetAmount,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    DateTime InvoiceDate);

/// <summary>
/// A payment splits TotalPaid into AllocatedAmount and UnallocatedAmount. ReversedOn and
/// ReversalReason are nullable and sit alongside PaymentStatus.
/// </summary>
public sealed record FeeReportPaymentRowResponse(
    long PaymentId,
    string ReceiptNumber,
    long StudentId,
    string StudentCode,
    string StudentName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    DateTime PaidOn,
    string PaymentMode,
    string? ReferenceNumber,
    decimal TotalPaid,
    decimal AllocatedAmount,
    decimal UnallocatedAmount,
    string PaymentStatus,
    string? ReceivedBy,
    DateTime? ReversedOn,
    string? ReversalReason);

/// <summary>
/// Value is read together with ValueType. FeeHeadId and FeeHeadName may both be null.
/// </summary>
public sealed record FeeReportConcessionRowResponse(
    long FeeConcessionId,
    long StudentId,
    string StudentCode,
    string StudentName,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? FeeHeadId,
    string? FeeHeadName,
    string ConcessionType,
    string ValueType,
    decimal Value,
    string ApprovedBy,
    bool IsActive);

/// <summary>
/// RouteId and RouteName are optional. EffectiveTo may be null while EffectiveFrom is always set.
/// </summary>
public sealed record FeeReportStructureRowResponse(
    long FeeStructureId,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? RouteId,
    string? RouteName,
    long FeeHeadId,
    string FeeHeadCode,
    string FeeHeadName,
    string Category,
    decimal Amount,
    string Frequency,
    DateTime EffectiveFrom,
    DateTime? EffectiveTo,
    bool IsActive);

/// <summary>
/// Compared with AccountingReportStudentLedgerRowResponse, this row has no JournalEntryId, and
/// StudentCode, SectionName and ReferenceNumber are nullable.
/// </summary>
public sealed record FeeReportLedgerRowResponse(
    long StudentLedgerEntryId,
    long StudentId,
    string? StudentCode,
    string StudentName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    DateTime EntryDate,
    string EntryType,
    string ReferenceType,
    long? ReferenceId,
    string? ReferenceNumber,
    string Description,
    decimal DebitAmount,
    decimal CreditAmount);

/// <summary>
/// One family account with totals over its students: StudentCount, TotalInvoiced, TotalPaid and
/// OutstandingAmount, next to CreditLimit, OpeningBalance and CurrentBalance.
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
