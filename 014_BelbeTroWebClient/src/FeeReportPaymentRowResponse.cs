namespace BelbeTro.Web.Client;

/// <summary>
/// Each parameter name is its JSON property name, so renaming one leaves that value at its default.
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
