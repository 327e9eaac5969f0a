/*
 * Checks approval policy requests against a fixed set of workflow types and permission keys, then
 * passes valid ones to the repository to save. Create and update run the same Validate checks;
 * create passes a null policy ID, while update first rejects IDs that are not positive. Policy
 * reads go straight to the repository without checks. Validate throws InvalidOperationException at
 * the first rule that fails, so nothing is saved unless every check passes.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

/// <summary>Validates institution approval policies and their stages before they are saved.</summary>
public sealed class FinanceApprovalService : IFinanceApprovalService
{
    /// <summary>
    /// Workflow types are matched ignoring case, so "payroll" is accepted, but the value is not
    /// trimmed, so " Payroll" fails.
    /// </summary>
    private static readonly HashSet<string> WorkflowTypes = new(StringComparer.OrdinalIgnoreCase)
    {
        "Concession", "Expense", "Procurement", "Payroll", "Journal", "Payment", "Refund",
    };

    /// <summary>
    /// Only these keys may appear on a stage; Validate trims each key before looking it up here,
    /// ignoring case.
    /// </summary>
    private static readonly HashSet<string> ApprovalPermissions = new(StringComparer.OrdinalIgnoreCase)
    {
        "Finance.Approval.Campus", "Finance.Approval.Central", "Finance.Approval.Executive",
        "Finance.Approval.Decide", "Finance.Payroll.Approve", "Finance.Procurement.Approve",
    };

    private readonly IFinanceApprovalRepository _repository;

    /// <summary>Creates the approval application service.</summary>
    public FinanceApprovalService(IFinanceApprovalRepository repository)
    {
        _repository = repository;
    }

    /// <inheritdoc />
    public Task<IReadOnlyCollection<ApprovalPolicyResponse>> GetPoliciesAsync(
        bool includeInactive,
        CancellationToken cancellationToken)
        => _repository.GetPoliciesAsync(includeInactive, cancellationToken);

    /// <inheritdoc />
    public Task<ApprovalPolicyResponse> CreatePolicyAsync(
        SaveApprovalPolicyRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        Validate(request);
        return _repository.SavePolicyAsync(null, request, userId, cancellationToken);
    }

    /// <inheritdoc />
    public Task<ApprovalPolicyResponse> UpdatePolicyAsync(
        long policyId,
        SaveApprovalPolicyRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // The policy ID is checked before the request body, so a bad ID is reported first even
        // when the request is also invalid.
        if (policyId <= 0) { throw new InvalidOperationException("Approval policy is required."); }
        Validate(request);
        return _repository.SavePolicyAsync(policyId, request, userId, cancellationToken);
    }

    private static void Validate(SaveApprovalPolicyRequest request)
    {
        if (string.IsNullOrWhiteSpace(request.PolicyName)) { throw new InvalidOperationException("Policy name is required."); }
        if (!WorkflowTypes.Contains(request.WorkflowType))
        {
            throw new InvalidOperationException("Workflow type is invalid.");
        }

        // A null MaxAmount skips the upper check; for example, min 100 with max 50 fails, while
        // max 100 passes.
        if (request.MinAmount < 0 || (request.MaxAmount.HasValue && request.MaxAmount < request.MinAmount))
        {
            throw new InvalidOperationException("Approval amount range is invalid.");
        }

        if (request.Stages.Count == 0)
        {
            throw new InvalidOperationException("At least one approval stage is required.");
        }

        // Duplicate sequence numbers are caught before the per-stage checks; sequences 1, 2, 2
        // give two distinct values for three stages, so this throws.
        if (request.Stages.Select(stage => stage.SequenceNumber).Distinct().Count() != request.Stages.Count)
        {
            throw new InvalidOperationException("Approval stage sequence numbers must be unique.");
        }

        foreach (var stage in request.Stages)
        {
            if (stage.SequenceNumber <= 0 || string.IsNullOrWhiteSpace(stage.StageName))
            {
                throw new InvalidOperationException("Each approval stage requires a positive sequence and a name.");
            }

            if (!new[] { "Any", "All", "Minimum" }.Contains(stage.CompletionMode, StringComparer.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Stage completion mode must be Any, All, or Minimum.");
            }

            // Drops blank keys and merges keys that differ only in case, without trimming;
            // ["Finance.Approval.Campus", "finance.approval.campus", ""] counts as one permission,
            // and that count bounds MinimumApprovals below.
            var requiredPermissions = stage.RequiredPermissionKeys
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (requiredPermissions.Length == 0)
            {
                throw new InvalidOperationException("Each approval stage requires at least one central permission.");
            }

            // Looks up the trimmed form of each key but lists the untrimmed keys in the error
            // message.
            var invalid = stage.RequiredPermissionKeys
                .Where(key => !string.IsNullOrWhiteSpace(key)
                              && !ApprovalPermissions.Contains(key.Trim()))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            if (invalid.Length > 0)
            {
                throw new InvalidOperationException(
                    "Permission cannot approve finance workflows: " + string.Join(", ", invalid) + ".");
            }

            // Only Minimum mode uses MinimumApprovals; with three distinct permissions, values 1
            // to 3 pass, while 0 or 4 fail.
            if (stage.CompletionMode.Equals("Minimum", StringComparison.OrdinalIgnoreCase)
                && (stage.MinimumApprovals <= 0 || stage.MinimumApprovals > requiredPermissions.Length))
            {
                throw new InvalidOperationException(
                    "Minimum approvals must be within the number of stage permissions.");
            }
        }
    }
}
