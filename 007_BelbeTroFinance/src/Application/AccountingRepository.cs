/*
 * Reads and maintains double-entry accounting data in SQL Server through Dapper: a multi-section
 * report snapshot, the chart of accounts, accounting periods, a trial balance, journal listing and
 * reversal, student search and per-student ledgers. Read methods go through the inherited
 * DapperRepository helpers. Write methods validate input in C#, open a connection and transaction,
 * then run T-SQL batches that THROW 51000 when a rule is broken; the exception leaves the
 * transaction uncommitted, so it is rolled back when disposed. Period changes add a
 * FinanceAuditEvent row in the same transaction and are reloaded through LoadAccountingPeriodAsync
 * and ToAccountingPeriodResponse, which GetAccountingPeriodsAsync also uses. Fee-payment reversals
 * are delegated to AccountingPosting.ReversePaymentAsync on the same connection and transaction.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Application;

/// <summary>
/// One class serves both the repository and the service interface, so callers of either share the
/// same queries and validation; the connection factory goes straight to the DapperRepository base.
/// </summary>
public sealed class AccountingRepository(IBelbeTroDbConnectionFactory connectionFactory)
    : DapperRepository(connectionFactory), IAccountingRepository, IAccountingService
{
    /// <summary>
    /// Builds the report in one database round trip with five result sets, then adds the chart of
    /// accounts and the periods from two further calls. A null campusId drops every campus filter.
    /// With a campus given, audit events and posting profiles that have no campus are still
    /// included, but journal lines, ledger rows and source documents must match the campus. Ledger
    /// rows and fee payments are matched on the student's current campus, not the campus at the
    /// time of the entry.
    /// </summary>
    public async Task<AccountingReportSnapshotResponse> GetAccountingReportSnapshotAsync(long? campusId, CancellationToken cancellationToken)
    {
        const string sql = """
SELECT entry.JournalEntryID,entry.JournalNumber,entry.JournalDate,entry.SourceType,entry.SourceID,entry.CampusID,campus.CampusName,
       entry.Description,entry.Status,entry.ReversalOfJournalEntryID,entry.PostedOn,
       CASE WHEN creator.StaffID IS NULL THEN NULL ELSE CONCAT(creatorPerson.FirstName,CASE WHEN creatorPerson.LastName IS NULL THEN N'' ELSE N' '+creatorPerson.LastName END) END CreatedBy,
       line.JournalLineID,line.AccountID,account.AccountCode,account.AccountName,account.AccountType,account.NormalBalance,
       line.StudentID,student.StudentCode,
       CASE WHEN student.StudentID IS NULL THEN NULL ELSE CONCAT(studentPerson.FirstName,CASE WHEN studentPerson.LastName IS NULL THEN N'' ELSE N' '+studentPerson.LastName END) END StudentName,
       line.DebitAmount,line.CreditAmount,line.Description LineDescription
FROM finance.JournalEntry entry INNER JOIN finance.JournalLine line ON line.JournalEntryID=entry.JournalEntryID
INNER JOIN finance.ChartOfAccount account ON account.AccountID=line.AccountID LEFT JOIN core.Campus campus ON campus.CampusID=entry.CampusID
LEFT JOIN core.Staff creator ON creator.StaffID=entry.CreatedByStaffID LEFT JOIN core.Person creatorPerson ON creatorPerson.PersonID=creator.PersonID
LEFT JOIN core.Student student ON student.StudentID=line.StudentID LEFT JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID
WHERE (@CampusId IS NULL OR entry.CampusID=@CampusId)
;

SELECT ledger.StudentLedgerEntryID,ledger.StudentID,student.StudentCode,
       CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN N'' ELSE N' '+person.LastName END) StudentName,
       student.CurrentCampusID CampusId,campus.CampusName,student.CurrentGradeLevelID GradeLevelId,grade.GradeName,
       student.CurrentSectionID SectionId,section.SectionName,ledger.EntryDate,ledger.EntryType,ledger.ReferenceType,ledger.ReferenceID,
       ledger.ReferenceNumber,ledger.Description,ledger.DebitAmount,ledger.CreditAmount,ledger.JournalEntryID
FROM finance.StudentLedgerEntry ledger INNER JOIN core.Student student ON student.StudentID=ledger.StudentID
INNER JOIN core.Person person ON person.PersonID=student.PersonID INNER JOIN core.Campus campus ON campus.CampusID=student.CurrentCampusID
INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=student.CurrentGradeLevelID LEFT JOIN core.Section section ON section.SectionID=student.CurrentSectionID
WHERE (@CampusId IS NULL OR student.CurrentCampusID=@CampusId)
;

SELECT audit.FinanceAuditEventID,audit.EntityType,audit.EntityID,audit.ActionName,audit.PerformedByUserID,
       CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN appUser.Username ELSE N' '+person.LastName END) PerformedBy,
       audit.CampusID,campus.CampusName,audit.OccurredAt,audit.DetailsJson
FROM finance.FinanceAuditEvent audit INNER JOIN security.AppUser appUser ON appUser.UserID=audit.PerformedByUserID
LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID LEFT JOIN core.Campus campus ON campus.CampusID=audit.CampusID
WHERE (@CampusId IS NULL OR audit.CampusID=@CampusId OR audit.CampusID IS NULL)
;

SELECT profile.PostingProfileID,profile.ProfileKey,profile.CampusID,campus.CampusName,profile.AccountID,
       account.AccountCode,account.AccountName,account.AccountType,profile.IsActive,profile.UpdatedAt,
       CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN appUser.Username ELSE N' '+person.LastName END) UpdatedBy
FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID=profile.AccountID
LEFT JOIN core.Campus campus ON campus.CampusID=profile.CampusID LEFT JOIN security.AppUser appUser ON appUser.UserID=profile.UpdatedByUserID
LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
WHERE (@CampusId IS NULL OR profile.CampusID=@CampusId OR profile.CampusID IS NULL)
;

SELECT N'FeeInvoice' SourceType,invoice.InvoiceID SourceId,invoice.InvoiceNumber SourceNumber,
       CAST(invoice.InvoiceDate AS datetime2) SourceDate,invoice.CampusID,campus.CampusName,invoice.TotalAmount Amount,
       invoice.Status SourceStatus,invoice.PostedJournalEntryID,
       CASE WHEN invoice.PostedJournalEntryID IS NULL THEN N'Unposted' ELSE N'Posted' END PostingStatus
FROM finance.FeeInvoice invoice INNER JOIN core.Campus campus ON campus.CampusID=invoice.CampusID
WHERE (@CampusId IS NULL OR invoice.CampusID=@CampusId)
UNION ALL
SELECT N'FeePayment',payment.PaymentID,payment.ReceiptNumber,payment.PaidOn,student.CurrentCampusID,campus.CampusName,payment.TotalPaid,
       payment.PaymentStatus,payment.PostedJournalEntryID,CASE WHEN payment.PostedJournalEntryID IS NULL THEN N'Unposted' ELSE N'Posted' END
FROM finance.FeePayment payment INNER JOIN core.Student student ON student.StudentID=payment.StudentID
INNER JOIN core.Campus campus ON campus.CampusID=student.CurrentCampusID
WHERE (@CampusId IS NULL OR student.CurrentCampusID=@CampusId)
UNION ALL
SELECT N'Expense',expense.ExpenseID,COALESCE(NULLIF(expense.ReferenceNumber,N''),CONCAT(N'EXP-',expense.ExpenseID)),
       CAST(expense.ExpenseDate AS datetime2),expense.CampusID,campus.CampusName,expense.Amount,N'Recorded',expense.PostedJournalEntryID,
       CASE WHEN expense.PostedJournalEntryID IS NULL THEN N'Unposted' ELSE N'Posted' END
FROM finance.ExpenseTransaction expense INNER JOIN core.Campus campus ON campus.CampusID=expense.CampusID
WHERE (@CampusId IS NULL OR expense.CampusID=@CampusId);
""";
        // The connection and the multi-result reader are disposed together when the method
        // returns.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var results = await connection.QueryMultipleAsync(new CommandDefinition(sql, new { CampusId = campusId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Dapper's grid reader must be read in the same order as the SELECTs in the batch: journal
        // lines, student ledger, audit events, posting profiles, then source controls. Swapping
        // two reads would map columns onto the wrong row type. Each journal row is one journal
        // line with its header fields repeated.
        var journalLines = (await results.ReadAsync<AccountingReportJournalRowResponse>().ConfigureAwait(false)).ToArray();
        var studentLedger = (await results.ReadAsync<AccountingReportStudentLedgerRowResponse>().ConfigureAwait(false)).ToArray();
        var auditEvents = (await results.ReadAsync<AccountingReportAuditRowResponse>().ConfigureAwait(false)).ToArray();
        var postingProfiles = (await results.ReadAsync<AccountingReportPostingProfileRowResponse>().ConfigureAwait(false)).ToArray();
        // Source controls combine invoices, payments and expenses through UNION ALL, so the column
        // names of the first SELECT define the mapping for all three. An expense with a blank
        // reference gets a number such as EXP-17 and always reports the status Recorded.
        var sourceControls = (await results.ReadAsync<AccountingReportSourceControlRowResponse>().ConfigureAwait(false)).ToArray();
        // These two lists are not filtered by campus, and the chart includes inactive accounts.
        var accounts = await GetChartOfAccountsAsync(true, cancellationToken).ConfigureAwait(false);
        var periods = await GetAccountingPeriodsAsync(cancellationToken).ConfigureAwait(false);
        return new AccountingReportSnapshotResponse(accounts, journalLines, studentLedger, periods, auditEvents, postingProfiles, sourceControls);
    }

    /// <summary>
    /// With includeInactive false, only active accounts are returned. ParentAccountCode comes from
    /// a self-join and is null for top-level accounts. Rows are ordered by account code.
    /// </summary>
    public async Task<IReadOnlyCollection<ChartOfAccountResponse>> GetChartOfAccountsAsync(bool includeInactive, CancellationToken cancellationToken)
    {
        const string sql = """
SELECT c.AccountID, c.AccountCode, c.AccountName, c.AccountType, c.NormalBalance,
       p.AccountCode AS ParentAccountCode, c.IsControlAccount, c.AllowDirectPosting, c.IsActive
FROM finance.ChartOfAccount c
LEFT JOIN finance.ChartOfAccount p ON p.AccountID = c.ParentAccountID
WHERE @IncludeInactive = 1 OR c.IsActive = 1
ORDER BY c.AccountCode;
""";
        var rows = await QueryAsync<ChartOfAccountResponse>(sql, new { IncludeInactive = includeInactive }, cancellationToken).ConfigureAwait(false);
        return rows.ToArray();
    }

    /// <summary>
    /// Returns every period, newest start date first. Rows are read as DateTime and converted to
    /// DateOnly by ToAccountingPeriodResponse.
    /// </summary>
    public async Task<IReadOnlyCollection<AccountingPeriodResponse>> GetAccountingPeriodsAsync(CancellationToken cancellationToken)
    {
        const string sql = """
SELECT period.AccountingPeriodID, period.PeriodName, period.StartDate, period.EndDate, period.Status, period.ClosedOn AS ClosedAt,
       CASE WHEN staff.StaffID IS NULL THEN NULL ELSE CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')) END AS ClosedBy
FROM finance.AccountingPeriod period
LEFT JOIN core.Staff staff ON staff.StaffID = period.ClosedByStaffID
LEFT JOIN core.Person person ON person.PersonID = staff.PersonID
ORDER BY period.StartDate DESC;
""";
        var rows = await QueryAsync<AccountingPeriodRow>(sql, cancellationToken: cancellationToken).ConfigureAwait(false);
        return rows.Select(ToAccountingPeriodResponse).ToArray();
    }

    /// <summary>
    /// Creates a period that always starts as Open. The name is trimmed, must not be blank and may
    /// have at most 80 characters. An end date equal to the start date is allowed, which gives a
    /// one-day period.
    /// </summary>
    public async Task<AccountingPeriodResponse> CreateAccountingPeriodAsync(
        CreateAccountingPeriodRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        var periodName = request.PeriodName?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(periodName)) throw new InvalidOperationException("Period name is required.");
        if (periodName.Length > 80) throw new InvalidOperationException("Period name cannot exceed 80 characters.");
        if (request.EndDate < request.StartDate) throw new InvalidOperationException("Period end date cannot be earlier than its start date.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The overlap test is inclusive at both ends: with an existing period of Jan 1–Jan 31, a
        // new period of Jan 31–Feb 28 is rejected because Jan 1 <= Feb 28 and Jan 31 >= Jan 31.
        // UPDLOCK with HOLDLOCK keeps the checked range locked until commit, so two concurrent
        // creates cannot both pass the check.
        const string sql = """
IF EXISTS (
    SELECT 1 FROM finance.AccountingPeriod WITH (UPDLOCK, HOLDLOCK)
    WHERE StartDate <= @EndDate AND EndDate >= @StartDate
)
    THROW 51000, 'Accounting periods cannot overlap.', 1;

INSERT INTO finance.AccountingPeriod (PeriodName, StartDate, EndDate, Status)
OUTPUT INSERTED.AccountingPeriodID
VALUES (@PeriodName, @StartDate, @EndDate, N'Open');
""";
        // ExecuteScalarAsync returns the identity from the OUTPUT clause.
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(sql, new { PeriodName = periodName, request.StartDate, request.EndDate }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The audit row carries no campus and records the trimmed name and both dates as JSON.
        const string audit = """
INSERT INTO finance.FinanceAuditEvent (EntityType, EntityID, ActionName, PerformedByUserID, DetailsJson)
VALUES (N'AccountingPeriod', @AccountingPeriodId, N'Created', @UserId, @DetailsJson);
""";
        await connection.ExecuteAsync(new CommandDefinition(
            audit,
            new
            {
                AccountingPeriodId = id,
                UserId = userId,
                DetailsJson = JsonSerializer.Serialize(new { PeriodName = periodName, request.StartDate, request.EndDate })
            },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The reload after Commit passes no transaction, so it must stay after Commit and not
        // before it.
        transaction.Commit();
        return await LoadAccountingPeriodAsync(connection, id, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Changes a period's status after normalising it and checking the allowed transitions in the
    /// batch. Open to Closed, Closed to Locked, Closed to Open and any same-status update are
    /// accepted. Locked to any other status and Open to Locked are refused, so a period must be
    /// closed before it can be locked and can never leave Locked.
    /// </summary>
    public async Task<AccountingPeriodResponse> SetAccountingPeriodStatusAsync(
        long accountingPeriodId,
        SetAccountingPeriodStatusRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        var status = request.Status?.Trim() ?? string.Empty;
        if (!new[] { "Open", "Closed", "Locked" }.Contains(status, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException("Period status must be Open, Closed, or Locked.");
        // Normalises the casing to match the stored values, for example "LOCKED" becomes "L" +
        // "ocked" = "Locked". The Contains check above guarantees that status is not empty here.
        status = char.ToUpperInvariant(status[0]) + status[1..].ToLowerInvariant();
        // A reason is required only when reopening; closing and locking may omit it.
        if (status == "Open" && string.IsNullOrWhiteSpace(request.Reason))
            throw new InvalidOperationException("A reason is required when reopening a period.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The row is locked with UPDLOCK and HOLDLOCK while it is read, so the transition checks
        // and the update see the same status. Reopening clears ClosedOn and ClosedByStaffID.
        // Otherwise COALESCE keeps the first closing time, so moving from Closed to Locked keeps
        // the original ClosedOn. The closer becomes the staff record linked to the user's person,
        // and the previous closer is kept if the user has none.
        const string sql = """
DECLARE @CurrentStatus NVARCHAR(20);
SELECT @CurrentStatus = Status FROM finance.AccountingPeriod WITH (UPDLOCK, HOLDLOCK)
WHERE AccountingPeriodID = @AccountingPeriodId;

IF @CurrentStatus IS NULL THROW 51000, 'Accounting period was not found.', 1;
IF @CurrentStatus = N'Locked' AND @Status <> N'Locked'
    THROW 51000, 'A locked accounting period cannot be reopened.', 1;
IF @CurrentStatus = N'Open' AND @Status = N'Locked'
    THROW 51000, 'Close the accounting period before locking it.', 1;

UPDATE finance.AccountingPeriod
SET Status = @Status,
    ClosedOn = CASE WHEN @Status = N'Open' THEN NULL ELSE COALESCE(ClosedOn, SYSUTCDATETIME()) END,
    ClosedByStaffID = CASE WHEN @Status = N'Open' THEN NULL ELSE COALESCE(
        (SELECT TOP(1) staff.StaffID
         FROM security.AppUser appUser
         INNER JOIN core.Staff staff ON staff.PersonID = appUser.PersonID
         WHERE appUser.UserID = @UserId), ClosedByStaffID) END
WHERE AccountingPeriodID = @AccountingPeriodId;
""";
        var changed = await connection.ExecuteAsync(new CommandDefinition(
            sql,
            new { AccountingPeriodId = accountingPeriodId, Status = status, UserId = userId },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // This guard covers an update that touched no row; the batch already throws when the
        // period does not exist.
        if (changed == 0) throw new InvalidOperationException("Accounting period was not found.");
        const string audit = """
INSERT INTO finance.FinanceAuditEvent (EntityType, EntityID, ActionName, PerformedByUserID, DetailsJson)
VALUES (N'AccountingPeriod', @AccountingPeriodId, N'StatusChanged', @UserId, @DetailsJson);
""";
        // The audit JSON holds the normalised status and the trimmed reason, which is null when
        // none was given.
        await connection.ExecuteAsync(new CommandDefinition(
            audit,
            new
            {
                AccountingPeriodId = accountingPeriodId,
                UserId = userId,
                DetailsJson = JsonSerializer.Serialize(new { Status = status, Reason = request.Reason?.Trim() })
            },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return await LoadAccountingPeriodAsync(connection, accountingPeriodId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reads a single period on a connection the caller supplies, outside any transaction.
    /// QuerySingleAsync throws if the id matches no row.
    /// </summary>
    private static async Task<AccountingPeriodResponse> LoadAccountingPeriodAsync(
        IDbConnection connection,
        long accountingPeriodId,
        CancellationToken cancellationToken)
    {
        const string sql = """
SELECT period.AccountingPeriodID, period.PeriodName, period.StartDate, period.EndDate, period.Status, period.ClosedOn AS ClosedAt,
       CASE WHEN staff.StaffID IS NULL THEN NULL ELSE CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')) END AS ClosedBy
FROM finance.AccountingPeriod period
LEFT JOIN core.Staff staff ON staff.StaffID = period.ClosedByStaffID
LEFT JOIN core.Person person ON person.PersonID = staff.PersonID
WHERE period.AccountingPeriodID = @AccountingPeriodId;
""";
        var row = await connection.QuerySingleAsync<AccountingPeriodRow>(new CommandDefinition(
            sql, new { AccountingPeriodId = accountingPeriodId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return ToAccountingPeriodResponse(row);
    }

    /// <summary>
    /// DateOnly.FromDateTime drops the time part of the stored start and end values. ClosedAt and
    /// ClosedBy pass through unchanged and are null for periods that have never been closed.
    /// </summary>
    private static AccountingPeriodResponse ToAccountingPeriodResponse(AccountingPeriodRow row)
    {
        return new AccountingPeriodResponse(
            row.AccountingPeriodId,
            row.PeriodName,
            DateOnly.FromDateTime(row.StartDate),
            DateOnly.FromDateTime(row.EndDate),
            row.Status,
            row.ClosedAt,
            row.ClosedBy);
    }

    /// <summary>
    /// A null id sends SaveChartOfAccountAsync down its insert branch.
    /// </summary>
    public Task<ChartOfAccountResponse> CreateChartOfAccountAsync(SaveChartOfAccountRequest request, CancellationToken cancellationToken)
        => SaveChartOfAccountAsync(null, request, cancellationToken);

    /// <summary>
    /// A supplied id sends SaveChartOfAccountAsync down its update branch, which also checks that
    /// the id exists.
    /// </summary>
    public Task<ChartOfAccountResponse> UpdateChartOfAccountAsync(
        long accountId,
        SaveChartOfAccountRequest request,
        CancellationToken cancellationToken)
        => SaveChartOfAccountAsync(accountId, request, cancellationToken);

    /// <summary>
    /// Validates and normalises an account, resolves its parent by code, then inserts or updates it
    /// and reads the result back, all in one transaction. Type and normal balance are compared
    /// without regard to case and then stored capitalised, for example "revenue" becomes "Revenue".
    /// The unique-code check in SQL raises a database error with message number 51000 to the
    /// caller, not an InvalidOperationException.
    /// </summary>
    private async Task<ChartOfAccountResponse> SaveChartOfAccountAsync(
        long? accountId,
        SaveChartOfAccountRequest request,
        CancellationToken cancellationToken)
    {
        var accountCode = request.AccountCode.Trim();
        var accountName = request.AccountName.Trim();
        var accountType = request.AccountType.Trim();
        var normalBalance = request.NormalBalance.Trim();
        if (string.IsNullOrWhiteSpace(accountCode) || string.IsNullOrWhiteSpace(accountName))
            throw new InvalidOperationException("Account code and name are required.");
        if (!new[] { "Asset", "Liability", "Equity", "Revenue", "Expense" }.Contains(accountType, StringComparer.OrdinalIgnoreCase))
            throw new InvalidOperationException("Account type is invalid.");
        if (!normalBalance.Equals("Debit", StringComparison.OrdinalIgnoreCase) && !normalBalance.Equals("Credit", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Normal balance must be Debit or Credit.");
        accountType = char.ToUpperInvariant(accountType[0]) + accountType[1..].ToLowerInvariant();
        normalBalance = char.ToUpperInvariant(normalBalance[0]) + normalBalance[1..].ToLowerInvariant();

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // A blank parent code means no parent. Otherwise the code is trimmed and looked up inside
        // the transaction, and a code with no match yields null, which the next check turns into
        // an error.
        long? parentId = string.IsNullOrWhiteSpace(request.ParentAccountCode)
            ? null
            : await connection.ExecuteScalarAsync<long?>(
                new CommandDefinition(
                    """
SELECT AccountID FROM finance.ChartOfAccount WHERE AccountCode = @ParentAccountCode;
""",
                    new { ParentAccountCode = request.ParentAccountCode.Trim() },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(request.ParentAccountCode) && parentId is null)
            throw new InvalidOperationException("Parent account code was not found.");

        long savedId;
        if (accountId is null)
        {
            // The duplicate check sees every existing account, including inactive ones. The new id
            // comes back through OUTPUT INSERTED.
            const string sql = """
IF EXISTS (SELECT 1 FROM finance.ChartOfAccount WHERE AccountCode = @AccountCode)
    THROW 51000, 'Account code already exists.', 1;
INSERT INTO finance.ChartOfAccount (AccountCode, AccountName, AccountType, NormalBalance, ParentAccountID,
    IsControlAccount, AllowDirectPosting, IsActive)
OUTPUT INSERTED.AccountID
VALUES (@AccountCode, @AccountName, @AccountType, @NormalBalance, @ParentAccountId,
    @IsControlAccount, @AllowDirectPosting, @IsActive);
""";
            savedId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
            {
                AccountCode = accountCode,
                AccountName = accountName,
                AccountType = accountType,
                NormalBalance = normalBalance,
                ParentAccountId = parentId,
                request.IsControlAccount,
                request.AllowDirectPosting,
                request.IsActive
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        else
        {
            // Only a direct self-reference is rejected here, by comparing the resolved parent id
            // with the account being saved.
            if (parentId == accountId) throw new InvalidOperationException("An account cannot be its own parent.");
            savedId = accountId.Value;
            // The duplicate check excludes the account itself, so an update can keep its own code
            // unchanged.
            const string sql = """
IF EXISTS (SELECT 1 FROM finance.ChartOfAccount WHERE AccountCode = @AccountCode AND AccountID <> @AccountId)
    THROW 51000, 'Account code already exists.', 1;
UPDATE finance.ChartOfAccount
SET AccountCode = @AccountCode, AccountName = @AccountName, AccountType = @AccountType, NormalBalance = @NormalBalance,
    ParentAccountID = @ParentAccountId, IsControlAccount = @IsControlAccount,
    AllowDirectPosting = @AllowDirectPosting, IsActive = @IsActive
WHERE AccountID = @AccountId;
""";
            var updated = await connection.ExecuteAsync(new CommandDefinition(sql, new
            {
                AccountId = savedId,
                AccountCode = accountCode,
                AccountName = accountName,
                AccountType = accountType,
                NormalBalance = normalBalance,
                ParentAccountId = parentId,
                request.IsControlAccount,
                request.AllowDirectPosting,
                request.IsActive
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // No row updated means the id does not exist. The throw leaves the transaction
            // uncommitted, so nothing is saved.
            if (updated == 0) throw new InvalidOperationException("Chart account was not found.");
        }

        // The read-back runs inside the transaction, before Commit, so it sees the new values and
        // the parent code as they will be stored.
        const string getSql = """
SELECT c.AccountID, c.AccountCode, c.AccountName, c.AccountType, c.NormalBalance,
       p.AccountCode AS ParentAccountCode, c.IsControlAccount, c.AllowDirectPosting, c.IsActive
FROM finance.ChartOfAccount c LEFT JOIN finance.ChartOfAccount p ON p.AccountID = c.ParentAccountID
WHERE c.AccountID = @AccountId;
""";
        // The transaction must be passed because it is still open on this connection; Commit
        // follows only after the read succeeds.
        var result = await connection.QuerySingleAsync<ChartOfAccountResponse>(new CommandDefinition(getSql, new { AccountId = savedId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return result;
    }

    /// <summary>
    /// Sums journal lines per account for an inclusive date range. Accounts with no lines in the
    /// range are omitted because of the inner join. Balance follows the account's normal side: for
    /// a debit-normal account with 500 debit and 200 credit it is 300, and with the same lines on a
    /// credit-normal account it is -300. The grand totals are added up in C# from the returned
    /// rows.
    /// </summary>
    public async Task<TrialBalanceResponse> GetTrialBalanceAsync(DateOnly fromDate, DateOnly toDate, CancellationToken cancellationToken)
    {
        if (toDate < fromDate) throw new InvalidOperationException("Trial balance end date cannot be earlier than start date.");
        const string sql = """
SELECT c.AccountCode, c.AccountName, c.AccountType,
       CAST(ISNULL(SUM(jl.DebitAmount), 0) AS DECIMAL(18,2)) AS DebitTotal,
       CAST(ISNULL(SUM(jl.CreditAmount), 0) AS DECIMAL(18,2)) AS CreditTotal,
       CAST(CASE WHEN c.NormalBalance = N'Debit'
            THEN ISNULL(SUM(jl.DebitAmount - jl.CreditAmount), 0)
            ELSE ISNULL(SUM(jl.CreditAmount - jl.DebitAmount), 0) END AS DECIMAL(18,2)) AS Balance
FROM finance.ChartOfAccount c
INNER JOIN finance.JournalLine jl ON jl.AccountID = c.AccountID
INNER JOIN finance.JournalEntry je ON je.JournalEntryID = jl.JournalEntryID
WHERE je.JournalDate BETWEEN @FromDate AND @ToDate
GROUP BY c.AccountCode, c.AccountName, c.AccountType, c.NormalBalance
ORDER BY c.AccountCode;
""";
        // Both bounds are passed as midnight DateTime values for BETWEEN.
        var rows = (await QueryAsync<TrialBalanceAccountResponse>(sql, new { FromDate = fromDate.ToDateTime(TimeOnly.MinValue), ToDate = toDate.ToDateTime(TimeOnly.MinValue) }, cancellationToken).ConfigureAwait(false)).ToArray();
        return new TrialBalanceResponse(fromDate, toDate, rows.Sum(x => x.DebitTotal), rows.Sum(x => x.CreditTotal), rows);
    }

    /// <summary>
    /// Lists journal headers with their lines in two queries: first up to take headers with their
    /// totals, then every line of those headers, matched up in memory. take is clamped to 1–500, so
    /// 0 becomes 1 and 1000 becomes 500. Unless the caller is a super admin, only entries whose
    /// campus the user has active access to are returned, and entries without a campus are hidden.
    /// Headers are sorted by descending id, and entries with no lines drop out of the first query's
    /// inner join.
    /// </summary>
    public async Task<IReadOnlyCollection<JournalEntryResponse>> GetJournalEntriesAsync(
        DateOnly? fromDate,
        DateOnly? toDate,
        string? sourceType,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        const string headerSql = """
SELECT TOP (@Take) je.JournalEntryID, je.JournalNumber, je.JournalDate, je.SourceType, je.SourceID,
       je.Description, je.Status, je.ReversalOfJournalEntryID,
       CAST(SUM(jl.DebitAmount) AS DECIMAL(18,2)) AS TotalDebit,
       CAST(SUM(jl.CreditAmount) AS DECIMAL(18,2)) AS TotalCredit
FROM finance.JournalEntry je
INNER JOIN finance.JournalLine jl ON jl.JournalEntryID = je.JournalEntryID
WHERE (@FromDate IS NULL OR je.JournalDate >= @FromDate)
  AND (@ToDate IS NULL OR je.JournalDate <= @ToDate)
  AND (@SourceType IS NULL OR je.SourceType = @SourceType)
  AND (@IsSuperAdmin = 1 OR (je.CampusID IS NOT NULL AND EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = je.CampusID AND access.IsActive = 1)))
GROUP BY je.JournalEntryID, je.JournalNumber, je.JournalDate, je.SourceType, je.SourceID,
         je.Description, je.Status, je.ReversalOfJournalEntryID
ORDER BY je.JournalEntryID DESC;
""";
        var headers = (await QueryAsync<JournalHeaderRecord>(headerSql, new
        {
            FromDate = fromDate?.ToDateTime(TimeOnly.MinValue),
            ToDate = toDate?.ToDateTime(TimeOnly.MinValue),
            SourceType = string.IsNullOrWhiteSpace(sourceType) ? null : sourceType.Trim(),
            Take = Math.Clamp(take, 1, 500),
            userId,
            isSuperAdmin
        }, cancellationToken).ConfigureAwait(false)).ToArray();
        // Returning early skips the second query when no header matched.
        if (headers.Length == 0) return [];

        const string lineSql = """
SELECT jl.JournalEntryID, jl.JournalLineID, c.AccountCode, c.AccountName, jl.StudentID,
       CASE WHEN jl.StudentID IS NULL THEN NULL ELSE CONCAT(p.FirstName, N' ', ISNULL(p.LastName, N'')) END AS StudentName,
       jl.DebitAmount, jl.CreditAmount, jl.Description
FROM finance.JournalLine jl
INNER JOIN finance.ChartOfAccount c ON c.AccountID = jl.AccountID
LEFT JOIN core.Student s ON s.StudentID = jl.StudentID
LEFT JOIN core.Person p ON p.PersonID = s.PersonID
WHERE jl.JournalEntryID IN @JournalEntryIds
ORDER BY jl.JournalEntryID DESC, jl.JournalLineID;
""";
        // Dapper expands the id array into one parameter per value for the IN list.
        var lines = await QueryAsync<JournalLineRecord>(lineSql, new
        {
            JournalEntryIds = headers.Select(x => x.JournalEntryId).ToArray()
        }, cancellationToken).ConfigureAwait(false);
        // Lines keep the query's JournalLineID order inside each group. JournalEntryId is used
        // only for grouping and is not part of JournalLineResponse.
        var byJournal = lines.GroupBy(x => x.JournalEntryId).ToDictionary(
            x => x.Key,
            x => (IReadOnlyCollection<JournalLineResponse>)x.Select(line => new JournalLineResponse(
                line.JournalLineId,
                line.AccountCode,
                line.AccountName,
                line.StudentId,
                line.StudentName,
                line.DebitAmount,
                line.CreditAmount,
                line.Description)).ToArray());

        // GetValueOrDefault with an empty collection means a header always carries a line list,
        // even if it is empty.
        return headers.Select(header => new JournalEntryResponse(
            header.JournalEntryId,
            header.JournalNumber,
            DateOnly.FromDateTime(header.JournalDate),
            header.SourceType,
            header.SourceId,
            header.Description,
            header.Status,
            header.TotalDebit,
            header.TotalCredit,
            header.ReversalOfJournalEntryId,
            byJournal.GetValueOrDefault(header.JournalEntryId, [])))
            .ToArray();
    }

    /// <summary>
    /// Creates a reversing journal for a posted entry in one transaction and returns the original
    /// id, the new id and the new journal number. The reason is trimmed and must be 1–400
    /// characters. Payment journals are reversed by AccountingPosting.ReversePaymentAsync; every
    /// other source, and a payment journal without a source id, uses the generic batch below.
    /// </summary>
    public async Task<JournalReversalResponse> ReverseJournalEntryAsync(
        long journalEntryId,
        ReverseJournalEntryRequest request,
        CancellationToken cancellationToken)
    {
        var reason = request.Reason?.Trim() ?? string.Empty;
        if (string.IsNullOrWhiteSpace(reason)) throw new InvalidOperationException("A reversal reason is required.");
        if (reason.Length > 400) throw new InvalidOperationException("The reversal reason cannot exceed 400 characters.");
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // UPDLOCK with HOLDLOCK on the source row makes concurrent reversals of the same entry
        // wait for each other, so the HasReversal flag read here still holds at commit.
        const string sourceSql = """
SELECT je.JournalEntryID, je.SourceType, je.SourceID, je.Status, je.ReversalOfJournalEntryID,
       CAST(CASE WHEN EXISTS (
           SELECT 1 FROM finance.JournalEntry reversal WHERE reversal.ReversalOfJournalEntryID = je.JournalEntryID
       ) THEN 1 ELSE 0 END AS BIT) AS HasReversal
FROM finance.JournalEntry je WITH (UPDLOCK, HOLDLOCK)
WHERE je.JournalEntryID = @JournalEntryId;
""";
        var source = await connection.QuerySingleOrDefaultAsync<JournalReversalSourceRecord>(
            new CommandDefinition(sourceSql, new { JournalEntryId = journalEntryId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Journal entry was not found.");
        // This check comes first, so any status other than Posted, as well as an entry that
        // already has a reversal, is reported as already reversed. A reversal journal that is
        // itself posted then fails the next check.
        if (!string.Equals(source.Status, "Posted", StringComparison.OrdinalIgnoreCase) || source.HasReversal)
            throw new InvalidOperationException("This journal entry has already been reversed.");
        if (source.ReversalOfJournalEntryId is not null)
            throw new InvalidOperationException("A reversal journal cannot be reversed again.");

        long reversalJournalEntryId;
        if (string.Equals(source.SourceType, "FeePayment", StringComparison.OrdinalIgnoreCase) && source.SourceId is not null)
        {
            reversalJournalEntryId = await AccountingPosting.ReversePaymentAsync(
                connection,
                transaction,
                source.SourceId.Value,
                reason,
                cancellationToken).ConfigureAwait(false);
        }
        else
        {
            // An invoice journal can be reversed only while its PaidAmount is zero, so its
            // receipts must be reversed first.
            if (string.Equals(source.SourceType, "FeeInvoice", StringComparison.OrdinalIgnoreCase) && source.SourceId is not null)
            {
                var paid = await connection.ExecuteScalarAsync<decimal>(new CommandDefinition(
                    "SELECT PaidAmount FROM finance.FeeInvoice WHERE InvoiceID = @SourceId;",
                    new { SourceId = source.SourceId.Value }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                if (paid > 0) throw new InvalidOperationException("A paid or partially paid invoice cannot be reversed. Reverse its receipts first.");
            }
            // Dates the reversal at the current UTC date and refuses it when that date lies in a
            // Closed or Locked period; a date outside every period is allowed. The header is first
            // inserted with a NEWID-based placeholder number, then renumbered to JE- plus the new
            // identity, for example JE-1042. Lines and student ledger rows are copied with debit
            // and credit swapped, so a 100 debit to cash becomes a 100 credit. If the source has
            // no lines, THROW undoes the header insert. The original is marked Reversed, an unpaid
            // source invoice is cancelled, and the final SELECT returns the new id as the scalar.
            const string reverseSql = """
DECLARE @ReversalDate DATE = CONVERT(date, SYSUTCDATETIME());
IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @ReversalDate BETWEEN StartDate AND EndDate AND Status <> N'Open')
    THROW 51000, 'The reversal date belongs to a closed accounting period.', 1;

DECLARE @ReversalJournalId BIGINT;
INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description, ReversalOfJournalEntryID)
SELECT CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @ReversalDate,
       N'JournalReversal', je.JournalEntryID, je.CampusID,
       CONCAT(N'Reversal of ', je.JournalNumber, N': ', @Reason), je.JournalEntryID
FROM finance.JournalEntry je
WHERE je.JournalEntryID = @JournalEntryId;
SET @ReversalJournalId = SCOPE_IDENTITY();
UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @ReversalJournalId) WHERE JournalEntryID = @ReversalJournalId;

INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
SELECT @ReversalJournalId, AccountID, StudentID, CreditAmount, DebitAmount,
       CONCAT(N'Reversal: ', ISNULL(Description, N''))
FROM finance.JournalLine
WHERE JournalEntryID = @JournalEntryId;

IF @@ROWCOUNT = 0 THROW 51000, 'The journal entry has no lines to reverse.', 1;

UPDATE finance.JournalEntry SET Status = N'Reversed' WHERE JournalEntryID = @JournalEntryId;

INSERT INTO finance.StudentLedgerEntry (StudentID, EntryDate, EntryType, ReferenceType, ReferenceID, ReferenceNumber,
    Description, DebitAmount, CreditAmount, JournalEntryID)
SELECT StudentID, @ReversalDate, LEFT(CONCAT(N'Reversal ', StudentLedgerEntryID), 30), N'JournalEntry', @JournalEntryId,
       CONCAT(N'JE-', @ReversalJournalId), CONCAT(N'Reversal: ', Description), CreditAmount, DebitAmount, @ReversalJournalId
FROM finance.StudentLedgerEntry
WHERE JournalEntryID = @JournalEntryId;

IF @SourceType = N'FeeInvoice' AND @SourceId IS NOT NULL
    UPDATE finance.FeeInvoice SET Status = N'Cancelled' WHERE InvoiceID = @SourceId AND PaidAmount = 0;

SELECT @ReversalJournalId;
""";
            reversalJournalEntryId = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(
                    reverseSql,
                    new
                    {
                        JournalEntryId = journalEntryId,
                        Reason = reason,
                        source.SourceType,
                        source.SourceId
                    },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        // Reading the number back works for both branches, including the payment reversal whose
        // numbering happens in AccountingPosting. A null result throws before Commit, so nothing
        // is saved in that case.
        var number = await connection.ExecuteScalarAsync<string>(new CommandDefinition(
                       """
SELECT JournalNumber FROM finance.JournalEntry WHERE JournalEntryID = @ReversalJournalEntryId;
""", new { ReversalJournalEntryId = reversalJournalEntryId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
                   ?? throw new InvalidOperationException("The reversal journal number could not be loaded.");
        transaction.Commit();
        return new JournalReversalResponse(journalEntryId, reversalJournalEntryId, number);
    }

    /// <summary>
    /// Looks up students who are not deactivated, ordered by name. take is clamped to 1–100. A
    /// blank search lists all students up to that limit. Otherwise a student matches when the
    /// trimmed text equals the numeric id, or appears anywhere in the code, the full name or the
    /// primary phone; for example "42" finds student 42 as well as any code, name or phone
    /// containing 42.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentLookupResponse>> SearchStudentsAsync(
        string? search,
        int take,
        CancellationToken cancellationToken)
    {
        const string sql = """
SELECT TOP (@Take) s.StudentID, s.StudentCode,
       CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
       c.CampusName, g.GradeName, sec.SectionName
FROM core.Student s
INNER JOIN core.Person p ON p.PersonID = s.PersonID
INNER JOIN core.Campus c ON c.CampusID = s.CurrentCampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
WHERE s.IsDeactivated = 0
  AND (@Search IS NULL
       OR CONVERT(NVARCHAR(20), s.StudentID) = @Search
       OR s.StudentCode LIKE CONCAT(N'%', @Search, N'%')
       OR CONCAT(ISNULL(p.FirstName, N''), N' ', ISNULL(p.LastName, N'')) LIKE CONCAT(N'%', @Search, N'%')
       OR p.PrimaryPhone LIKE CONCAT(N'%', @Search, N'%'))
ORDER BY p.FirstName, p.LastName, s.StudentID;
""";
        var normalizedSearch = string.IsNullOrWhiteSpace(search) ? null : search.Trim();
        var rows = await QueryAsync<StudentLookupResponse>(sql, new { Search = normalizedSearch, Take = Math.Clamp(take, 1, 100) }, cancellationToken)
            .ConfigureAwait(false);
        return rows.ToArray();
    }

    /// <summary>
    /// Returns null when the student id has no student row; otherwise returns the ledger rows in
    /// the date range with totals and a closing balance. The name query decides this, because
    /// CONCAT never yields null for an existing row.
    /// </summary>
    public async Task<StudentLedgerResponse?> GetStudentLedgerAsync(
        long studentId,
        DateOnly? fromDate,
        DateOnly? toDate,
        CancellationToken cancellationToken)
    {
        const string nameSql = """
SELECT CONCAT(p.FirstName, N' ', ISNULL(p.LastName, N''))
FROM core.Student s
INNER JOIN core.Person p ON p.PersonID = s.PersonID
WHERE s.StudentID = @StudentId;
""";
        var studentName = await QuerySingleOrDefaultAsync<string>(nameSql, new { StudentId = studentId }, cancellationToken)
            .ConfigureAwait(false);
        if (studentName is null) return null;

        // The running balance is computed over the student's whole history before the date filter
        // is applied. Example: a 100 debit on Jan 5 and a 40 credit on Feb 3, filtered from Feb 1,
        // return one row with RunningBalance 60. Ties on EntryDate are ordered by
        // StudentLedgerEntryID, so the balance sequence is repeatable.
        const string sql = """
WITH Ledger AS (
    SELECT sle.StudentLedgerEntryID, sle.EntryDate, sle.EntryType, sle.ReferenceType, sle.ReferenceID,
           sle.ReferenceNumber, sle.Description, sle.DebitAmount, sle.CreditAmount, sle.JournalEntryID,
           CAST(SUM(sle.DebitAmount - sle.CreditAmount) OVER (
               ORDER BY sle.EntryDate, sle.StudentLedgerEntryID ROWS UNBOUNDED PRECEDING) AS DECIMAL(18,2)) AS RunningBalance
    FROM finance.StudentLedgerEntry sle
    WHERE sle.StudentID = @StudentId
)
SELECT * FROM Ledger
WHERE (@FromDate IS NULL OR EntryDate >= @FromDate)
  AND (@ToDate IS NULL OR EntryDate <= @ToDate)
ORDER BY EntryDate, StudentLedgerEntryID;
""";
        var rows = (await QueryAsync<StudentLedgerEntryRecord>(sql, new
        {
            StudentId = studentId,
            FromDate = fromDate?.ToDateTime(TimeOnly.MinValue),
            ToDate = toDate?.ToDateTime(TimeOnly.MinValue)
        }, cancellationToken).ConfigureAwait(false)).ToArray();
        var entries = rows.Select(x => new StudentLedgerEntryResponse(
            x.StudentLedgerEntryId,
            DateOnly.FromDateTime(x.EntryDate),
            x.EntryType,
            x.ReferenceType,
            x.ReferenceId,
            x.ReferenceNumber,
            x.Description,
            x.DebitAmount,
            x.CreditAmount,
            x.RunningBalance,
            x.JournalEntryId)).ToArray();
        // The debit and credit totals cover only the filtered rows. The closing balance is the
        // last row's running balance, and it is 0 when no row falls in the range, even if earlier
        // history has a balance.
        return new StudentLedgerResponse(
            studentId,
            studentName,
            rows.Sum(x => x.DebitAmount),
            rows.Sum(x => x.CreditAmount),
            rows.Length == 0 ? 0 : rows[^1].RunningBalance,
            entries);
    }

    /// <summary>
    /// Dapper target for period queries; the date columns are read as DateTime and converted to
    /// DateOnly in ToAccountingPeriodResponse.
    /// </summary>
    private sealed class AccountingPeriodRow
    {
        public long AccountingPeriodId { get; init; }
        public string PeriodName { get; init; } = string.Empty;
        public DateTime StartDate { get; init; }
        public DateTime EndDate { get; init; }
        public string Status { get; init; } = string.Empty;
        public DateTime? ClosedAt { get; init; }
        public string? ClosedBy { get; init; }
    }

    /// <summary>
    /// Header row from the journal list query; TotalDebit and TotalCredit are the SQL sums of the
    /// entry's lines.
    /// </summary>
    private sealed class JournalHeaderRecord
    {
        public long JournalEntryId { get; init; }
        public string JournalNumber { get; init; } = string.Empty;
        public DateTime JournalDate { get; init; }
        public string SourceType { get; init; } = string.Empty;
        public long? SourceId { get; init; }
        public string Description { get; init; } = string.Empty;
        public string Status { get; init; } = string.Empty;
        public decimal TotalDebit { get; init; }
        public decimal TotalCredit { get; init; }
        public long? ReversalOfJournalEntryId { get; init; }
    }

    /// <summary>
    /// Locked source row for a reversal; HasReversal comes from the EXISTS test cast to BIT, and a
    /// non-null ReversalOfJournalEntryId marks the entry itself as a reversal.
    /// </summary>
    private sealed class JournalReversalSourceRecord
    {
        public long JournalEntryId { get; init; }
        public string SourceType { get; init; } = string.Empty;
        public long? SourceId { get; init; }
        public string Status { get; init; } = string.Empty;
        public long? ReversalOfJournalEntryId { get; init; }
        public bool HasReversal { get; init; }
    }

    /// <summary>
    /// Line row from the journal list query; JournalEntryId is kept only to group lines under their
    /// header.
    /// </summary>
    private sealed class JournalLineRecord
    {
        public long JournalEntryId { get; init; }
        public long JournalLineId { get; init; }
        public string AccountCode { get; init; } = string.Empty;
        public string AccountName { get; init; } = string.Empty;
        public long? StudentId { get; init; }
        public string? StudentName { get; init; }
        public decimal DebitAmount { get; init; }
        public decimal CreditAmount { get; init; }
        public string? Description { get; init; }
    }

    /// <summary>
    /// Ledger row whose RunningBalance is computed by the window function in SQL, not in C#.
    /// </summary>
    private sealed class StudentLedgerEntryRecord
    {
        public long StudentLedgerEntryId { get; init; }
        public DateTime EntryDate { get; init; }
        public string EntryType { get; init; } = string.Empty;
        public string ReferenceType { get; init; } = string.Empty;
        public long? ReferenceId { get; init; }
        public string ReferenceNumber { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
        public decimal DebitAmount { get; init; }
        public decimal CreditAmount { get; init; }
        public decimal RunningBalance { get; init; }
        public long JournalEntryId { get; init; }
    }
}
