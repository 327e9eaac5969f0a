/*
 * Reads and saves finance approval policies, each made of ordered stages that list the permission
 * keys needed at that stage, using Dapper over a connection from the base repository.
 * GetPoliciesAsync loads policies, stages and stage permissions as three result sets from one
 * batch and joins them in memory by id. SavePolicyAsync does its work in one transaction: it
 * checks that every permission key exists and that no active policy overlaps, inserts or updates
 * the policy row, replaces its stages and their permissions, writes an audit event and commits. It
 * then reads the saved policy back through GetPoliciesAsync.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Application;

public sealed class FinanceApprovalRepository(
    IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IFinanceApprovalRepository
{
    /// <summary>
    /// When includeInactive is false, all three queries apply the same active filter, so stages and
    /// permissions of inactive policies are left out with their policies.
    /// </summary>
    public async Task<IReadOnlyCollection<ApprovalPolicyResponse>> GetPoliciesAsync(
        bool includeInactive,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The result sets must be read in the order the queries appear, policies then stages then
        // permissions, because each ReadAsync consumes the next set.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT p.ApprovalPolicyID, p.PolicyName, p.WorkflowType, p.CampusID, c.CampusName,
       p.MinAmount, p.MaxAmount, p.IsActive, p.CreatedAt, p.UpdatedAt
FROM finance.ApprovalPolicy p
LEFT JOIN core.Campus c ON c.CampusID = p.CampusID
WHERE @IncludeInactive = 1 OR p.IsActive = 1
ORDER BY p.WorkflowType, p.CampusID, p.MinAmount, p.PolicyName;

SELECT s.ApprovalStageID, s.ApprovalPolicyID, s.SequenceNumber, s.StageName,
       s.CompletionMode, s.MinimumApprovals
FROM finance.ApprovalPolicyStage s
INNER JOIN finance.ApprovalPolicy p ON p.ApprovalPolicyID = s.ApprovalPolicyID
WHERE @IncludeInactive = 1 OR p.IsActive = 1
ORDER BY s.ApprovalPolicyID, s.SequenceNumber;

SELECT sp.ApprovalStageID, permission.PermissionKey
FROM finance.ApprovalPolicyStagePermission sp
INNER JOIN security.Permission permission ON permission.PermissionID = sp.PermissionID
INNER JOIN finance.ApprovalPolicyStage stage ON stage.ApprovalStageID = sp.ApprovalStageID
INNER JOIN finance.ApprovalPolicy policy ON policy.ApprovalPolicyID = stage.ApprovalPolicyID
WHERE @IncludeInactive = 1 OR policy.IsActive = 1
ORDER BY sp.ApprovalStageID, permission.PermissionKey;
""", new { IncludeInactive = includeInactive }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        var policies = (await grid.ReadAsync<ApprovalPolicyRow>().ConfigureAwait(false)).ToArray();
        var stages = (await grid.ReadAsync<ApprovalStageRow>().ConfigureAwait(false)).ToArray();
        var permissions = (await grid.ReadAsync<ApprovalStagePermissionRow>().ConfigureAwait(false)).ToArray();
        // A lookup yields an empty sequence for a missing key, so a policy with no stages gets an
        // empty stage array rather than an error. Lookups keep row order, so the SQL ORDER BY
        // decides stage order (by SequenceNumber) and permission order (by key) in the response.
        var permissionsByStage = permissions.ToLookup(item => item.ApprovalStageId, item => item.PermissionKey);
        var stagesByPolicy = stages.ToLookup(item => item.ApprovalPolicyId);

        return policies.Select(policy => new ApprovalPolicyResponse(
            policy.ApprovalPolicyId,
            policy.PolicyName,
            policy.WorkflowType,
            policy.CampusId,
            policy.CampusName,
            policy.MinAmount,
            policy.MaxAmount,
            policy.IsActive,
            policy.CreatedAt,
            policy.UpdatedAt,
            stagesByPolicy[policy.ApprovalPolicyId].Select(stage => new ApprovalPolicyStageResponse(
                stage.ApprovalStageId,
                stage.SequenceNumber,
                stage.StageName,
                stage.CompletionMode,
                stage.MinimumApprovals,
                permissionsByStage[stage.ApprovalStageId].ToArray())).ToArray())).ToArray();
    }

    /// <summary>
    /// A null policyId creates a policy and a value updates that policy. The result is the saved
    /// policy as stored, with its stages and permissions.
    /// </summary>
    public async Task<ApprovalPolicyResponse> SavePolicyAsync(
        long? policyId,
        SaveApprovalPolicyRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // Keys from all stages are pooled, blanks dropped, trimmed and made distinct ignoring
        // case, so the count check below compares distinct keys; for example " Pay ", "pay" and ""
        // become the single key "Pay".
        var permissionKeys = request.Stages
            .SelectMany(stage => stage.RequiredPermissionKeys)
            .Where(key => !string.IsNullOrWhiteSpace(key))
            .Select(key => key.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
        var permissionRows = (await connection.QueryAsync<PermissionRow>(new CommandDefinition(
            "SELECT PermissionID, PermissionKey FROM security.Permission WHERE PermissionKey IN @PermissionKeys;",
            new { PermissionKeys = permissionKeys },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        // If any requested key has no matching row, the counts differ and the message names each
        // key that was not returned.
        if (permissionRows.Length != permissionKeys.Length)
        {
            var found = permissionRows.Select(item => item.PermissionKey).ToHashSet(StringComparer.OrdinalIgnoreCase);
            throw new InvalidOperationException(
                $"Central permission was not found: {string.Join(", ", permissionKeys.Where(key => !found.Contains(key)))}.");
        }

        // Overlaps are only checked when the request is active, and the policy being saved is
        // excluded (ISNULL maps a new policy to id 0). A match needs the same workflow type and
        // the same campus, with two null campuses counting as the same. Ranges are inclusive at
        // both ends, and a null maximum on either side becomes the fixed ceiling in the query. For
        // example, an existing range 0–1000 and a new range 1000–5000 overlap, because 0 <= 5000
        // and 1000 <= 1000.
        var overlaps = await connection.ExecuteScalarAsync<int>(new CommandDefinition("""
SELECT COUNT(1)
FROM finance.ApprovalPolicy
WHERE ApprovalPolicyID <> ISNULL(@PolicyId, 0)
  AND IsActive = 1 AND @IsActive = 1
  AND WorkflowType = @WorkflowType
  AND (CampusID = @CampusId OR CampusID IS NULL AND @CampusId IS NULL)
  AND MinAmount <= ISNULL(@MaxAmount, 9999999999999999.99)
  AND @MinAmount <= ISNULL(MaxAmount, 9999999999999999.99);
""", new
        {
            PolicyId = policyId,
            request.WorkflowType,
            request.CampusId,
            request.MinAmount,
            request.MaxAmount,
            request.IsActive
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (overlaps > 0)
        {
            throw new InvalidOperationException(
                "An active approval policy already covers this workflow, campus, and amount range.");
        }

        long savedPolicyId;
        if (!policyId.HasValue)
        {
            // OUTPUT INSERTED returns the new id, and the same user is recorded as creator and
            // updater.
            savedPolicyId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalPolicy (PolicyName, WorkflowType, CampusID, MinAmount, MaxAmount, IsActive, CreatedByUserID, UpdatedByUserID)
OUTPUT INSERTED.ApprovalPolicyID
VALUES (@PolicyName, @WorkflowType, @CampusId, @MinAmount, @MaxAmount, @IsActive, @UserId, @UserId);
""", new
            {
                PolicyName = request.PolicyName.Trim(),
                WorkflowType = request.WorkflowType.Trim(),
                request.CampusId,
                request.MinAmount,
                request.MaxAmount,
                request.IsActive,
                UserId = userId
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        else
        {
            savedPolicyId = policyId.Value;
            // The update and the deletion of every existing stage run as one batch, so the stages
            // are rebuilt from the request below. The returned count covers both statements.
            var updated = await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.ApprovalPolicy
SET PolicyName = @PolicyName, WorkflowType = @WorkflowType, CampusID = @CampusId,
    MinAmount = @MinAmount, MaxAmount = @MaxAmount, IsActive = @IsActive,
    UpdatedByUserID = @UserId, UpdatedAt = SYSUTCDATETIME()
WHERE ApprovalPolicyID = @PolicyId;
DELETE FROM finance.ApprovalPolicyStage WHERE ApprovalPolicyID = @PolicyId;
""", new
            {
                PolicyId = savedPolicyId,
                PolicyName = request.PolicyName.Trim(),
                WorkflowType = request.WorkflowType.Trim(),
                request.CampusId,
                request.MinAmount,
                request.MaxAmount,
                request.IsActive,
                UserId = userId
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // A count of zero means neither the policy row nor any stage was touched. Throwing
            // here leaves the transaction uncommitted when it is disposed.
            if (updated == 0)
            {
                throw new InvalidOperationException("Approval policy was not found.");
            }
        }

        // The dictionary is keyed ignoring case, so trimmed request keys find their id even when
        // their case differs from the stored key.
        var permissionsByKey = permissionRows.ToDictionary(
            item => item.PermissionKey,
            item => item.PermissionId,
            StringComparer.OrdinalIgnoreCase);

        // Stages are inserted in SequenceNumber order. Each stage recomputes its own distinct key
        // set, so one key can appear in several stages.
        foreach (var stage in request.Stages.OrderBy(item => item.SequenceNumber))
        {
            var stageKeys = stage.RequiredPermissionKeys
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Select(key => key.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            var completionMode = Normalize(stage.CompletionMode);
            // "All" requires as many approvals as the stage has distinct keys (three keys give 3).
            // "Any" requires 1. Any other mode keeps the MinimumApprovals sent in the request.
            var minimumApprovals = completionMode == "All"
                ? stageKeys.Length
                : completionMode == "Any"
                    ? 1
                    : stage.MinimumApprovals;

            var stageId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalPolicyStage (ApprovalPolicyID, SequenceNumber, StageName, CompletionMode, MinimumApprovals)
OUTPUT INSERTED.ApprovalStageID
VALUES (@PolicyId, @SequenceNumber, @StageName, @CompletionMode, @MinimumApprovals);
""", new
            {
                PolicyId = savedPolicyId,
                stage.SequenceNumber,
                StageName = stage.StageName.Trim(),
                CompletionMode = completionMode,
                MinimumApprovals = minimumApprovals
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // Every key here passed the existence check above, so the dictionary lookup finds its
            // id.
            foreach (var key in stageKeys)
            {
                await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.ApprovalPolicyStagePermission (ApprovalStageID, PermissionID) VALUES (@StageId, @PermissionId);
""", new { StageId = stageId, PermissionId = permissionsByKey[key] }, transaction, cancellationToken: cancellationToken))
                    .ConfigureAwait(false);
            }
        }

        // One audit row is written per save, marked "Updated" or "Created" by whether a policyId
        // was given, with the whole request serialized as JSON.
        await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.FinanceAuditEvent (EntityType, EntityID, ActionName, PerformedByUserID, CampusID, DetailsJson)
VALUES (N'ApprovalPolicy', @PolicyId, @ActionName, @UserId, @CampusId, @DetailsJson);
""", new
        {
            PolicyId = savedPolicyId,
            ActionName = policyId.HasValue ? "Updated" : "Created",
            UserId = userId,
            request.CampusId,
            DetailsJson = System.Text.Json.JsonSerializer.Serialize(request)
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The commit happens before the read-back, which opens its own connection. Passing true
        // keeps an inactive saved policy visible, and Single throws unless exactly one policy has
        // the saved id.
        transaction.Commit();
        return (await GetPoliciesAsync(true, cancellationToken).ConfigureAwait(false))
            .Single(policy => policy.ApprovalPolicyId == savedPolicyId);
    }

    /// <summary>
    /// Trims the value, uppercases the first character and lowercases the rest, so "  aLL " becomes
    /// "All". An empty or whitespace-only value throws at the index [0].
    /// </summary>
    private static string Normalize(string value) =>
        char.ToUpperInvariant(value.Trim()[0]) + value.Trim()[1..].ToLowerInvariant();

    /// <summary>
    /// Dapper fills these records from the query columns by name, ignoring case, so
    /// ApprovalPolicyID binds to ApprovalPolicyId.
    /// </summary>
    private sealed record ApprovalPolicyRow(
        long ApprovalPolicyId,
        string PolicyName,
        string WorkflowType,
        long? CampusId,
        string? CampusName,
        decimal MinAmount,
        decimal? MaxAmount,
        bool IsActive,
        DateTime CreatedAt,
        DateTime UpdatedAt);

    /// <summary>
    /// Holds one stage row. ApprovalPolicyId is the key used to group stages under their policy.
    /// </summary>
    private sealed record ApprovalStageRow(
        long ApprovalStageId,
        long ApprovalPolicyId,
        int SequenceNumber,
        string StageName,
        string CompletionMode,
        int MinimumApprovals);

    /// <summary>
    /// Holds one stage-permission pair. ApprovalStageId is the key used to group permission keys
    /// under their stage.
    /// </summary>
    private sealed record ApprovalStagePermissionRow(long ApprovalStageId, string PermissionKey);

    /// <summary>
    /// Holds an existing permission's id and key, used to validate the requested keys and to map
    /// them to ids.
    /// </summary>
    private sealed record PermissionRow(long PermissionId, string PermissionKey);
}
