/*
 * Declares the asynchronous contract for administering customer accounts, each addressed by a
 * string key. It covers listing summaries, reading detail, and changing status, enabled state,
 * root password, billing and payments. Every change call returns the account's detail response.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Domain;

namespace BelbeTro.Identity.Customers;

public interface ICustomerManagementService
{
    Task<IReadOnlyCollection<CustomerAccountSummaryResponse>> GetAccountsAsync(CancellationToken cancellationToken);

    Task<CustomerAccountDetailResponse> GetAccountAsync(string accountKey, CancellationToken cancellationToken);

    Task<CustomerAccountDetailResponse> SetStatusAsync(string accountKey, SetCustomerStatusRequest request, CancellationToken cancellationToken);

    Task<CustomerAccountDetailResponse> SetEnabledAsync(string accountKey, SetSchoolEnabledRequest request, CancellationToken cancellationToken);

    Task<CustomerAccountDetailResponse> SetRootPasswordAsync(string accountKey, SetRootPasswordRequest request, CancellationToken cancellationToken);

    Task<CustomerAccountDetailResponse> SaveBillingAsync(string accountKey, SaveCustomerBillingRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// The only call that also takes the id of the acting user, passed separately from the request.
    /// </summary>
    Task<CustomerAccountDetailResponse> RecordPaymentAsync(string accountKey, RecordCustomerPaymentRequest request, long createdByUserId, CancellationToken cancellationToken);
}
