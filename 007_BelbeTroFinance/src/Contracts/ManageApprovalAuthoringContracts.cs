/*
 * Records for authoring approval policies: a save request with workflow type, optional campus,
 * amount range and stages, and responses returning stored policies and created-entity ids.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record SaveApprovalPolicyRequest(
    string PolicyName,
    string WorkflowType,
    long? CampusId,
    decimal MinAmount,
    decimal? MaxAmount,
    bool IsActive,
    IReadOnlyCollection<SaveApprovalPolicyStageRequest> Stages);

public sealed record ApprovalPolicyStageResponse(long ApprovalStageId, int SequenceNumber, string StageName, string CompletionMode, int MinimumApprovals, IReadOnlyCollection<string> RequiredPermissionKeys);
/// <summary>
/// Unlike the save request, this adds the policy id, campus name and created and updated
/// timestamps.
/// </summary>
public sealed record ApprovalPolicyResponse(long ApprovalPolicyId, string PolicyName, string WorkflowType, long? CampusId, string? CampusName, decimal MinAmount, decimal? MaxAmount, bool IsActive, DateTime CreatedAt, DateTime UpdatedAt, IReadOnlyCollection<ApprovalPolicyStageResponse> Stages);
public sealed record FinanceEntityCreatedResponse(long Id, string EntityName);
