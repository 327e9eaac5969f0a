/*
 * Immutable response records for customer accounts; a detail response pairs one account summary
 * with a read-only collection of payment entries.
 */
namespace BelbeTro.Identity.Customers;

/// <summary>
/// LeadId and CustomerId are both nullable, so a summary can carry either, both or neither; all
/// dates except CreatedAt may be absent.
/// </summary>
public sealed record CustomerAccountSummaryResponse(
    string AccountKey,
    long? LeadId,
    long? CustomerId,
    string SchoolName,
    string CustomerCode,
    string ContactName,
    string? Email,
    string Phone,
    string RootUsername,
    bool CanChangeRootPassword,
    bool IsOwnerAccount,
    bool SchoolEnabled,
    string CustomerStatus,
    string PackageCode,
    string PackageName,
    decimal OutstandingBalance,
    DateTime? NextDueDate,
    DateTime? TrialExpiresAt,
    DateTime? LicenseValidUntil,
    int PaymentCount,
    decimal TotalPaid,
    DateTime CreatedAt);

/// <summary>
/// StudentCapacity and PackageName are optional per entry.
/// </summary>
public sealed record CustomerPaymentHistoryResponse(
    string Source,
    string Status,
    decimal Amount,
    string Currency,
    DateTime OccurredAt,
    string? Reference,
    string? Notes,
    int? StudentCapacity,
    string? PackageName);

public sealed record CustomerAccountDetailResponse(
    CustomerAccountSummaryResponse Account,
    IReadOnlyCollection<CustomerPaymentHistoryResponse> Payments);
