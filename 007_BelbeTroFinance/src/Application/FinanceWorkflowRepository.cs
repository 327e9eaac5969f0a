/*
 * Stores multi-stage finance approval requests in SQL Server through Dapper, moves them forward,
 * and provides the dashboard, inbox, history, expense and report reads built on them.
 * SubmitExpenseAsync picks an approval policy and copies its stages and stage permissions into
 * rows owned by the new request. DecideAsync then works only from those copies: it locks the
 * request, records one decision, and either advances, rejects or finalizes the request. Finalizing
 * creates the expense, or approves the linked payroll run or purchase order. Every read is limited
 * to campuses where the user has an active access row. The write methods run in one transaction
 * that is committed only as their last step, so a thrown exception leaves nothing written.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Application;

/// <summary>
/// The connection factory goes to the DapperRepository base, whose OpenConnectionAsync every public
/// method calls to get a fresh connection. No connection or transaction is kept between calls.
/// </summary>
public sealed class FinanceWorkflowRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IFinanceWorkflowRepository, IFinanceWorkflowService
{
    /// <summary>
    /// Returns a campus only when both the user's access row and the campus itself are active,
    /// sorted by campus name. If no campus qualifies, the result is an empty array.
    /// </summary>
    public async Task<IReadOnlyCollection<FinanceCampusAccessResponse>> GetAccessibleCampusesAsync(long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<FinanceCampusAccessResponse>(new CommandDefinition("""
SELECT access.CampusID AS CampusId, campus.CampusName
FROM security.UserCampusAccess access
INNER JOIN core.Campus campus ON campus.CampusID = access.CampusID
WHERE access.UserID = @UserId AND access.IsActive = 1 AND campus.IsActive = 1
ORDER BY campus.CampusName;
""", new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Lists only active categories, with no user or campus filter, so every caller sees the same
    /// options.
    /// </summary>
    public async Task<IReadOnlyCollection<ExpenseCategoryOptionResponse>> GetExpenseCategoriesAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<ExpenseCategoryOptionResponse>(new CommandDefinition("""
SELECT ExpenseCategoryID AS ExpenseCategoryId, CategoryName
FROM finance.ExpenseCategory WHERE IsActive = 1 ORDER BY CategoryName;
""", cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Runs five scalar queries in one batch and reads the results in the same order, so any new
    /// SELECT must be read at its matching position.
    /// </summary>
    public async Task<FinanceDashboardResponse> GetDashboardAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Only approval-type keys are passed, so the pending count includes a request only when
        // its current stage lists one of the caller's approval keys.
        var approvalPermissions = ApprovalPermissions(permissions);
        // Outstanding is total minus paid over invoices not in a closed status. The expense sum
        // and the approved count start from the first day of the current month on the database
        // clock. The pending count uses DISTINCT because a stage that lists several of the user's
        // keys would otherwise count the same request once per key.
        await using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT COUNT(1) FROM security.UserCampusAccess WHERE UserID = @UserId AND IsActive = 1;
SELECT COALESCE(SUM(invoice.TotalAmount - invoice.PaidAmount), 0)
FROM finance.FeeInvoice invoice
INNER JOIN security.UserCampusAccess access ON access.CampusID = invoice.CampusID AND access.UserID = @UserId AND access.IsActive = 1
WHERE invoice.Status NOT IN (N'Paid', N'Cancelled', N'Bad Debt');
SELECT COALESCE(SUM(expense.Amount), 0)
FROM finance.ExpenseTransaction expense
INNER JOIN security.UserCampusAccess access ON access.CampusID = expense.CampusID AND access.UserID = @UserId AND access.IsActive = 1
WHERE expense.ExpenseDate >= DATEFROMPARTS(YEAR(GETDATE()), MONTH(GETDATE()), 1);
SELECT COUNT(DISTINCT request.ApprovalRequestID)
FROM finance.ApprovalRequest request
INNER JOIN security.UserCampusAccess access ON access.CampusID = request.CampusID AND access.UserID = @UserId AND access.IsActive = 1
INNER JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestID = request.ApprovalRequestID AND stage.SequenceNumber = request.CurrentSequenceNumber
INNER JOIN finance.ApprovalRequestStagePermission stagePermission ON stagePermission.ApprovalRequestStageID = stage.ApprovalRequestStageID
INNER JOIN security.Permission permission ON permission.PermissionID = stagePermission.PermissionID
WHERE request.Status = N'Pending' AND permission.PermissionKey IN @PermissionKeys;
SELECT COUNT(1)
FROM finance.ApprovalRequest request
INNER JOIN security.UserCampusAccess access ON access.CampusID = request.CampusID AND access.UserID = @UserId AND access.IsActive = 1
WHERE request.Status = N'Approved' AND request.CompletedAt >= DATEFROMPARTS(YEAR(GETDATE()), MONTH(GETDATE()), 1);
""", new { UserId = userId, PermissionKeys = approvalPermissions }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each ReadSingleAsync needs exactly one row. COUNT and COALESCE(SUM, 0) always return one
        // row, even when no rows match.
        var campuses = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        var outstanding = await grid.ReadSingleAsync<decimal>().ConfigureAwait(false);
        var expenses = await grid.ReadSingleAsync<decimal>().ConfigureAwait(false);
        var pending = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        var approvedThisMonth = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        return new FinanceDashboardResponse(campuses, outstanding, expenses, pending, approvedThisMonth);
    }

    /// <summary>
    /// Validates the submission, creates the request and its stage copies in one transaction, and
    /// then reloads it through the same path the inbox and history use. No ExpenseTransaction row
    /// is created here; that only happens on final approval.
    /// </summary>
    public async Task<ApprovalRequestResponse> SubmitExpenseAsync(SubmitExpenseApprovalRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Every check below runs inside this transaction, so a failure at any step throws before
        // Commit and the undisposed transaction rolls everything back.
        using var transaction = connection.BeginTransaction();
        await EnsureCampusAccessAsync(connection, transaction, userId, request.CampusId, cancellationToken).ConfigureAwait(false);
        // The category is checked here, at submit time, because the expense row is only created
        // from the stored payload once approval is complete.
        if (await connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT COUNT(1) FROM finance.ExpenseCategory WHERE ExpenseCategoryID = @ExpenseCategoryId AND IsActive = 1;", new { request.ExpenseCategoryId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) == 0)
        {
            throw new InvalidOperationException("Expense category was not found or is inactive.");
        }
        // Prefers a campus-specific policy over a global one (CampusID NULL), then the one with
        // the highest MinAmount. Example: for 5000, a global policy from 0 and a campus policy
        // from 1000 to 10000 both match, and the campus policy wins. Two campus policies from 0
        // and from 1000 with no maximum both match, and the one from 1000 wins.
        var policy = await connection.QuerySingleOrDefaultAsync<PolicyMatchRow>(new CommandDefinition("""
SELECT TOP(1) ApprovalPolicyID
FROM finance.ApprovalPolicy
WHERE WorkflowType = N'Expense' AND IsActive = 1
  AND (CampusID = @CampusId OR CampusID IS NULL)
  AND MinAmount <= @Amount AND (MaxAmount IS NULL OR MaxAmount >= @Amount)
ORDER BY CASE WHEN CampusID = @CampusId THEN 0 ELSE 1 END, MinAmount DESC;
""", new { request.CampusId, request.Amount }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (policy is null)
        {
            throw new InvalidOperationException("No active expense approval policy covers this campus and amount.");
        }
        // These stages are copied onto the request below. DecideAsync reads only the copies, so
        // later changes to the policy do not affect requests already submitted.
        var stages = (await connection.QueryAsync<PolicyStageSnapshotRow>(new CommandDefinition("""
SELECT stage.ApprovalStageID, stage.SequenceNumber, stage.StageName, stage.CompletionMode, stage.MinimumApprovals
FROM finance.ApprovalPolicyStage stage
WHERE stage.ApprovalPolicyID = @ApprovalPolicyId ORDER BY stage.SequenceNumber;
""", new { policy.ApprovalPolicyId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        if (stages.Length == 0)
        {
            throw new InvalidOperationException("The matching approval policy has no stages.");
        }

        // The first sequence is taken from the ordered list rather than assumed to be 1, so
        // policies numbered 10, 20 and so on also work.
        var firstSequence = stages[0].SequenceNumber;
        // The whole submission is stored as PayloadJson. FinalizeWorkflowAsync later deserializes
        // it to create the expense, and the report and request listings read fields from it.
        var requestId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalRequest (ApprovalPolicyID, WorkflowType, CampusID, Amount, CurrentSequenceNumber, PayloadJson, SubmittedByUserID)
OUTPUT INSERTED.ApprovalRequestID
VALUES (@ApprovalPolicyId, N'Expense', @CampusId, @Amount, @CurrentSequenceNumber, @PayloadJson, @UserId);
""", new { policy.ApprovalPolicyId, request.CampusId, request.Amount, CurrentSequenceNumber = firstSequence, PayloadJson = JsonSerializer.Serialize(request), UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        foreach (var stage in stages)
        {
            // Only the first stage starts as Pending. The later stages wait until DecideAsync
            // approves the one before them and sets the next one to Pending.
            var requestStageId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalRequestStage (ApprovalRequestID, SequenceNumber, StageName, CompletionMode, MinimumApprovals, Status)
OUTPUT INSERTED.ApprovalRequestStageID
VALUES (@RequestId, @SequenceNumber, @StageName, @CompletionMode, @MinimumApprovals, @Status);
""", new { RequestId = requestId, stage.SequenceNumber, stage.StageName, stage.CompletionMode, stage.MinimumApprovals, Status = stage.SequenceNumber == firstSequence ? "Pending" : "Waiting" }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Copies the stage's permission set. A request stage that gets no permission rows can
            // never be decided, because DecideAsync needs a match in this table.
            await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.ApprovalRequestStagePermission (ApprovalRequestStageID, PermissionID)
SELECT @RequestStageId, PermissionID FROM finance.ApprovalPolicyStagePermission WHERE ApprovalStageID = @ApprovalStageId;
""", new { RequestStageId = requestStageId, ApprovalStageId = stage.ApprovalStageId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        // Logs the submission with the full request as its details, inside the same transaction as
        // the request.
        await InsertAuditAsync(connection, transaction, requestId, "Submitted", userId, request.CampusId, JsonSerializer.Serialize(request), cancellationToken).ConfigureAwait(false);
        // LoadRequestsAsync opens its own connection outside this transaction, so the commit must
        // happen first for it to see the new request.
        transaction.Commit();
        // An empty key list makes CanReview false, so the request is found through
        // SubmittedByUserID. Single is valid because the submitter is this user and campus access
        // was checked above.
        return (await LoadRequestsAsync(userId, Array.Empty<string>(), requestId, false, cancellationToken).ConfigureAwait(false)).Single();
    }

    /// <summary>
    /// The inbox lists only Pending requests whose current stage lists at least one of the caller's
    /// approval keys.
    /// </summary>
    public Task<IReadOnlyCollection<ApprovalRequestResponse>> GetInboxAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken) =>
        LoadRequestsAsync(userId, ApprovalPermissions(permissions), null, true, cancellationToken);

    /// <summary>
    /// History lists the caller's own submissions, or every request on an accessible campus if the
    /// caller holds any approval key.
    /// </summary>
    public Task<IReadOnlyCollection<ApprovalRequestResponse>> GetHistoryAsync(long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken) =>
        LoadRequestsAsync(userId, ApprovalPermissions(permissions), null, false, cancellationToken);

    /// <summary>
    /// Visibility follows the history rules. The result is null when the request is missing,
    /// outside the user's campuses, or not visible to the user.
    /// </summary>
    public async Task<ApprovalRequestHistoryResponse?> GetRequestAsync(long requestId, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
    {
        var requests = await LoadRequestsAsync(userId, ApprovalPermissions(permissions), requestId, false, cancellationToken).ConfigureAwait(false);
        if (requests.SingleOrDefault() is not { } request)
        {
            return null;
        }

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // DecidedBy falls back to the username when there is no person row. CONCAT turns the NULL
        // name parts into a single space, which NULLIF turns into NULL. A person with only a first
        // name keeps "First " instead. Decisions are listed oldest first.
        var decisions = (await connection.QueryAsync<ApprovalHistoryDecisionResponse>(new CommandDefinition("""
SELECT stage.StageName, decision.Decision,
       COALESCE(NULLIF(CONCAT(person.FirstName, N' ', person.LastName), N' '), appUser.Username) AS DecidedBy,
       permission.PermissionKey, decision.Remarks, decision.DecidedAt
FROM finance.ApprovalDecision decision
INNER JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestStageID = decision.ApprovalRequestStageID
INNER JOIN security.AppUser appUser ON appUser.UserID = decision.DecisionByUserID
LEFT JOIN core.Person person ON person.PersonID = appUser.PersonID
INNER JOIN security.Permission permission ON permission.PermissionID = decision.PermissionID
WHERE stage.ApprovalRequestID = @RequestId ORDER BY decision.DecidedAt;
""", new { RequestId = requestId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        return new ApprovalRequestHistoryResponse(request, decisions);
    }

    /// <summary>
    /// Records one decision for the request's current stage, then applies its effect: a rejection
    /// or return ends the request, and an approval may complete the stage, advance it, or finalize
    /// the workflow. All of this happens in one transaction.
    /// </summary>
    public async Task<ApprovalDecisionResponse> DecideAsync(long requestId, ApprovalDecisionRequest request, long userId, IReadOnlyCollection<string> permissions, CancellationToken cancellationToken)
    {
        var permissionKeys = ApprovalPermissions(permissions);
        // Fails before opening a connection when the caller holds no approval-type permission at
        // all.
        if (permissionKeys.Length == 0)
        {
            throw new InvalidOperationException("You do not hold an approval permission.");
        }

        // Normalize turns inputs such as " approved " or "REJECTED" into "Approved" and
        // "Rejected". Any other word goes to the approval branch below, but that branch only
        // counts rows stored as Approved.
        var normalizedDecision = Normalize(request.Decision);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // UPDLOCK with HOLDLOCK holds the request row until commit. A second decision on the same
        // request waits, then sees the updated status and stage. Finished requests have a NULL
        // CurrentSequenceNumber, so the stage join finds nothing and they report "not found".
        var current = await connection.QuerySingleOrDefaultAsync<CurrentRequestRow>(new CommandDefinition("""
SELECT request.ApprovalRequestID, request.WorkflowType, request.CampusID, request.Status, request.CurrentSequenceNumber, request.PayloadJson,
       stage.ApprovalRequestStageID, stage.CompletionMode, stage.MinimumApprovals
FROM finance.ApprovalRequest request WITH (UPDLOCK, HOLDLOCK)
INNER JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestID = request.ApprovalRequestID AND stage.SequenceNumber = request.CurrentSequenceNumber
WHERE request.ApprovalRequestID = @RequestId;
""", new { RequestId = requestId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Approval request was not found.");
        // Rejects requests that still have a current stage but are no longer Pending. The
        // case-insensitive comparison accepts any casing of the stored status.
        if (!current.Status.Equals("Pending", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("This approval request is no longer pending.");
        }

        // Access is checked against the request's own campus, not against anything the caller
        // supplies.
        await EnsureCampusAccessAsync(connection, transaction, userId, current.CampusId, cancellationToken).ConfigureAwait(false);
        // Picks one permission the stage lists and the user holds, the alphabetically first key,
        // and records the decision under it. This choice ignores earlier decisions, so repeat
        // decisions by the same user record the same key.
        var permission = await connection.QueryFirstOrDefaultAsync<EligiblePermissionRow>(new CommandDefinition("""
SELECT TOP(1) permission.PermissionID, permission.PermissionKey
FROM finance.ApprovalRequestStagePermission stagePermission
INNER JOIN security.Permission permission ON permission.PermissionID = stagePermission.PermissionID
WHERE stagePermission.ApprovalRequestStageID = @StageId AND permission.PermissionKey IN @PermissionKeys
ORDER BY permission.PermissionKey;
""", new { StageId = current.ApprovalRequestStageId, PermissionKeys = permissionKeys }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("You do not hold a permission required by the current approval stage.");
        // The decision is inserted before the counts below, so it is included in them. Remarks are
        // trimmed, and null remarks stay null.
        await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.ApprovalDecision (ApprovalRequestStageID, DecisionByUserID, PermissionID, Decision, Remarks)
VALUES (@StageId, @UserId, @PermissionId, @Decision, @Remarks);
""", new { StageId = current.ApprovalRequestStageId, UserId = userId, permission.PermissionId, Decision = normalizedDecision, Remarks = request.Remarks?.Trim() }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // These defaults describe a stage that still needs more approvals: the status stays
        // Pending at the same sequence, with no entity yet.
        long? entityId = null;
        int? nextSequence = current.CurrentSequenceNumber;
        var finalStatus = "Pending";
        // A rejection or return at any stage ends the whole request at once. Later stages are left
        // as Waiting.
        if (normalizedDecision is "Rejected" or "Returned")
        {
            finalStatus = normalizedDecision;
            nextSequence = null;
            await CompleteStageAndRequestAsync(connection, transaction, current, normalizedDecision, cancellationToken).ConfigureAwait(false);
            // Only payroll and procurement requests have a linked record to update. An expense
            // request has no expense row yet, so nothing else changes.
            await SynchronizeRejectedWorkflowAsync(connection, transaction, current, normalizedDecision, userId, cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // Counts the distinct approving users and the distinct approving permissions for this
            // stage, plus the number of permissions the stage lists. Only rows with Decision
            // Approved are counted.
            var counts = await connection.QuerySingleAsync<ApprovalCountRow>(new CommandDefinition("""
SELECT COUNT(DISTINCT decision.DecisionByUserID) AS UserApprovals,
       COUNT(DISTINCT decision.PermissionID) AS PermissionApprovals,
       (SELECT COUNT(1) FROM finance.ApprovalRequestStagePermission WHERE ApprovalRequestStageID = @StageId) AS RequiredPermissions
FROM finance.ApprovalDecision decision
WHERE decision.ApprovalRequestStageID = @StageId AND decision.Decision = N'Approved';
""", new { StageId = current.ApprovalRequestStageId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // In All mode (any casing), every listed permission must have an approval: with 2
            // listed and approvals under only 1, 1 ≥ 2 is false. Any other mode compares distinct
            // users with MinimumApprovals: with a minimum of 2, one user approving twice counts as
            // 1.
            var stageComplete = current.CompletionMode.Equals("All", StringComparison.OrdinalIgnoreCase)
                ? counts.PermissionApprovals >= counts.RequiredPermissions
                : counts.UserApprovals >= current.MinimumApprovals;
            if (stageComplete)
            {
                // Marks the completed stage before looking for the next one.
                await connection.ExecuteAsync(new CommandDefinition("UPDATE finance.ApprovalRequestStage SET Status = N'Approved', CompletedAt = SYSUTCDATETIME() WHERE ApprovalRequestStageID = @StageId;", new { StageId = current.ApprovalRequestStageId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                // MIN over no rows returns a single NULL, so a null result means the current stage
                // was the last. Sequence gaps such as 10 to 20 are handled.
                var nextStage = await connection.QueryFirstOrDefaultAsync<int?>(new CommandDefinition("SELECT MIN(SequenceNumber) FROM finance.ApprovalRequestStage WHERE ApprovalRequestID = @RequestId AND SequenceNumber > @CurrentSequence;", new { RequestId = requestId, CurrentSequence = current.CurrentSequenceNumber }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                if (nextStage is not null)
                {
                    nextSequence = nextStage;
                    // Moves the request's pointer to the next stage and opens that stage in the
                    // same batch, so the inbox query sees both changes together.
                    await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.ApprovalRequest SET CurrentSequenceNumber = @NextSequence WHERE ApprovalRequestID = @RequestId;
UPDATE finance.ApprovalRequestStage SET Status = N'Pending' WHERE ApprovalRequestID = @RequestId AND SequenceNumber = @NextSequence;
""", new { RequestId = requestId, NextSequence = nextStage }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                }
                else
                {
                    // Finalization runs before the request is marked Approved. If it throws, for
                    // example because of an unknown workflow type or a payroll run that is no
                    // longer Submitted, the decision and stage update roll back too.
                    entityId = await FinalizeWorkflowAsync(connection, transaction, current, userId, cancellationToken).ConfigureAwait(false);
                    finalStatus = "Approved";
                    nextSequence = null;
                    await connection.ExecuteAsync(new CommandDefinition("UPDATE finance.ApprovalRequest SET Status = N'Approved', CurrentSequenceNumber = NULL, EntityID = @EntityId, CompletedAt = SYSUTCDATETIME() WHERE ApprovalRequestID = @RequestId;", new { RequestId = requestId, EntityId = entityId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                }
            }
        }

        // The audit action is the normalized decision, and its details are the incoming decision
        // request serialized as JSON.
        await InsertAuditAsync(connection, transaction, requestId, normalizedDecision, userId, current.CampusId, JsonSerializer.Serialize(request), cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // nextSequence is the unchanged or advanced stage while the request is Pending, and null
        // once it is Rejected, Returned or Approved. entityId is set only on final approval.
        return new ApprovalDecisionResponse(requestId, finalStatus, nextSequence, entityId);
    }

    /// <summary>
    /// Each filter is optional: a null value disables that condition. Date bounds are inclusive and
    /// are passed as midnight DateTime values. Results are sorted newest first, with ExpenseID
    /// breaking ties.
    /// </summary>
    public async Task<IReadOnlyCollection<ExpenseRecordResponse>> GetExpensesAsync(long userId, long? campusId, DateOnly? fromDate, DateOnly? toDate, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<ExpenseRecordRow>(new CommandDefinition("""
SELECT expense.ExpenseID, expense.ExpenseDate, expense.CampusID, campus.CampusName, category.CategoryName,
       expense.VendorName, expense.Amount, expense.PaymentMode, expense.ReferenceNumber, expense.Description, expense.PostedJournalEntryID
FROM finance.ExpenseTransaction expense
INNER JOIN core.Campus campus ON campus.CampusID = expense.CampusID
INNER JOIN finance.ExpenseCategory category ON category.ExpenseCategoryID = expense.ExpenseCategoryID
INNER JOIN security.UserCampusAccess access ON access.CampusID = expense.CampusID AND access.UserID = @UserId AND access.IsActive = 1
WHERE (@CampusId IS NULL OR expense.CampusID = @CampusId)
  AND (@FromDate IS NULL OR expense.ExpenseDate >= @FromDate)
  AND (@ToDate IS NULL OR expense.ExpenseDate <= @ToDate)
ORDER BY expense.ExpenseDate DESC, expense.ExpenseID DESC;
""", new { UserId = userId, CampusId = campusId, FromDate = fromDate?.ToDateTime(TimeOnly.MinValue), ToDate = toDate?.ToDateTime(TimeOnly.MinValue) }, cancellationToken: cancellationToken)).ConfigureAwait(false))
            .Select(row => new ExpenseRecordResponse(row.ExpenseId, DateOnly.FromDateTime(row.ExpenseDate), row.CampusId, row.CampusName, row.CategoryName, row.VendorName, row.Amount, row.PaymentMode, row.ReferenceNumber, row.Description, row.PostedJournalEntryId)).ToArray();
    }

    /// <summary>
    /// Builds the data for an expense report in one round trip of seven queries. The categories
    /// query is not filtered by user or campus and includes inactive categories. The other six
    /// queries are limited to campuses the user can access and, when campusId is given, to that
    /// campus.
    /// </summary>
    public async Task<ExpenseReportSnapshotResponse> GetExpenseReportSnapshotAsync(long userId, long? campusId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Approval rows take their category, vendor and description from PayloadJson with
        // JSON_VALUE, because no expense row exists until final approval. TRY_CONVERT returns NULL
        // for a bad category value, so that row simply has no category. Global policies are
        // included even when a campus filter is set.
        await using var results = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT category.ExpenseCategoryID,category.CategoryName,category.ExpenseAccountID,account.AccountCode,account.AccountName,category.IsActive
FROM finance.ExpenseCategory category
LEFT JOIN finance.ChartOfAccount account ON account.AccountID=category.ExpenseAccountID;

SELECT expense.ExpenseID,expense.ExpenseDate,expense.ExpenseCategoryID,category.CategoryName,expense.CampusID,campus.CampusName,
 expense.VendorName,expense.Amount,expense.PaymentMode,expense.ReferenceNumber,expense.Description,expense.CreatedByStaffID,
 CASE WHEN staff.StaffID IS NULL THEN NULL ELSE CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN N'' ELSE N' '+person.LastName END) END CreatedBy,
 expense.PostedJournalEntryID,journal.JournalNumber,journal.PostedOn,journal.Status JournalStatus,
 COALESCE(journalTotal.JournalDebit,0) JournalDebit,COALESCE(journalTotal.JournalCredit,0) JournalCredit
FROM finance.ExpenseTransaction expense
INNER JOIN finance.ExpenseCategory category ON category.ExpenseCategoryID=expense.ExpenseCategoryID
INNER JOIN core.Campus campus ON campus.CampusID=expense.CampusID
INNER JOIN security.UserCampusAccess access ON access.CampusID=expense.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN core.Staff staff ON staff.StaffID=expense.CreatedByStaffID LEFT JOIN core.Person person ON person.PersonID=staff.PersonID
LEFT JOIN finance.JournalEntry journal ON journal.JournalEntryID=expense.PostedJournalEntryID
LEFT JOIN (SELECT JournalEntryID,SUM(DebitAmount) JournalDebit,SUM(CreditAmount) JournalCredit FROM finance.JournalLine GROUP BY JournalEntryID) journalTotal ON journalTotal.JournalEntryID=journal.JournalEntryID
WHERE (@CampusId IS NULL OR expense.CampusID=@CampusId);

SELECT request.ApprovalRequestID,request.ApprovalPolicyID,policy.PolicyName,request.CampusID,campus.CampusName,request.Amount,request.Status,
 request.CurrentSequenceNumber,currentStage.StageName CurrentStageName,request.EntityID,
 TRY_CONVERT(bigint,JSON_VALUE(request.PayloadJson,'$.ExpenseCategoryId')) ExpenseCategoryID,category.CategoryName,
 JSON_VALUE(request.PayloadJson,'$.VendorName') VendorName,JSON_VALUE(request.PayloadJson,'$.PaymentMode') PaymentMode,
 JSON_VALUE(request.PayloadJson,'$.ReferenceNumber') ReferenceNumber,JSON_VALUE(request.PayloadJson,'$.Description') Description,
 COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),submitter.Username) SubmittedBy,
 request.SubmittedAt,request.CompletedAt,COALESCE(stageCount.StageCount,0) StageCount,COALESCE(stageCount.CompletedStageCount,0) CompletedStageCount
FROM finance.ApprovalRequest request INNER JOIN finance.ApprovalPolicy policy ON policy.ApprovalPolicyID=request.ApprovalPolicyID
INNER JOIN core.Campus campus ON campus.CampusID=request.CampusID
INNER JOIN security.UserCampusAccess access ON access.CampusID=request.CampusID AND access.UserID=@UserId AND access.IsActive=1
INNER JOIN security.AppUser submitter ON submitter.UserID=request.SubmittedByUserID LEFT JOIN core.Person person ON person.PersonID=submitter.PersonID
LEFT JOIN finance.ApprovalRequestStage currentStage ON currentStage.ApprovalRequestID=request.ApprovalRequestID AND currentStage.SequenceNumber=request.CurrentSequenceNumber
LEFT JOIN finance.ExpenseCategory category ON category.ExpenseCategoryID=TRY_CONVERT(bigint,JSON_VALUE(request.PayloadJson,'$.ExpenseCategoryId'))
LEFT JOIN (SELECT ApprovalRequestID,COUNT(*) StageCount,SUM(CASE WHEN Status IN (N'Approved',N'Rejected',N'Returned') THEN 1 ELSE 0 END) CompletedStageCount FROM finance.ApprovalRequestStage GROUP BY ApprovalRequestID) stageCount ON stageCount.ApprovalRequestID=request.ApprovalRequestID
WHERE request.WorkflowType=N'Expense' AND (@CampusId IS NULL OR request.CampusID=@CampusId);

SELECT decision.ApprovalDecisionID,stage.ApprovalRequestID,stage.SequenceNumber,stage.StageName,decision.Decision,
 COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) DecidedBy,permission.PermissionKey,decision.Remarks,decision.DecidedAt
FROM finance.ApprovalDecision decision INNER JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestStageID=decision.ApprovalRequestStageID
INNER JOIN finance.ApprovalRequest request ON request.ApprovalRequestID=stage.ApprovalRequestID AND request.WorkflowType=N'Expense'
INNER JOIN security.UserCampusAccess access ON access.CampusID=request.CampusID AND access.UserID=@UserId AND access.IsActive=1
INNER JOIN security.AppUser appUser ON appUser.UserID=decision.DecisionByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
INNER JOIN security.Permission permission ON permission.PermissionID=decision.PermissionID
WHERE (@CampusId IS NULL OR request.CampusID=@CampusId);

SELECT journal.JournalEntryID,journal.JournalNumber,journal.JournalDate,journal.SourceID ExpenseID,journal.CampusID,campus.CampusName,
 journal.Status,journal.PostedOn,line.JournalLineID,line.AccountID,account.AccountCode,account.AccountName,account.AccountType,
 line.DebitAmount,line.CreditAmount,line.Description LineDescription
FROM finance.JournalEntry journal INNER JOIN finance.JournalLine line ON line.JournalEntryID=journal.JournalEntryID
INNER JOIN finance.ChartOfAccount account ON account.AccountID=line.AccountID LEFT JOIN core.Campus campus ON campus.CampusID=journal.CampusID
INNER JOIN security.UserCampusAccess access ON access.CampusID=journal.CampusID AND access.UserID=@UserId AND access.IsActive=1
WHERE journal.SourceType=N'Expense' AND (@CampusId IS NULL OR journal.CampusID=@CampusId);

SELECT policy.ApprovalPolicyID,policy.PolicyName,policy.CampusID,campus.CampusName,policy.MinAmount,policy.MaxAmount,policy.IsActive,
 COUNT(stage.ApprovalStageID) StageCount
FROM finance.ApprovalPolicy policy LEFT JOIN core.Campus campus ON campus.CampusID=policy.CampusID
LEFT JOIN finance.ApprovalPolicyStage stage ON stage.ApprovalPolicyID=policy.ApprovalPolicyID
WHERE policy.WorkflowType=N'Expense' AND (policy.CampusID IS NULL OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.CampusID=policy.CampusID AND access.UserID=@UserId AND access.IsActive=1))
  AND (@CampusId IS NULL OR policy.CampusID=@CampusId OR policy.CampusID IS NULL)
GROUP BY policy.ApprovalPolicyID,policy.PolicyName,policy.CampusID,campus.CampusName,policy.MinAmount,policy.MaxAmount,policy.IsActive;

SELECT audit.FinanceAuditEventID,audit.EntityID ApprovalRequestID,audit.ActionName,audit.PerformedByUserID,
 COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) PerformedBy,
 audit.CampusID,campus.CampusName,audit.OccurredAt,audit.DetailsJson
FROM finance.FinanceAuditEvent audit INNER JOIN finance.ApprovalRequest request ON request.ApprovalRequestID=audit.EntityID AND request.WorkflowType=N'Expense'
INNER JOIN security.UserCampusAccess access ON access.CampusID=request.CampusID AND access.UserID=@UserId AND access.IsActive=1
INNER JOIN security.AppUser appUser ON appUser.UserID=audit.PerformedByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
LEFT JOIN core.Campus campus ON campus.CampusID=audit.CampusID
WHERE audit.EntityType=N'ApprovalRequest' AND (@CampusId IS NULL OR request.CampusID=@CampusId);
""", new { UserId = userId, CampusId = campusId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The reads must follow the SELECT order in the batch. Changing one without the other maps
        // rows into the wrong types.
        var categories = (await results.ReadAsync<ExpenseReportCategoryRowResponse>()).ToArray();
        var expenses = (await results.ReadAsync<ExpenseReportTransactionRowResponse>()).ToArray();
        var approvals = (await results.ReadAsync<ExpenseReportApprovalRowResponse>()).ToArray();
        var decisions = (await results.ReadAsync<ExpenseReportDecisionRowResponse>()).ToArray();
        var journals = (await results.ReadAsync<ExpenseReportJournalRowResponse>()).ToArray();
        var policies = (await results.ReadAsync<ExpenseReportPolicyRowResponse>()).ToArray();
        var audits = (await results.ReadAsync<ExpenseReportAuditRowResponse>()).ToArray();
        return new ExpenseReportSnapshotResponse(categories, expenses, approvals, decisions, journals, policies, audits);
    }

    /// <summary>
    /// Shared by the submit reload, the inbox, the history and the single-request lookup. inboxOnly
    /// chooses between current-stage permission matching and submitter-or-reviewer visibility, and
    /// requestId, when set, narrows either mode to one request.
    /// </summary>
    private async Task<IReadOnlyCollection<ApprovalRequestResponse>> LoadRequestsAsync(long userId, string[] permissionKeys, long? requestId, bool inboxOnly, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // DISTINCT removes duplicate rows produced by the joins. CanReview is true when the caller
        // holds any approval key, and in history mode that shows every request on an accessible
        // campus.
        var rows = (await connection.QueryAsync<ApprovalRequestRow>(new CommandDefinition("""
SELECT DISTINCT request.ApprovalRequestID, request.WorkflowType, request.CampusID, campus.CampusName, request.Amount,
       request.Status, request.CurrentSequenceNumber, currentStage.StageName AS CurrentStageName,
       COALESCE(NULLIF(CONCAT(person.FirstName, N' ', person.LastName), N' '), submitter.Username) AS SubmittedBy,
       request.SubmittedAt, request.CompletedAt, request.EntityID, request.PayloadJson
FROM finance.ApprovalRequest request
INNER JOIN core.Campus campus ON campus.CampusID = request.CampusID
INNER JOIN security.UserCampusAccess access ON access.CampusID = request.CampusID AND access.UserID = @UserId AND access.IsActive = 1
INNER JOIN security.AppUser submitter ON submitter.UserID = request.SubmittedByUserID
LEFT JOIN core.Person person ON person.PersonID = submitter.PersonID
LEFT JOIN finance.ApprovalRequestStage currentStage ON currentStage.ApprovalRequestID = request.ApprovalRequestID AND currentStage.SequenceNumber = request.CurrentSequenceNumber
WHERE (@RequestId IS NULL OR request.ApprovalRequestID = @RequestId)
  AND ((@InboxOnly = 1 AND request.Status = N'Pending' AND EXISTS (
        SELECT 1 FROM finance.ApprovalRequestStagePermission stagePermission
        INNER JOIN security.Permission permission ON permission.PermissionID = stagePermission.PermissionID
        WHERE stagePermission.ApprovalRequestStageID = currentStage.ApprovalRequestStageID AND permission.PermissionKey IN @PermissionKeys))
       OR (@InboxOnly = 0 AND (request.SubmittedByUserID = @UserId OR @CanReview = 1)))
ORDER BY request.SubmittedAt DESC;
""", new { UserId = userId, RequestId = requestId, InboxOnly = inboxOnly, PermissionKeys = permissionKeys, CanReview = permissionKeys.Length != 0 }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // Returning early skips the permission query when there are no request IDs to look up.
        if (rows.Length == 0)
        {
            return [];
        }

        var requestIds = rows.Select(row => row.ApprovalRequestId).ToArray();
        // Collects the keys listed on each request's current stage. Finished requests have a NULL
        // current sequence and match nothing, and a lookup indexer returns an empty sequence for a
        // missing key.
        var permissions = (await connection.QueryAsync<RequestPermissionRow>(new CommandDefinition("""
SELECT stage.ApprovalRequestID, permission.PermissionKey
FROM finance.ApprovalRequestStage stage
INNER JOIN finance.ApprovalRequest request ON request.ApprovalRequestID = stage.ApprovalRequestID AND request.CurrentSequenceNumber = stage.SequenceNumber
INNER JOIN finance.ApprovalRequestStagePermission stagePermission ON stagePermission.ApprovalRequestStageID = stage.ApprovalRequestStageID
INNER JOIN security.Permission permission ON permission.PermissionID = stagePermission.PermissionID
WHERE stage.ApprovalRequestID IN @RequestIds;
""", new { RequestIds = requestIds }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToLookup(row => row.ApprovalRequestId, row => row.PermissionKey);
        return rows.Select(row =>
        {
            // The payload is read according to the workflow type. Payroll requests match neither
            // case, so their vendor and description are null. For procurement, the description is
            // the module name, "purchase order", then the order number.
            var expense = row.WorkflowType == "Expense" ? JsonSerializer.Deserialize<SubmitExpenseApprovalRequest>(row.PayloadJson) : null;
            var procurement = row.WorkflowType == "Procurement" ? JsonSerializer.Deserialize<ProcurementApprovalPayload>(row.PayloadJson) : null;
            return new ApprovalRequestResponse(row.ApprovalRequestId, row.WorkflowType, row.CampusId, row.CampusName, row.Amount,
                row.Status, row.CurrentSequenceNumber, row.CurrentStageName, row.SubmittedBy, row.SubmittedAt, row.CompletedAt,
                row.EntityId, expense?.VendorName ?? procurement?.SupplierName, expense?.Description ?? (procurement is null ? null : $"{procurement.PurposeModule} purchase order {procurement.PurchaseOrderNumber}"), permissions[row.ApprovalRequestId].ToArray());
        }).ToArray();
    }

    /// <summary>
    /// Runs on the caller's transaction, so a failed check throws before anything in that
    /// transaction is committed.
    /// </summary>
    private static async Task EnsureCampusAccessAsync(IDbConnection connection, IDbTransaction transaction, long userId, long campusId, CancellationToken cancellationToken)
    {
        if (await connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT COUNT(1) FROM security.UserCampusAccess WHERE UserID = @UserId AND CampusID = @CampusId AND IsActive = 1;", new { UserId = userId, CampusId = campusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) == 0)
        {
            throw new InvalidOperationException("You do not have access to this campus.");
        }
    }

    /// <summary>
    /// Gives the stage and the request the same final status and clears the request's current
    /// sequence. That NULL is what later keeps DecideAsync and the permission lookup from finding a
    /// current stage.
    /// </summary>
    private static async Task CompleteStageAndRequestAsync(IDbConnection connection, IDbTransaction transaction, CurrentRequestRow current, string status, CancellationToken cancellationToken) =>
        await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.ApprovalRequestStage SET Status = @Status, CompletedAt = SYSUTCDATETIME() WHERE ApprovalRequestStageID = @StageId;
UPDATE finance.ApprovalRequest SET Status = @Status, CurrentSequenceNumber = NULL, CompletedAt = SYSUTCDATETIME() WHERE ApprovalRequestID = @RequestId;
""", new { Status = status, StageId = current.ApprovalRequestStageId, RequestId = current.ApprovalRequestId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

    /// <summary>
    /// Creates the expense row from the approved payload and then posts it through
    /// AccountingPosting on the same connection and transaction. The new ExpenseID is returned and
    /// stored as the request's EntityID.
    /// </summary>
    private static async Task<long> CreateExpenseAsync(IDbConnection connection, IDbTransaction transaction, SubmitExpenseApprovalRequest request, CancellationToken cancellationToken)
    {
        var expenseId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ExpenseTransaction (ExpenseDate, ExpenseCategoryID, CampusID, VendorName, Amount, PaymentMode, ReferenceNumber, Description, CreatedByStaffID)
OUTPUT INSERTED.ExpenseID
VALUES (@ExpenseDate, @ExpenseCategoryId, @CampusId, @VendorName, @Amount, @PaymentMode, @ReferenceNumber, @Description, @CreatedByStaffId);
""", new
        {
            ExpenseDate = request.ExpenseDate.ToDateTime(TimeOnly.MinValue),
            request.ExpenseCategoryId,
            request.CampusId,
            request.VendorName,
            request.Amount,
            PaymentMode = request.PaymentMode.Trim(),
            request.ReferenceNumber,
            request.Description,
            request.CreatedByStaffId
        }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        await AccountingPosting.PostExpenseAsync(connection, transaction, expenseId, cancellationToken).ConfigureAwait(false);
        return expenseId;
    }

    /// <summary>
    /// Chooses what to create or approve from the workflow type, compared without regard to case,
    /// and returns that record's ID. Any other workflow type throws, which rolls back the whole
    /// decision.
    /// </summary>
    private static async Task<long> FinalizeWorkflowAsync(IDbConnection connection, IDbTransaction transaction, CurrentRequestRow current, long userId, CancellationToken cancellationToken)
    {
        if (current.WorkflowType.Equals("Expense", StringComparison.OrdinalIgnoreCase))
        {
            var request = JsonSerializer.Deserialize<SubmitExpenseApprovalRequest>(current.PayloadJson)
                ?? throw new InvalidOperationException("Expense payload is invalid.");
            return await CreateExpenseAsync(connection, transaction, request, cancellationToken).ConfigureAwait(false);
        }
        if (current.WorkflowType.Equals("Payroll", StringComparison.OrdinalIgnoreCase))
        {
            var payroll = JsonSerializer.Deserialize<SubmitPayrollApprovalRequest>(current.PayloadJson)
                ?? throw new InvalidOperationException("Payroll payload is invalid.");
            // The update only matches a run that is linked to this request and still Submitted.
            // Any row count other than 1 throws, so a run that was already changed blocks final
            // approval.
            if (await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.PayrollRun SET Status=N'Approved',ApprovedAt=SYSUTCDATETIME(),UpdatedByUserID=@UserId,UpdatedAt=SYSUTCDATETIME()
WHERE PayrollRunID=@PayrollRunId AND ApprovalRequestID=@ApprovalRequestId AND Status=N'Submitted';
""", new { payroll.PayrollRunId, ApprovalRequestId = current.ApprovalRequestId, UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) != 1)
            {
                throw new InvalidOperationException("The submitted payroll run could not be finalized.");
            }
            // Payroll gets its own audit event, as well as the finance audit written by
            // DecideAsync.
            await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.PayrollAuditEvent(PayrollRunID,ActionName,PerformedByUserID,DetailsJson)
VALUES(@PayrollRunId,N'Approved',@UserId,@DetailsJson);
""", new { payroll.PayrollRunId, UserId = userId, DetailsJson = JsonSerializer.Serialize(new { approvalRequestId = current.ApprovalRequestId }) }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            return payroll.PayrollRunId;
        }
        if (current.WorkflowType.Equals("Procurement", StringComparison.OrdinalIgnoreCase))
        {
            var procurement = JsonSerializer.Deserialize<ProcurementApprovalPayload>(current.PayloadJson)
                ?? throw new InvalidOperationException("Procurement payload is invalid.");
            // Same guard as payroll: the purchase order must belong to this request and still be
            // Submitted, and exactly one row must change.
            if (await connection.ExecuteAsync(new CommandDefinition("""
UPDATE inventory.PurchaseOrder
SET Status=N'Approved',ApprovedAt=SYSUTCDATETIME()
WHERE PurchaseOrderID=@PurchaseOrderId AND ApprovalRequestID=@ApprovalRequestId AND Status=N'Submitted';
""", new { procurement.PurchaseOrderId, ApprovalRequestId = current.ApprovalRequestId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) != 1)
            {
                throw new InvalidOperationException("The submitted purchase order could not be finalized.");
            }
            return procurement.PurchaseOrderId;
        }
        throw new InvalidOperationException($"Approval finalization is not implemented for workflow type '{current.WorkflowType}'.");
    }

    /// <summary>
    /// Gives the linked payroll run or purchase order the Rejected or Returned status of the
    /// decision. Expense and other workflow types have no linked record, so nothing changes for
    /// them.
    /// </summary>
    private static async Task SynchronizeRejectedWorkflowAsync(IDbConnection connection, IDbTransaction transaction, CurrentRequestRow current, string decision, long userId, CancellationToken cancellationToken)
    {
        if (current.WorkflowType.Equals("Payroll", StringComparison.OrdinalIgnoreCase))
        {
            var payroll = JsonSerializer.Deserialize<SubmitPayrollApprovalRequest>(current.PayloadJson)
                ?? throw new InvalidOperationException("Payroll payload is invalid.");
            // The audit insert runs even when the update matches no row, for example a run that is
            // no longer Submitted.
            await connection.ExecuteAsync(new CommandDefinition("""
UPDATE finance.PayrollRun SET Status=@Status,UpdatedByUserID=@UserId,UpdatedAt=SYSUTCDATETIME()
WHERE PayrollRunID=@PayrollRunId AND ApprovalRequestID=@ApprovalRequestId AND Status=N'Submitted';
INSERT INTO finance.PayrollAuditEvent(PayrollRunID,ActionName,PerformedByUserID,DetailsJson)
VALUES(@PayrollRunId,@Status,@UserId,@DetailsJson);
""", new { payroll.PayrollRunId, ApprovalRequestId = current.ApprovalRequestId, Status = decision, UserId = userId, DetailsJson = JsonSerializer.Serialize(new { approvalRequestId = current.ApprovalRequestId }) }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        else if (current.WorkflowType.Equals("Procurement", StringComparison.OrdinalIgnoreCase))
        {
            var procurement = JsonSerializer.Deserialize<ProcurementApprovalPayload>(current.PayloadJson)
                ?? throw new InvalidOperationException("Procurement payload is invalid.");
            // Unlike the finalize path, no row count is checked here, so a purchase order that no
            // longer matches is left unchanged without an error.
            await connection.ExecuteAsync(new CommandDefinition("""
UPDATE inventory.PurchaseOrder SET Status=@Status
WHERE PurchaseOrderID=@PurchaseOrderId AND ApprovalRequestID=@ApprovalRequestId AND Status=N'Submitted';
""", new { procurement.PurchaseOrderId, ApprovalRequestId = current.ApprovalRequestId, Status = decision }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Every audit row is recorded against the approval request, under its campus. It is written on
    /// the caller's transaction, so it commits or rolls back with the change it describes.
    /// </summary>
    private static Task InsertAuditAsync(IDbConnection connection, IDbTransaction transaction, long requestId, string action, long userId, long campusId, string detailsJson, CancellationToken cancellationToken) =>
        connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO finance.FinanceAuditEvent (EntityType, EntityID, ActionName, PerformedByUserID, CampusID, DetailsJson)
VALUES (N'ApprovalRequest', @RequestId, @Action, @UserId, @CampusId, @DetailsJson);
""", new { RequestId = requestId, Action = action, UserId = userId, CampusId = campusId, DetailsJson = detailsJson }, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Keeps keys under the "Finance.Approval." prefix plus the two exact approve keys, without
    /// regard to case, and removes duplicates keeping the first spelling. Example:
    /// "Finance.Approval.L1", "finance.approval.l1" and "Finance.View" give just
    /// "Finance.Approval.L1".
    /// </summary>
    private static string[] ApprovalPermissions(IEnumerable<string> permissions) =>
        permissions.Where(permission =>
            permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
    /// <summary>
    /// Trims the value, upper-cases the first character and lower-cases the rest. An empty or
    /// all-space value throws on the [0] index, and a null value throws on Trim.
    /// </summary>
    private static string Normalize(string value) => char.ToUpperInvariant(value.Trim()[0]) + value.Trim()[1..].ToLowerInvariant();
    /// <summary>
    /// These records are the row shapes that Dapper fills by matching column names, so renaming a
    /// property requires the matching SQL alias.
    /// </summary>
    private sealed record PolicyMatchRow(long ApprovalPolicyId);
    private sealed record PolicyStageSnapshotRow(long ApprovalStageId, int SequenceNumber, string StageName, string CompletionMode, int MinimumApprovals);
    private sealed record EligiblePermissionRow(long PermissionId, string PermissionKey);
    /// <summary>
    /// CurrentSequenceNumber is a non-nullable int because the query joins on the current stage, so
    /// only requests that still have a current stage produce a row.
    /// </summary>
    private sealed record CurrentRequestRow(long ApprovalRequestId, string WorkflowType, long CampusId, string Status, int CurrentSequenceNumber, string PayloadJson, long ApprovalRequestStageId, string CompletionMode, int MinimumApprovals);
    private sealed record ApprovalCountRow(int UserApprovals, int PermissionApprovals, int RequiredPermissions);
    private sealed record ApprovalRequestRow(long ApprovalRequestId, string WorkflowType, long CampusId, string CampusName, decimal Amount, string Status, int? CurrentSequenceNumber, string? CurrentStageName, string SubmittedBy, DateTime SubmittedAt, DateTime? CompletedAt, long? EntityId, string PayloadJson);
    private sealed record RequestPermissionRow(long ApprovalRequestId, string PermissionKey);
    private sealed record ExpenseRecordRow(long ExpenseId, DateTime ExpenseDate, long CampusId, string CampusName, string CategoryName, string VendorName, decimal Amount, string PaymentMode, string ReferenceNumber, string? Description, long? PostedJournalEntryId);
    /// <summary>
    /// The procurement PayloadJson is read with default JsonSerializer options, so its property
    /// names must match these exactly, including case.
    /// </summary>
    private sealed record ProcurementApprovalPayload(long PurchaseOrderId, long CampusId, decimal Amount, string PurchaseOrderNumber, string PurposeModule, string SupplierName);
}
