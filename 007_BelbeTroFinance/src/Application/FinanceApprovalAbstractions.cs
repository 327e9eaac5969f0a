/*
 * Declares approval policy contracts for a service and a repository, both returning
 * ApprovalPolicyResponse records.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IFinanceApprovalService
{
    Task<IReadOnlyCollection<ApprovalPolicyResponse>> GetPoliciesAsync(bool includeInactive, CancellationToken cancellationToken);
    Task<ApprovalPolicyResponse> CreatePolicyAsync(SaveApprovalPolicyRequest request, long userId, CancellationToken cancellationToken);
    Task<ApprovalPolicyResponse> UpdatePolicyAsync(long policyId, SaveApprovalPolicyRequest request, long userId, CancellationToken cancellationToken);
}

public interface IFinanceApprovalRepository
{
    Task<IReadOnlyCollection<ApprovalPolicyResponse>> GetPoliciesAsync(bool includeInactive, CancellationToken cancellationToken);
    /// <summary>
    /// One save member with a nullable policy id stands in place of the service's separate create
    /// and update members.
    /// </summary>
    Task<ApprovalPolicyResponse> SavePolicyAsync(long? policyId, SaveApprovalPolicyRequest request, long userId, CancellationToken cancellationToken);
}
