/*
 * Turns fee invoices, fee payments, payment reversals, invoice write-offs and school expenses into
 * double-entry journal entries inside a transaction the caller supplies. Each method sends one
 * T-SQL batch through Dapper. The batch locks the source row, validates it, resolves accounts from
 * posting profiles and inserts a JournalEntry with balanced JournalLine rows. Student items also
 * get a StudentLedgerEntry. The batch then stamps the source row with the new journal id or
 * status, which makes later calls return early or be rejected. Each method returns the journal id
 * selected at the end of its batch, and nothing here commits or rolls back.
 */
using System.Data;
using Dapper;

namespace BelbeTro.Finance.Application;

/// <summary>
/// Every validation THROW (error 51000) runs before the first insert, so a rejected call writes no
/// rows, though the UPDLOCK/HOLDLOCK locks it took stay held until the caller's transaction ends.
/// An account lookup takes the first active PostingProfile whose ChartOfAccount is also active,
/// ranking a row for the campus above a campus-less row. A date inside a non-Open AccountingPeriod
/// is refused, while a date that matches no period row passes.
/// </summary>
internal static class AccountingPosting
{
    /// <summary>
    /// Posts an invoice's charge to the general ledger and the student ledger. The opening UPDLOCK,
    /// HOLDLOCK probe holds the invoice row lock until the caller's transaction ends, so two
    /// transactions posting the same invoice run one after the other. The second finds
    /// PostedJournalEntryID set and returns that id without writing.
    /// </summary>
    public static async Task<long> PostInvoiceAsync(IDbConnection connection, IDbTransaction transaction,
        long invoiceId, CancellationToken cancellationToken)
    {
        // Example: TotalAmount 1000 and DiscountAmount 100 give Net 900, so the entry debits
        // receivable 900 and the discount account 100 and credits revenue 1000, which balances;
        // the student ledger is charged 900. A discount equal to or above the total makes Net zero
        // or negative and is rejected, and the discount account is required only when Discount is
        // above zero. The NEWID-based JournalNumber fills the column at insert time, since the
        // identity is known only afterwards; it is then replaced with JE- plus the identity, so
        // 4521 becomes JE-4521.
        const string sql = """
            IF EXISTS (SELECT 1 FROM finance.FeeInvoice WITH (UPDLOCK, HOLDLOCK) WHERE InvoiceID = @InvoiceId AND PostedJournalEntryID IS NOT NULL)
            BEGIN
                SELECT PostedJournalEntryID FROM finance.FeeInvoice WHERE InvoiceID = @InvoiceId;
                RETURN;
            END;

            DECLARE @StudentId BIGINT, @CampusId BIGINT, @InvoiceNumber NVARCHAR(50), @InvoiceDate DATE,
                    @Gross DECIMAL(18,2), @Discount DECIMAL(18,2), @Net DECIMAL(18,2);
            SELECT @StudentId = StudentID, @CampusId = CampusID, @InvoiceNumber = InvoiceNumber, @InvoiceDate = InvoiceDate,
                   @Gross = TotalAmount, @Discount = DiscountAmount, @Net = TotalAmount - DiscountAmount
            FROM finance.FeeInvoice WITH (UPDLOCK, HOLDLOCK) WHERE InvoiceID = @InvoiceId;
            IF @StudentId IS NULL THROW 51000, 'Fee invoice was not found.', 1;
            IF @Net <= 0 THROW 51000, 'A fee invoice must have a positive net amount before posting.', 1;
            IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @InvoiceDate BETWEEN StartDate AND EndDate AND Status <> N'Open')
                THROW 51000, 'The invoice date belongs to a closed accounting period.', 1;

            DECLARE @Receivable BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeeInvoice.Receivable' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            DECLARE @Revenue BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeeInvoice.Revenue' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            DECLARE @DiscountAccount BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeeInvoice.Discount' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            IF @Receivable IS NULL OR @Revenue IS NULL OR (@Discount > 0 AND @DiscountAccount IS NULL)
                THROW 51000, 'Required fee accounting accounts are missing or inactive.', 1;

            DECLARE @JournalEntryId BIGINT;
            INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description)
            VALUES (CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @InvoiceDate, N'FeeInvoice', @InvoiceId, @CampusId,
                    CONCAT(N'Fee invoice ', @InvoiceNumber));
            SET @JournalEntryId = SCOPE_IDENTITY();
            UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @JournalEntryId) WHERE JournalEntryID = @JournalEntryId;

            INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
            VALUES (@JournalEntryId, @Receivable, @StudentId, @Net, 0, CONCAT(N'Receivable for ', @InvoiceNumber)),
                   (@JournalEntryId, @Revenue, NULL, 0, @Gross, CONCAT(N'Fee revenue for ', @InvoiceNumber));
            IF @Discount > 0
                INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
                VALUES (@JournalEntryId, @DiscountAccount, @StudentId, @Discount, 0, CONCAT(N'Fee concession for ', @InvoiceNumber));

            INSERT INTO finance.StudentLedgerEntry (StudentID, EntryDate, EntryType, ReferenceType, ReferenceID, ReferenceNumber,
                Description, DebitAmount, CreditAmount, JournalEntryID)
            VALUES (@StudentId, @InvoiceDate, N'Charge', N'FeeInvoice', @InvoiceId, @InvoiceNumber,
                    CONCAT(N'Fee invoice ', @InvoiceNumber), @Net, 0, @JournalEntryId);
            UPDATE finance.FeeInvoice SET PostedJournalEntryID = @JournalEntryId WHERE InvoiceID = @InvoiceId;
            SELECT @JournalEntryId;
            """;
        // ExecuteScalarAsync returns the first column of the first row, which is either the
        // existing PostedJournalEntryID from the early RETURN or the new @JournalEntryId; a THROW
        // in the batch surfaces here as an exception from the await.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            sql, new { InvoiceId = invoiceId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts a receipt: cash or bank is debited with the whole amount, and the credit is split
    /// between receivable for the allocated part and student advances for the rest. Like invoice
    /// posting, a payment that already has PostedJournalEntryID returns that id unchanged.
    /// </summary>
    public static async Task<long> PostPaymentAsync(IDbConnection connection, IDbTransaction transaction,
        long paymentId, CancellationToken cancellationToken)
    {
        // Example: TotalPaid 500 with allocations summing 350 gives a 500 debit to cash or bank, a
        // 350 credit to receivable and a 150 credit to advances. Allocated 0 skips the receivable
        // line, and Allocated equal to TotalPaid skips the advance line, so each account is
        // required only when its line is written. Allocations above TotalPaid are rejected. The
        // cash profile is chosen only when PaymentMode upper-cases to CASH, and any other mode,
        // NULL included, uses bank. The campus is the student's current one, and a NULL campus
        // matches only campus-less profiles.
        const string sql = """
            IF EXISTS (SELECT 1 FROM finance.FeePayment WITH (UPDLOCK, HOLDLOCK) WHERE PaymentID = @PaymentId AND PostedJournalEntryID IS NOT NULL)
            BEGIN
                SELECT PostedJournalEntryID FROM finance.FeePayment WHERE PaymentID = @PaymentId;
                RETURN;
            END;

            DECLARE @StudentId BIGINT, @ReceiptNumber NVARCHAR(50), @PaidOn DATE, @PaymentMode NVARCHAR(30),
                    @TotalPaid DECIMAL(18,2), @Allocated DECIMAL(18,2), @CampusId BIGINT;
            SELECT @StudentId = fp.StudentID, @ReceiptNumber = fp.ReceiptNumber, @PaidOn = CONVERT(date, fp.PaidOn),
                   @PaymentMode = fp.PaymentMode, @TotalPaid = fp.TotalPaid,
                   @CampusId = (SELECT TOP(1) CurrentCampusID FROM core.Student WHERE StudentID = fp.StudentID)
            FROM finance.FeePayment fp WITH (UPDLOCK, HOLDLOCK) WHERE fp.PaymentID = @PaymentId;
            SELECT @Allocated = ISNULL(SUM(AmountApplied), 0) FROM finance.FeePaymentAllocation WHERE PaymentID = @PaymentId;
            IF @StudentId IS NULL THROW 51000, 'Fee payment was not found.', 1;
            IF @TotalPaid <= 0 OR @Allocated > @TotalPaid THROW 51000, 'Fee payment amounts are invalid for posting.', 1;
            IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @PaidOn BETWEEN StartDate AND EndDate AND Status <> N'Open')
                THROW 51000, 'The payment date belongs to a closed accounting period.', 1;

            DECLARE @PaymentProfileKey NVARCHAR(80) = CASE WHEN UPPER(@PaymentMode) = N'CASH' THEN N'FeePayment.Cash' ELSE N'FeePayment.Bank' END;
            DECLARE @CashBank BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = @PaymentProfileKey AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            DECLARE @Receivable BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeePayment.Receivable' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            DECLARE @Advances BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeePayment.Advance' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            IF @CashBank IS NULL OR (@Allocated > 0 AND @Receivable IS NULL) OR (@TotalPaid > @Allocated AND @Advances IS NULL)
                THROW 51000, 'Required receipt accounting accounts are missing or inactive.', 1;

            DECLARE @JournalEntryId BIGINT;
            INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description)
            VALUES (CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @PaidOn, N'FeePayment', @PaymentId, @CampusId,
                    CONCAT(N'Fee receipt ', @ReceiptNumber));
            SET @JournalEntryId = SCOPE_IDENTITY();
            UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @JournalEntryId) WHERE JournalEntryID = @JournalEntryId;
            INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
            VALUES (@JournalEntryId, @CashBank, NULL, @TotalPaid, 0, CONCAT(@PaymentMode, N' receipt ', @ReceiptNumber));
            IF @Allocated > 0
                INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
                VALUES (@JournalEntryId, @Receivable, @StudentId, 0, @Allocated, CONCAT(N'Fee allocation ', @ReceiptNumber));
            IF @TotalPaid > @Allocated
                INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
                VALUES (@JournalEntryId, @Advances, @StudentId, 0, @TotalPaid - @Allocated, CONCAT(N'Unallocated student advance ', @ReceiptNumber));

            INSERT INTO finance.StudentLedgerEntry (StudentID, EntryDate, EntryType, ReferenceType, ReferenceID, ReferenceNumber,
                Description, DebitAmount, CreditAmount, JournalEntryID)
            VALUES (@StudentId, @PaidOn, N'Payment', N'FeePayment', @PaymentId, @ReceiptNumber,
                    CONCAT(@PaymentMode, N' fee receipt ', @ReceiptNumber), 0, @TotalPaid, @JournalEntryId);
            UPDATE finance.FeePayment SET PostedJournalEntryID = @JournalEntryId, PaymentStatus = N'Posted' WHERE PaymentID = @PaymentId;
            SELECT @JournalEntryId;
            """;
        // Returns the existing or new journal id; the Posted status set at the end of the batch is
        // the state ReversePaymentAsync requires before it will reverse the payment.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            sql, new { PaymentId = paymentId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Writes off an open invoice's remaining BalanceAmount against bad-debt expense, dated with
    /// the current UTC date rather than the invoice date. There is no early return: the batch
    /// accepts only Status Open and then sets Status to Bad Debt, so a repeat call throws instead
    /// of returning the earlier journal id.
    /// </summary>
    public static async Task<long> PostInvoiceBadDebtAsync(IDbConnection connection, IDbTransaction transaction,
        long invoiceId, string reason, CancellationToken cancellationToken)
    {
        // Example: BalanceAmount 250 produces a 250 debit to bad-debt expense, a 250 credit to
        // receivable tagged with the student, and a 250 credit line in the student ledger. A
        // missing invoice and one whose status is not Open both leave @StudentId NULL and give the
        // same error. CONCAT treats a NULL @Reason as an empty string, so the descriptions still
        // build.
        const string sql = """
            DECLARE @StudentId BIGINT, @CampusId BIGINT, @InvoiceNumber NVARCHAR(50), @Outstanding DECIMAL(18,2), @WriteOffDate DATE = CONVERT(date, SYSUTCDATETIME());
            SELECT @StudentId = StudentID, @CampusId = CampusID, @InvoiceNumber = InvoiceNumber, @Outstanding = BalanceAmount
            FROM finance.FeeInvoice WITH (UPDLOCK, HOLDLOCK)
            WHERE InvoiceID = @InvoiceId AND Status = N'Open';
            IF @StudentId IS NULL THROW 51000, 'Only an open fee invoice can be written off.', 1;
            IF @Outstanding <= 0 THROW 51000, 'The fee invoice has no outstanding balance to write off.', 1;
            IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @WriteOffDate BETWEEN StartDate AND EndDate AND Status <> N'Open')
                THROW 51000, 'The write-off date belongs to a closed accounting period.', 1;

            DECLARE @Receivable BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeeBadDebt.Receivable' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            DECLARE @BadDebtExpense BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = N'FeeBadDebt.Expense' AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            IF @Receivable IS NULL OR @BadDebtExpense IS NULL
                THROW 51000, 'Required bad-debt accounting accounts are missing or inactive.', 1;

            DECLARE @JournalEntryId BIGINT;
            INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description)
            VALUES (CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @WriteOffDate, N'FeeInvoiceBadDebt', @InvoiceId, @CampusId,
                    CONCAT(N'Bad debt write-off for ', @InvoiceNumber, N': ', @Reason));
            SET @JournalEntryId = SCOPE_IDENTITY();
            UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @JournalEntryId) WHERE JournalEntryID = @JournalEntryId;

            INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
            VALUES (@JournalEntryId, @BadDebtExpense, NULL, @Outstanding, 0, CONCAT(N'Bad debt expense for ', @InvoiceNumber)),
                   (@JournalEntryId, @Receivable, @StudentId, 0, @Outstanding, CONCAT(N'Receivable write-off for ', @InvoiceNumber));

            INSERT INTO finance.StudentLedgerEntry (StudentID, EntryDate, EntryType, ReferenceType, ReferenceID, ReferenceNumber,
                Description, DebitAmount, CreditAmount, JournalEntryID)
            VALUES (@StudentId, @WriteOffDate, N'Bad Debt', N'FeeInvoice', @InvoiceId, @InvoiceNumber,
                    CONCAT(N'Bad debt write-off: ', @Reason), 0, @Outstanding, @JournalEntryId);

            UPDATE finance.FeeInvoice SET Status = N'Bad Debt' WHERE InvoiceID = @InvoiceId;
            SELECT @JournalEntryId;
            """;
        // The reason is passed as a command parameter, so it is bound into both descriptions
        // rather than spliced into the SQL text.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            sql, new { InvoiceId = invoiceId, Reason = reason }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Reverses a posted payment by mirroring its original journal lines into a new entry linked
    /// through ReversalOfJournalEntryID. It then recomputes paid amounts and statuses for the
    /// invoices the payment was allocated to. Only Posted payments qualify, and the batch sets the
    /// status to Reversed, so a second call throws.
    /// </summary>
    public static async Task<long> ReversePaymentAsync(IDbConnection connection, IDbTransaction transaction,
        long paymentId, string reason, CancellationToken cancellationToken)
    {
        // @PaidOn holds today's UTC date, which is the reversal date checked against closed
        // periods. Each original line is copied with DebitAmount and CreditAmount swapped, so a
        // 500 cash debit becomes a 500 credit. PaymentStatus must become Reversed before the
        // invoice update, because the CROSS APPLY sums only allocations of payments still Posted.
        // Example: an invoice with TotalAmount 1000 and DiscountAmount 100 holds 400 from this
        // payment and 300 from another posted one, so it drops to PaidAmount 300 and Partially
        // Paid. With no other payment it falls to 0 and Open, and 900 would give Paid.
        const string sql = """
            DECLARE @OriginalJournalId BIGINT, @StudentId BIGINT, @ReceiptNumber NVARCHAR(50), @PaidOn DATE, @CampusId BIGINT;
            SELECT @OriginalJournalId = fp.PostedJournalEntryID, @StudentId = fp.StudentID, @ReceiptNumber = fp.ReceiptNumber,
                   @PaidOn = CONVERT(date, SYSUTCDATETIME()), @CampusId = (SELECT TOP(1) CurrentCampusID FROM core.Student WHERE StudentID = fp.StudentID)
            FROM finance.FeePayment fp WITH (UPDLOCK, HOLDLOCK)
            WHERE fp.PaymentID = @PaymentId AND fp.PaymentStatus = N'Posted';
            IF @OriginalJournalId IS NULL THROW 51000, 'Only a posted payment can be reversed.', 1;
            IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @PaidOn BETWEEN StartDate AND EndDate AND Status <> N'Open')
                THROW 51000, 'The reversal date belongs to a closed accounting period.', 1;

            DECLARE @ReversalJournalId BIGINT;
            INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description, ReversalOfJournalEntryID)
            VALUES (CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @PaidOn, N'FeePaymentReversal', @PaymentId, @CampusId,
                    CONCAT(N'Reversal of fee receipt ', @ReceiptNumber, N': ', @Reason), @OriginalJournalId);
            SET @ReversalJournalId = SCOPE_IDENTITY();
            UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @ReversalJournalId) WHERE JournalEntryID = @ReversalJournalId;
            INSERT INTO finance.JournalLine (JournalEntryID, AccountID, StudentID, DebitAmount, CreditAmount, Description)
            SELECT @ReversalJournalId, AccountID, StudentID, CreditAmount, DebitAmount, CONCAT(N'Reversal: ', ISNULL(Description, N''))
            FROM finance.JournalLine WHERE JournalEntryID = @OriginalJournalId;
            UPDATE finance.JournalEntry SET Status = N'Reversed' WHERE JournalEntryID = @OriginalJournalId;
            UPDATE finance.FeePayment SET PaymentStatus = N'Reversed', ReversalJournalEntryID = @ReversalJournalId,
                ReversedOn = SYSUTCDATETIME(), ReversalReason = @Reason WHERE PaymentID = @PaymentId;

            DECLARE @Amount DECIMAL(18,2) = (SELECT TotalPaid FROM finance.FeePayment WHERE PaymentID = @PaymentId);
            INSERT INTO finance.StudentLedgerEntry (StudentID, EntryDate, EntryType, ReferenceType, ReferenceID, ReferenceNumber,
                Description, DebitAmount, CreditAmount, JournalEntryID)
            VALUES (@StudentId, @PaidOn, N'Payment Reversal', N'FeePayment', @PaymentId, @ReceiptNumber,
                    CONCAT(N'Reversal of fee receipt ', @ReceiptNumber), @Amount, 0, @ReversalJournalId);

            UPDATE fi
            SET PaidAmount = applied.TotalApplied,
                Status = CASE WHEN applied.TotalApplied <= 0 THEN N'Open'
                              WHEN applied.TotalApplied >= fi.TotalAmount - fi.DiscountAmount THEN N'Paid'
                              ELSE N'Partially Paid' END
            FROM finance.FeeInvoice fi
            CROSS APPLY (
                SELECT ISNULL(SUM(CASE WHEN fp.PaymentStatus = N'Posted' THEN fpa.AmountApplied ELSE 0 END), 0) AS TotalApplied
                FROM finance.FeePaymentAllocation fpa
                INNER JOIN finance.FeePayment fp ON fp.PaymentID = fpa.PaymentID
                WHERE fpa.InvoiceID = fi.InvoiceID
            ) applied
            WHERE EXISTS (SELECT 1 FROM finance.FeePaymentAllocation pa WHERE pa.PaymentID = @PaymentId AND pa.InvoiceID = fi.InvoiceID);
            SELECT @ReversalJournalId;
            """;
        // The student ledger is debited with the payment's TotalPaid, offsetting the credit its
        // posting wrote, and the call returns the new reversal journal id rather than the original
        // one.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            sql, new { PaymentId = paymentId, Reason = reason }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Posts a school expense by debiting the category's expense account and crediting cash or bank
    /// for the same amount, with no student ledger entry; an expense that already has
    /// PostedJournalEntryID returns that id unchanged.
    /// </summary>
    public static async Task<long> PostExpenseAsync(IDbConnection connection, IDbTransaction transaction,
        long expenseId, CancellationToken cancellationToken)
    {
        // The INNER JOIN to ExpenseCategory means a missing category leaves @Amount NULL and
        // reports the expense as not found. Description falls back to the category name when the
        // expense has none. Example: Amount 1200 paid in cash debits the category's account 1200
        // and credits the Expense.Payment.Cash account 1200; any mode other than CASH after
        // upper-casing uses the bank profile. The expense account comes straight from the
        // category, whereas the payment account is resolved through posting profiles, and
        // CreatedByStaffID is copied onto the journal.
        const string sql = """
            IF EXISTS (SELECT 1 FROM finance.ExpenseTransaction WITH (UPDLOCK, HOLDLOCK) WHERE ExpenseID = @ExpenseId AND PostedJournalEntryID IS NOT NULL)
            BEGIN
                SELECT PostedJournalEntryID FROM finance.ExpenseTransaction WHERE ExpenseID = @ExpenseId;
                RETURN;
            END;

            DECLARE @ExpenseDate DATE, @CampusId BIGINT, @Amount DECIMAL(18,2), @PaymentMode NVARCHAR(30),
                    @Description NVARCHAR(500), @ExpenseAccountId BIGINT, @CreatedByStaffId BIGINT;
            SELECT @ExpenseDate = expense.ExpenseDate, @CampusId = expense.CampusID, @Amount = expense.Amount,
                   @PaymentMode = expense.PaymentMode, @Description = ISNULL(expense.Description, category.CategoryName),
                   @ExpenseAccountId = category.ExpenseAccountID, @CreatedByStaffId = expense.CreatedByStaffID
            FROM finance.ExpenseTransaction expense WITH (UPDLOCK, HOLDLOCK)
            INNER JOIN finance.ExpenseCategory category ON category.ExpenseCategoryID = expense.ExpenseCategoryID
            WHERE expense.ExpenseID = @ExpenseId;
            IF @Amount IS NULL THROW 51000, 'Expense transaction was not found.', 1;
            IF @Amount <= 0 THROW 51000, 'Expense amount must be greater than zero.', 1;
            IF @ExpenseAccountId IS NULL THROW 51000, 'The expense category is not linked to an expense account.', 1;
            IF EXISTS (SELECT 1 FROM finance.AccountingPeriod WHERE @ExpenseDate BETWEEN StartDate AND EndDate AND Status <> N'Open')
                THROW 51000, 'The expense date belongs to a closed accounting period.', 1;

            DECLARE @PaymentProfileKey NVARCHAR(80) = CASE WHEN UPPER(@PaymentMode) = N'CASH' THEN N'Expense.Payment.Cash' ELSE N'Expense.Payment.Bank' END;
            DECLARE @CashBankId BIGINT = (SELECT TOP(1) profile.AccountID FROM finance.PostingProfile profile INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID AND account.IsActive = 1 WHERE profile.ProfileKey = @PaymentProfileKey AND profile.IsActive = 1 AND (profile.CampusID = @CampusId OR profile.CampusID IS NULL) ORDER BY CASE WHEN profile.CampusID = @CampusId THEN 0 ELSE 1 END);
            IF @CashBankId IS NULL THROW 51000, 'The expense payment account is missing or inactive.', 1;

            DECLARE @JournalEntryId BIGINT;
            INSERT INTO finance.JournalEntry (JournalNumber, JournalDate, SourceType, SourceID, CampusID, Description, CreatedByStaffID)
            VALUES (CONCAT(N'JE-', REPLACE(CONVERT(NVARCHAR(36), NEWID()), N'-', N'')), @ExpenseDate, N'Expense', @ExpenseId,
                    @CampusId, CONCAT(N'School expense: ', @Description), @CreatedByStaffId);
            SET @JournalEntryId = SCOPE_IDENTITY();
            UPDATE finance.JournalEntry SET JournalNumber = CONCAT(N'JE-', @JournalEntryId) WHERE JournalEntryID = @JournalEntryId;
            INSERT INTO finance.JournalLine (JournalEntryID, AccountID, DebitAmount, CreditAmount, Description)
            VALUES (@JournalEntryId, @ExpenseAccountId, @Amount, 0, @Description),
                   (@JournalEntryId, @CashBankId, 0, @Amount, CONCAT(@PaymentMode, N' expense payment'));
            UPDATE finance.ExpenseTransaction SET PostedJournalEntryID = @JournalEntryId WHERE ExpenseID = @ExpenseId;
            SELECT @JournalEntryId;
            """;
        // Returns the existing or new journal id; stamping PostedJournalEntryID at the end of the
        // batch is what drives the early return on later calls for the same expense.
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            sql, new { ExpenseId = expenseId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }
}
