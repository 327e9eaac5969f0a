using System.Data;
using System.Data.Common;
using Dapper;
using BelbeTro.Identity.Application;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Identity.Customers;

public sealed class CustomerManagementService : ICustomerManagementService
{
    /// <summary>
    /// Allowed status values, compared without regard to case; NormalizeStatus returns the spelling
    /// stored here, so "paid" is written as "Paid".
    /// </summary>
    private static readonly HashSet<string> Statuses = new(StringComparer.OrdinalIgnoreCase) { "Lead", "Trial", "Paid" };
    /// <summary>
    /// Allowed package codes, kept upper-case because NormalizePackage upper-cases its input before
    /// the lookup.
    /// </summary>
    private static readonly HashSet<string> PackageCodes = new(StringComparer.OrdinalIgnoreCase) { "CORE", "STANDARD", "PREMIUM" };
    /// <summary>
    /// Allowed payment methods, checked without regard to case, but RecordPaymentAsync stores the
    /// caller's trimmed text, so "bank" is written as "bank", not "Bank".
    /// </summary>
    private static readonly HashSet<string> PaymentMethods = new(StringComparer.OrdinalIgnoreCase) { "Stripe", "Manual", "Bank", "Other" };
    /// <summary>
    /// Source of open connections; every read helper and every write opens its own connection and
    /// disposes it when the method ends.
    /// </summary>
    private readonly IBelbeTroDbConnectionFactory _connectionFactory;

    public CustomerManagementService(IBelbeTroDbConnectionFactory connectionFactory)
    {
        _connectionFactory = connectionFactory;
    }

    /// <summary>
    /// Passing null for both ids makes the generated WHERE clause accept every merged row, so this
    /// returns all accounts ordered by school name.
    /// </summary>
    public Task<IReadOnlyCollection<CustomerAccountSummaryResponse>> GetAccountsAsync(CancellationToken cancellationToken)
    {
        return QueryAccountsAsync(null, null, cancellationToken);
    }

    /// <summary>
    /// Returns null for a well-formed key with no match, but ParseAccountKey throws on a malformed
    /// key. The lookup filters on the merged ids, so "lead-42" still finds a lead that was merged
    /// with a customer, even though that account's own key is "customer-…".
    /// </summary>
    public async Task<CustomerAccountDetailResponse?> GetAccountAsync(string accountKey, CancellationToken cancellationToken)
    {
        var (leadId, customerId) = ParseAccountKey(accountKey);
        var accounts = await QueryAccountsAsync(leadId, customerId, cancellationToken).ConfigureAwait(false);
        var account = accounts.FirstOrDefault();
        if (account is null)
        {
            return null;
        }

        // Payments are fetched with both ids of the merged account, so payments recorded against
        // the lead and against the customer appear together.
        IReadOnlyCollection<CustomerPaymentHistoryResponse> payments = await GetPaymentsAsync(account.LeadId, account.CustomerId, cancellationToken).ConfigureAwait(false);
        return new CustomerAccountDetailResponse(account, payments);
    }

    public async Task<CustomerAccountDetailResponse?> SetStatusAsync(
        string accountKey,
        SetCustomerStatusRequest request,
        CancellationToken cancellationToken)
    {
        // The status is validated and normalized before any database work, so a bad value fails
        // without opening a transaction.
        var status = NormalizeStatus(request.CustomerStatus);
        // The account is resolved on a separate connection before the write transaction starts; a
        // missing account throws here.
        CustomerAccountSummaryResponse account = await RequireAccountAsync(accountKey, cancellationToken).ConfigureAwait(false);
        if (account.IsOwnerAccount && status == "Lead")
        {
            throw new InvalidOperationException("The application owner school cannot be set to Lead.");
        }

        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // The UPDATE mirrors CustomerStatus into Status. A lead set to Trial gets a new
            // TrialExpiresAt 14 days from now only if its current expiry is already past. A NULL
            // expiry makes the comparison unknown, so the ELSE branch keeps it NULL. For any other
            // status, TrialExpiry is null but the ELSE branch still applies.
            if (account.LeadId is { } leadId)
            {
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        UPDATE admin.LeadsInfo
                        SET CustomerStatus=@Status,
                            Status=CASE @Status
                                WHEN N'Paid' THEN N'Paid'
                                WHEN N'Trial' THEN N'Trial'
                                ELSE N'Lead' END,
                            TrialExpiresAt=CASE
                                WHEN @Status=N'Trial' AND TrialExpiresAt<=SYSUTCDATETIME() THEN @TrialExpiry
                                ELSE TrialExpiresAt END,
                            UpdatedAt=SYSUTCDATETIME()
                        WHERE LeadID=@LeadId;
                        """,
                        new
                        {
                            Status = status,
                            LeadId = leadId,
                            TrialExpiry = status == "Trial" ? DateTime.UtcNow.AddDays(14) : (DateTime?)null,
                        },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            // A merged account can have both ids, so the lead and the customer can both be updated
            // and both end up with the same status.
            if (account.CustomerId is { } customerId)
            {
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        UPDATE admin.SaleCustomer
                        SET CustomerStatus=@Status, UpdatedAt=SYSUTCDATETIME()
                        WHERE CustomerID=@CustomerId;
                        """,
                        new { Status = status, CustomerId = customerId },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            // Lead deactivates the root user and revokes its refresh tokens; Trial and Paid
            // reactivate and unlock it. This runs in the same transaction, so a failure here also
            // rolls back the status change.
            await SetRootUsersActiveAsync(connection, transaction, account, status != "Lead", cancellationToken).ConfigureAwait(false);
            transaction.Commit();
        }
        catch
        {
            // Any failure in the updates or the commit undoes all statements, then rethrows the
            // original exception.
            transaction.Rollback();
            throw;
        }

        // The re-read runs after the commit on a new connection, so it sees the committed values.
        // It uses the account's canonical key, which may differ from the key the caller passed.
        return await GetAccountAsync(account.AccountKey, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CustomerAccountDetailResponse?> SetEnabledAsync(
        string accountKey,
        SetSchoolEnabledRequest request,
        CancellationToken cancellationToken)
    {
        // The owner account is rejected before any connection is opened.
        CustomerAccountSummaryResponse account = await RequireAccountAsync(accountKey, cancellationToken).ConfigureAwait(false);
        if (account.IsOwnerAccount)
        {
            throw new InvalidOperationException("The application owner school cannot be enabled or disabled from Customer Management.");
        }

        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // Only sale customers have an IsActive flag. For a lead-only account, the school is
            // enabled or disabled through its root or trial user alone.
            if (account.CustomerId is { } customerId)
            {
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        UPDATE admin.SaleCustomer
                        SET IsActive=@Enabled, UpdatedAt=SYSUTCDATETIME()
                        WHERE CustomerID=@CustomerId;
                        """,
                        new { Enabled = request.Enabled, CustomerId = customerId },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            // The root user's IsActive follows the request. Disabling revokes refresh tokens for
            // that username, and enabling also clears IsLocked.
            await SetRootUsersActiveAsync(connection, transaction, account, request.Enabled, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        return await GetAccountAsync(account.AccountKey, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CustomerAccountDetailResponse?> SetRootPasswordAsync(
        string accountKey,
        SetRootPasswordRequest request,
        CancellationToken cancellationToken)
    {
        // The password rules are checked first, so a weak password fails before the account
        // lookup. For example, "abcdefg1" passes and "abcdefgh" fails.
        ValidatePassword(request.Password);
        CustomerAccountSummaryResponse account = await RequireAccountAsync(accountKey, cancellationToken).ConfigureAwait(false);
        // CanChangeRootPassword comes from the account query. It is false when no root or trial
        // username resolves, or when that user holds the SuperAdmin role.
        if (!account.CanChangeRootPassword || string.IsNullOrWhiteSpace(account.RootUsername))
        {
            throw new InvalidOperationException("This account has no root user password that the owner can change.");
        }

        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // Inside the transaction the user is looked up by username again, skipping SuperAdmin
            // users. Dapper's QuerySingleOrDefault yields null for no row and throws for more than
            // one, and either failure rolls back.
            long? userId = await connection.QuerySingleOrDefaultAsync<long?>(
                new CommandDefinition(
                    """
                    SELECT appUser.UserID
                    FROM security.AppUser appUser
                    WHERE appUser.Username=@Username
                      AND NOT EXISTS (
                          SELECT 1
                          FROM security.AppUserRole userRole
                          INNER JOIN security.AppRole role ON role.RoleID=userRole.RoleID
                          WHERE userRole.UserID=appUser.UserID AND role.RoleName=N'SuperAdmin');
                    """,
                    new { Username = account.RootUsername },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (userId is null)
            {
                throw new InvalidOperationException("The root user was not found, or it is the application owner account.");
            }

            // A fresh salt is made for each change and stored next to the hash, so the hash can
            // only be checked with that salt.
            string salt = PasswordHasher.CreateSalt();
            string hash = PasswordHasher.Hash(request.Password, salt);
            // The batch also clears IsLocked and revokes every refresh token of the user. COALESCE
            // keeps the time of any earlier revocation, so sessions issued before the change stop
            // refreshing.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    UPDATE security.AppUser
                    SET PasswordHash=@PasswordHash, PasswordSalt=@PasswordSalt,
                        MustChangePassword=@MustChangePassword, IsLocked=0
                    WHERE UserID=@UserId;

                    UPDATE security.RefreshToken
                    SET RevokedAt=COALESCE(RevokedAt, SYSUTCDATETIME())
                    WHERE UserID=@UserId;
                    """,
                    new
                    {
                        PasswordHash = hash,
                        PasswordSalt = salt,
                        request.MustChangePassword,
                        UserId = userId.Value,
                    },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        return await GetAccountAsync(account.AccountKey, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CustomerAccountDetailResponse?> SaveBillingAsync(
        string accountKey,
        SaveCustomerBillingRequest request,
        CancellationToken cancellationToken)
    {
        // A zero balance is allowed; only a negative one is rejected.
        if (request.OutstandingBalance < 0)
        {
            throw new InvalidOperationException("Outstanding balance cannot be negative.");
        }

        // A blank package code becomes null, and the UPDATEs below write that null, which clears
        // the stored package.
        var packageCode = NormalizePackage(request.PackageCode);
        CustomerAccountSummaryResponse account = await RequireAccountAsync(accountKey, cancellationToken).ConfigureAwait(false);
        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // The same package, balance and due date go to both the lead row and the customer row,
            // so the merged account's MAX values agree afterwards. NextDueDate?.Date drops the
            // time of day, and a null due date clears the stored one.
            if (account.LeadId is { } leadId)
            {
                await connection.ExecuteAsync(new CommandDefinition(
                    """
                    UPDATE admin.LeadsInfo
                    SET PackageCode=@PackageCode, OutstandingBalance=@OutstandingBalance,
                        NextDueDate=@NextDueDate, UpdatedAt=SYSUTCDATETIME()
                    WHERE LeadID=@LeadId;
                    """,
                    new
                    {
                        PackageCode = packageCode,
                        request.OutstandingBalance,
                        NextDueDate = request.NextDueDate?.Date,
                        LeadId = leadId,
                    },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            if (account.CustomerId is { } customerId)
            {
                await connection.ExecuteAsync(new CommandDefinition(
                    """
                    UPDATE admin.SaleCustomer
                    SET PackageCode=@PackageCode, OutstandingBalance=@OutstandingBalance,
                        NextDueDate=@NextDueDate, UpdatedAt=SYSUTCDATETIME()
                    WHERE CustomerID=@CustomerId;
                    """,
                    new
                    {
                        PackageCode = packageCode,
                        request.OutstandingBalance,
                        NextDueDate = request.NextDueDate?.Date,
                        CustomerId = customerId,
                    },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        return await GetAccountAsync(account.AccountKey, cancellationToken).ConfigureAwait(false);
    }

    public async Task<CustomerAccountDetailResponse?> RecordPaymentAsync(
        string accountKey,
        RecordCustomerPaymentRequest request,
        long createdByUserId,
        CancellationToken cancellationToken)
    {
        // Zero and negative amounts are rejected before anything is written.
        if (request.Amount <= 0)
        {
            throw new InvalidOperationException("Payment amount must be greater than zero.");
        }

        // A null method becomes "", which is not in the set and so fails the check below.
        var method = request.Method?.Trim() ?? "";
        if (!PaymentMethods.Contains(method))
        {
            throw new InvalidOperationException("Payment method must be Stripe, Manual, Bank, or Other.");
        }

        // A blank currency defaults to USD. Otherwise it is trimmed and upper-cased, so " eur "
        // becomes "EUR", and "EURO" fails the length check.
        var currency = string.IsNullOrWhiteSpace(request.Currency) ? "USD" : request.Currency.Trim().ToUpperInvariant();
        if (currency.Length != 3)
        {
            throw new InvalidOperationException("Currency must be a 3-letter code.");
        }

        // The account is resolved only after all input checks pass.
        CustomerAccountSummaryResponse account = await RequireAccountAsync(accountKey, cancellationToken).ConfigureAwait(false);
        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        try
        {
            // One payment row is inserted carrying both ids of the merged account, either of which
            // may be null. A PaidAt equal to DateTime's default means "now in UTC". Other values
            // are converted with ToUniversalTime, which treats an Unspecified kind as local time.
            // Reference is cut to 120 characters and Notes to 500, and blank values become NULL.
            await connection.ExecuteAsync(new CommandDefinition(
                """
                INSERT INTO admin.CustomerPayment(LeadID,CustomerID,Amount,Currency,PaidAt,Method,Reference,Notes,CreatedByUserID)
                VALUES(@LeadId,@CustomerId,@Amount,@Currency,@PaidAt,@Method,@Reference,@Notes,@CreatedByUserId);
                """,
                new
                {
                    account.LeadId,
                    account.CustomerId,
                    request.Amount,
                    Currency = currency,
                    PaidAt = request.PaidAt == default ? DateTime.UtcNow : request.PaidAt.ToUniversalTime(),
                    Method = method,
                    Reference = TrimTo(request.Reference, 120),
                    Notes = TrimTo(request.Notes, 500),
                    CreatedByUserId = createdByUserId,
                },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

            // The balance is reduced but never below zero. For example, a balance of 200 less a
            // payment of 50 leaves 150, while a balance of 100 less 150 leaves 0. Lead and
            // customer rows are reduced separately, each from its own balance.
            if (request.ApplyToOutstanding)
            {
                if (account.LeadId is { } leadId)
                {
                    await connection.ExecuteAsync(new CommandDefinition(
                        """
                        UPDATE admin.LeadsInfo
                        SET OutstandingBalance=CASE WHEN OutstandingBalance>@Amount THEN OutstandingBalance-@Amount ELSE 0 END,
                            UpdatedAt=SYSUTCDATETIME()
                        WHERE LeadID=@LeadId;
                        """,
                        new { request.Amount, LeadId = leadId },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
                }

                if (account.CustomerId is { } customerId)
                {
                    await connection.ExecuteAsync(new CommandDefinition(
                        """
                        UPDATE admin.SaleCustomer
                        SET OutstandingBalance=CASE WHEN OutstandingBalance>@Amount THEN OutstandingBalance-@Amount ELSE 0 END,
                            UpdatedAt=SYSUTCDATETIME()
                        WHERE CustomerID=@CustomerId;
                        """,
                        new { request.Amount, CustomerId = customerId },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
                }
            }

            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        return await GetAccountAsync(account.AccountKey, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Same lookup as GetAccountAsync, minus the payment history, but it throws instead of
    /// returning null. Every write method uses it to get the ids, root username and owner flag it
    /// acts on.
    /// </summary>
    private async Task<CustomerAccountSummaryResponse> RequireAccountAsync(
        string accountKey,
        CancellationToken cancellationToken)
    {
        var (leadId, customerId) = ParseAccountKey(accountKey);
        IReadOnlyCollection<CustomerAccountSummaryResponse> accounts = await QueryAccountsAsync(leadId, customerId, cancellationToken).ConfigureAwait(false);
        return accounts.FirstOrDefault()
            ?? throw new InvalidOperationException("Customer account was not found.");
    }

    private async Task<IReadOnlyCollection<CustomerAccountSummaryResponse>> QueryAccountsAsync(
        long? leadId,
        long? customerId,
        CancellationToken cancellationToken)
    {
        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        bool hasCustomers = await TableExistsAsync(connection, "admin.SaleCustomer", cancellationToken).ConfigureAwait(false);
        bool hasLeads = await TableExistsAsync(connection, "admin.LeadsInfo", cancellationToken).ConfigureAwait(false);
        // With neither source table present, there are no rows to merge and the main query is
        // skipped.
        if (!hasCustomers && !hasLeads)
        {
            return Array.Empty<CustomerAccountSummaryResponse>();
        }

        bool hasStripe = await TableExistsAsync(connection, "admin.StripeCheckoutOrder", cancellationToken).ConfigureAwait(false);
        bool hasPayments = await TableExistsAsync(connection, "admin.CustomerPayment", cancellationToken).ConfigureAwait(false);
        bool hasAssignments = await TableExistsAsync(connection, "admin.CustomerPackageAssignment", cancellationToken).ConfigureAwait(false);
        bool hasLicenses = await TableExistsAsync(connection, "admin.IssuedLicense", cancellationToken).ConfigureAwait(false);
        var sql = BuildAccountSql(hasLeads, hasCustomers, hasAssignments, hasLicenses, hasStripe, hasPayments);
        // Dapper maps result columns to AccountRow properties by name, ignoring case, so the
        // column LeadID fills LeadId.
        var rows = await connection.QueryAsync<AccountRow>(new CommandDefinition(
            sql,
            new { LeadId = leadId, CustomerId = customerId },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        return rows.Select(MapAccount).ToArray();
    }

    /// <summary>
    /// Joins two histories into one list: rows recorded in CustomerPayment and Stripe checkout
    /// orders. Either table may be absent, and a missing one simply adds nothing.
    /// </summary>
    private async Task<IReadOnlyCollection<CustomerPaymentHistoryResponse>> GetPaymentsAsync(
        long? leadId,
        long? customerId,
        CancellationToken cancellationToken)
    {
        using IDbConnection connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Rows match when either id matches, so a null id excludes only its own clause. With both
        // ids null, nothing matches.
        var items = new List<CustomerPaymentHistoryResponse>();
        if (await TableExistsAsync(connection, "admin.CustomerPayment", cancellationToken).ConfigureAwait(false))
        {
            // For manual rows, the Status field carries the payment method. StudentCapacity and
            // PackageName are typed NULLs so the columns line up with the Stripe rows.
            IEnumerable<CustomerPaymentHistoryResponse> manual = await connection.QueryAsync<CustomerPaymentHistoryResponse>(new CommandDefinition(
                """
                SELECT N'Manual' AS Source, payment.Method AS Status, payment.Amount, payment.Currency,
                       payment.PaidAt AS OccurredAt, payment.Reference, payment.Notes,
                       CAST(NULL AS int) AS StudentCapacity, CAST(NULL AS nvarchar(80)) AS PackageName
                FROM admin.CustomerPayment payment
                WHERE (@LeadId IS NOT NULL AND payment.LeadID=@LeadId)
                   OR (@CustomerId IS NOT NULL AND payment.CustomerID=@CustomerId)
                ORDER BY payment.PaidAt DESC, payment.PaymentID DESC;
                """,
                new { LeadId = leadId, CustomerId = customerId },
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            items.AddRange(manual);
        }

        if (await TableExistsAsync(connection, "admin.StripeCheckoutOrder", cancellationToken).ConfigureAwait(false))
        {
            // Stripe amounts are stored in cents and divided by 100, so 12345 cents shows as
            // 123.45. Reference prefers the payment intent id and falls back to the checkout
            // session id. Orders of every status are listed, not only paid ones.
            IEnumerable<CustomerPaymentHistoryResponse> stripe = await connection.QueryAsync<CustomerPaymentHistoryResponse>(new CommandDefinition(
                """
                SELECT N'Stripe' AS Source, paid.Status, CONVERT(decimal(18,2), paid.TotalAmountCents/100.0) AS Amount,
                       paid.Currency, paid.UpdatedAt AS OccurredAt,
                       COALESCE(paid.StripePaymentIntentID, paid.StripeCheckoutSessionID) AS Reference,
                       paid.LastEventType AS Notes, paid.StudentCapacity, package.PackageName
                FROM admin.StripeCheckoutOrder paid
                LEFT JOIN admin.SalePackage package ON package.SalePackageID=paid.SalePackageID
                WHERE (@LeadId IS NOT NULL AND paid.LeadID=@LeadId)
                   OR (@CustomerId IS NOT NULL AND paid.LocalCustomerID=@CustomerId)
                ORDER BY paid.UpdatedAt DESC;
                """,
                new { LeadId = leadId, CustomerId = customerId },
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            items.AddRange(stripe);
        }

        // The final sort by OccurredAt is stable and merges the two sources into one descending
        // timeline. On equal times, manual rows stay ahead of Stripe rows.
        return items.OrderByDescending(item => item.OccurredAt).ToArray();
    }

    /// <summary>
    /// Called only inside a caller's transaction. A null RootUsername makes the first UPDATE match
    /// no rows. SuperAdmin users are never changed by it, and IsLocked is cleared only when
    /// enabling.
    /// </summary>
    private static async Task SetRootUsersActiveAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        CustomerAccountSummaryResponse account,
        bool enabled,
        CancellationToken cancellationToken)
    {
        // The second statement revokes refresh tokens only when disabling, for users with the
        // account's username. Tokens already revoked keep their original time.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            UPDATE appUser
            SET IsActive=@Enabled, IsLocked=CASE WHEN @Enabled=1 THEN 0 ELSE IsLocked END
            FROM security.AppUser appUser
            WHERE appUser.Username=@Username
              AND @Username IS NOT NULL
              AND NOT EXISTS (
                  SELECT 1
                  FROM security.AppUserRole userRole
                  INNER JOIN security.AppRole role ON role.RoleID=userRole.RoleID
                  WHERE userRole.UserID=appUser.UserID AND role.RoleName=N'SuperAdmin');

            UPDATE security.RefreshToken
            SET RevokedAt=COALESCE(RevokedAt, SYSUTCDATETIME())
            WHERE @Enabled=0
              AND UserID IN (
                  SELECT appUser.UserID FROM security.AppUser appUser WHERE appUser.Username=@Username);
            """,
            new { Enabled = enabled, Username = account.RootUsername },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    private static string BuildAccountSql(bool hasLeads, bool hasCustomers, bool hasAssignments, bool hasLicenses, bool hasStripe, bool hasPayments)
    {
        string leadSelect = hasLeads
            ? """
              SELECT lead.LeadID, CAST(NULL AS bigint) AS CustomerID, lead.SchoolName, CAST(NULL AS nvarchar(40)) AS CustomerCode,
                     lead.ContactName, lead.Email, lead.Phone, lead.CustomerStatus, lead.PackageCode,
                     lead.OutstandingBalance, CONVERT(datetime2(0), lead.NextDueDate) AS NextDueDate,
                     lead.TrialExpiresAt, lead.Status AS LeadStatus, lead.CreatedAt, lead.TrialUserID
              FROM admin.LeadsInfo lead
              """
            : """
              SELECT CAST(NULL AS bigint) AS LeadID, CAST(NULL AS bigint) AS CustomerID, CAST(NULL AS nvarchar(200)) AS SchoolName,
                     CAST(NULL AS nvarchar(40)) AS CustomerCode, CAST(NULL AS nvarchar(160)) AS ContactName,
                     CAST(NULL AS nvarchar(256)) AS Email, CAST(NULL AS nvarchar(50)) AS Phone,
                     CAST(NULL AS nvarchar(20)) AS CustomerStatus, CAST(NULL AS nvarchar(40)) AS PackageCode,
                     CAST(0 AS decimal(18,2)) AS OutstandingBalance, CAST(NULL AS datetime2) AS NextDueDate,
                     CAST(NULL AS datetime2) AS TrialExpiresAt, CAST(NULL AS nvarchar(30)) AS LeadStatus,
                     CAST(NULL AS datetime2) AS CreatedAt, CAST(NULL AS bigint) AS TrialUserID
              WHERE 1=0
              """;
        // Customer contact fields are coalesced to empty strings. Email then passes through NULLIF
        // in the merge, so a customer with no email groups alone under its own "customer:" key.
        string customerSelect = hasCustomers
            ? """
              SELECT CAST(NULL AS bigint) AS LeadID, customer.CustomerID, customer.SchoolName, customer.CustomerCode,
                     COALESCE(customer.ContactName, N'') AS ContactName, COALESCE(customer.ContactEmail, N'') AS Email,
                     COALESCE(customer.ContactPhone, N'') AS Phone, customer.CustomerStatus, customer.PackageCode,
                     customer.OutstandingBalance, CONVERT(datetime2(0), customer.NextDueDate) AS NextDueDate,
                     CAST(NULL AS datetime2) AS TrialExpiresAt, CAST(NULL AS nvarchar(30)) AS LeadStatus,
                     customer.CreatedAt, CAST(NULL AS bigint) AS TrialUserID
              FROM admin.SaleCustomer customer
              """
            : """
              SELECT CAST(NULL AS bigint) AS LeadID, CAST(NULL AS bigint) AS CustomerID, CAST(NULL AS nvarchar(200)) AS SchoolName,
                     CAST(NULL AS nvarchar(40)) AS CustomerCode, CAST(NULL AS nvarchar(160)) AS ContactName,
                     CAST(NULL AS nvarchar(256)) AS Email, CAST(NULL AS nvarchar(50)) AS Phone,
                     CAST(NULL AS nvarchar(20)) AS CustomerStatus, CAST(NULL AS nvarchar(40)) AS PackageCode,
                     CAST(0 AS decimal(18,2)) AS OutstandingBalance, CAST(NULL AS datetime2) AS NextDueDate,
                     CAST(NULL AS datetime2) AS TrialExpiresAt, CAST(NULL AS nvarchar(30)) AS LeadStatus,
                     CAST(NULL AS datetime2) AS CreatedAt, CAST(NULL AS bigint) AS TrialUserID
              WHERE 1=0
              """;
        // Takes the latest package assignment by AssignedAt for the merged customer id. Its root
        // username wins over the trial user's username, and its package code wins over the stored
        // one. A lead-only account has no customer id, so it gets no assignment.
        string assignmentJoin = hasAssignments
            ? """
              OUTER APPLY (
                  SELECT TOP (1) assignment.RootUsername, package.PackageCode, package.PackageName
                  FROM admin.CustomerPackageAssignment assignment
                  INNER JOIN admin.SalePackage package ON package.SalePackageID=assignment.SalePackageID
                  WHERE assignment.CustomerID=merged.CustomerID
                  ORDER BY assignment.AssignedAt DESC
              ) assigned
              """
            : "OUTER APPLY (SELECT CAST(NULL AS nvarchar(100)) AS RootUsername, CAST(NULL AS nvarchar(40)) AS PackageCode, CAST(NULL AS nvarchar(80)) AS PackageName) assigned";
        // Uses the license with the latest ValidUntil. It fills LicenseValidUntil and serves as
        // the second fallback for NextDueDate.
        string licenseJoin = hasLicenses
            ? """
              OUTER APPLY (
                  SELECT TOP (1) CONVERT(datetime2(0), license.ValidUntil) AS ValidUntil
                  FROM admin.IssuedLicense license
                  WHERE license.CustomerID=merged.CustomerID
                  ORDER BY license.ValidUntil DESC
              ) license
              """
            : "OUTER APPLY (SELECT CAST(NULL AS datetime2) AS ValidUntil) license";
        // PaymentCount counts orders of every status, but TotalPaid sums only orders in Paid or
        // Active status, converted from cents. An aggregate with no GROUP BY always yields one
        // row, so an account with no orders gets 0 and 0.
        string stripeJoin = hasStripe
            ? """
              OUTER APPLY (
                  SELECT COUNT(1) AS PaymentCount,
                         COALESCE(SUM(CASE WHEN paid.Status IN (N'Paid', N'Active') THEN CONVERT(decimal(18,2), paid.TotalAmountCents/100.0) ELSE 0 END), 0) AS TotalPaid
                  FROM admin.StripeCheckoutOrder paid
                  WHERE (merged.LeadID IS NOT NULL AND paid.LeadID=merged.LeadID)
                     OR (merged.CustomerID IS NOT NULL AND paid.LocalCustomerID=merged.CustomerID)
              ) stripe
              """
            : "OUTER APPLY (SELECT 0 AS PaymentCount, CAST(0 AS decimal(18,2)) AS TotalPaid) stripe";
        string manualJoin = hasPayments
            ? """
              OUTER APPLY (
                  SELECT COUNT(1) AS PaymentCount, COALESCE(SUM(payment.Amount), 0) AS TotalPaid
                  FROM admin.CustomerPayment payment
                  WHERE (merged.LeadID IS NOT NULL AND payment.LeadID=merged.LeadID)
                     OR (merged.CustomerID IS NOT NULL AND payment.CustomerID=merged.CustomerID)
              ) manual
              """
            : "OUTER APPLY (SELECT 0 AS PaymentCount, CAST(0 AS decimal(18,2)) AS TotalPaid) manual";

        // Leads and customers are unioned, then grouped by lower-cased email, so a lead and a
        // customer sharing an email become one account with both LeadID and CustomerID set. Rows
        // with an empty email group alone under "customer:<CustomerID>" or "lead:<LeadID>". Each column is
        // reduced with MAX independently, so values in one merged row can come from different
        // source rows; for example, OutstandingBalance 0 on the lead and 150 on the customer shows
        // as 150.
        return $"""
            WITH sources AS (
                {leadSelect}
                UNION ALL
                {customerSelect}
            ),
            merged AS (
                SELECT
                    MAX(LeadID) AS LeadID,
                    MAX(CustomerID) AS CustomerID,
                    MAX(SchoolName) AS SchoolName,
                    MAX(CustomerCode) AS CustomerCode,
                    MAX(ContactName) AS ContactName,
                    MAX(NULLIF(Email, N'')) AS Email,
                    MAX(Phone) AS Phone,
                    CASE
                        WHEN MAX(CASE WHEN CustomerStatus=N'Paid' OR LeadStatus IN (N'Paid', N'Converted') THEN 1 ELSE 0 END)=1 THEN N'Paid'
                        WHEN MAX(CASE WHEN CustomerStatus=N'Trial' OR LeadStatus=N'Trial' THEN 1 ELSE 0 END)=1 THEN N'Trial'
                        WHEN MAX(CASE WHEN CustomerStatus=N'Lead' THEN 1 ELSE 0 END)=1 THEN N'Lead'
                        ELSE NULL END AS StoredStatus,
                    MAX(PackageCode) AS StoredPackageCode,
                    MAX(OutstandingBalance) AS OutstandingBalance,
                    MAX(NextDueDate) AS NextDueDate,
                    MAX(TrialExpiresAt) AS TrialExpiresAt,
                    MAX(LeadStatus) AS LeadStatus,
                    MIN(CreatedAt) AS CreatedAt,
                    MAX(TrialUserID) AS TrialUserID
                FROM sources
                GROUP BY LOWER(COALESCE(NULLIF(Email, N''), N'customer:' + CONVERT(nvarchar(30), CustomerID), N'lead:' + CONVERT(nvarchar(30), LeadID)))
            )
            SELECT
                CASE WHEN merged.CustomerID IS NOT NULL THEN CONCAT(N'customer-', merged.CustomerID)
                     ELSE CONCAT(N'lead-', merged.LeadID) END AS AccountKey,
                merged.LeadID, merged.CustomerID, merged.SchoolName, merged.CustomerCode,
                merged.ContactName, COALESCE(merged.Email, N'') AS Email, COALESCE(merged.Phone, N'') AS Phone,
                COALESCE(assigned.RootUsername, trialUser.Username) AS RootUsername,
                CAST(CASE WHEN COALESCE(assigned.RootUsername, trialUser.Username) IS NOT NULL
                           AND COALESCE(superUser.IsSuperAdmin, 0)=0 THEN 1 ELSE 0 END AS bit) AS CanChangeRootPassword,
                CAST(COALESCE(superUser.IsSuperAdmin, 0) AS bit) AS IsOwnerAccount,
                CAST(CASE
                    WHEN customer.IsActive=0 THEN 0
                    WHEN rootUser.UserID IS NOT NULL AND (rootUser.IsActive=0 OR rootUser.IsLocked=1) THEN 0
                    WHEN trialUser.UserID IS NOT NULL AND assigned.RootUsername IS NULL AND (trialUser.IsActive=0 OR trialUser.IsLocked=1) THEN 0
                    ELSE 1 END AS bit) AS SchoolEnabled,
                CASE
                    WHEN merged.StoredStatus IN (N'Lead', N'Trial', N'Paid') THEN merged.StoredStatus
                    WHEN merged.LeadStatus IN (N'Paid', N'Converted') THEN N'Paid'
                    WHEN merged.LeadStatus=N'Trial' THEN N'Trial'
                    WHEN assigned.PackageCode IS NOT NULL THEN N'Paid'
                    WHEN merged.LeadID IS NOT NULL THEN N'Trial'
                    ELSE N'Lead' END AS CustomerStatus,
                COALESCE(assigned.PackageCode, merged.StoredPackageCode) AS PackageCode,
                COALESCE(assigned.PackageName,
                    CASE COALESCE(assigned.PackageCode, merged.StoredPackageCode)
                        WHEN N'CORE' THEN N'Core'
                        WHEN N'STANDARD' THEN N'Standard'
                        WHEN N'PREMIUM' THEN N'Premium'
                    END) AS PackageName,
                COALESCE(merged.OutstandingBalance, 0) AS OutstandingBalance,
                COALESCE(merged.NextDueDate, license.ValidUntil, merged.TrialExpiresAt) AS NextDueDate,
                merged.TrialExpiresAt,
                license.ValidUntil AS LicenseValidUntil,
                stripe.PaymentCount + manual.PaymentCount AS PaymentCount,
                stripe.TotalPaid + manual.TotalPaid AS TotalPaid,
                merged.CreatedAt
            FROM merged
            LEFT JOIN security.AppUser trialUser ON trialUser.UserID=merged.TrialUserID
            {(hasCustomers ? "LEFT JOIN admin.SaleCustomer customer ON customer.CustomerID=merged.CustomerID" : "OUTER APPLY (SELECT CAST(NULL AS bigint) AS CustomerID, CAST(1 AS bit) AS IsActive) customer")}
            {assignmentJoin}
            LEFT JOIN security.AppUser rootUser ON rootUser.Username=assigned.RootUsername
            OUTER APPLY (
                SELECT CAST(MAX(CASE WHEN role.RoleName=N'SuperAdmin' THEN 1 ELSE 0 END) AS bit) AS IsSuperAdmin
                FROM security.AppUser appUser
                LEFT JOIN security.AppUserRole userRole ON userRole.UserID=appUser.UserID
                LEFT JOIN security.AppRole role ON role.RoleID=userRole.RoleID
                WHERE appUser.Username=COALESCE(assigned.RootUsername, trialUser.Username)
            ) superUser
            {licenseJoin}
            {stripeJoin}
            {manualJoin}
            WHERE (@LeadId IS NULL AND @CustomerId IS NULL)
               OR (@LeadId IS NOT NULL AND merged.LeadID=@LeadId)
               OR (@CustomerId IS NOT NULL AND merged.CustomerID=@CustomerId)
            ORDER BY merged.SchoolName, merged.CreatedAt DESC;
            """;
    }

    /// <summary>
    /// Copies the row positionally into the response constructor, so the argument order here must
    /// match that record's parameter order.
    /// </summary>
    private static CustomerAccountSummaryResponse MapAccount(AccountRow row)
    {
        return new CustomerAccountSummaryResponse(
            row.AccountKey,
            row.LeadId,
            row.CustomerId,
            row.SchoolName,
            row.CustomerCode,
            row.ContactName,
            row.Email,
            row.Phone,
            row.RootUsername,
            row.CanChangeRootPassword,
            row.IsOwnerAccount,
            row.SchoolEnabled,
            row.CustomerStatus,
            row.PackageCode,
            row.PackageName,
            row.OutstandingBalance,
            row.NextDueDate,
            row.TrialExpiresAt,
            row.LicenseValidUntil,
            row.PaymentCount,
            row.TotalPaid,
            row.CreatedAt);
    }

    /// <summary>
    /// Accepts "lead-&lt;n&gt;" or "customer-&lt;n&gt;" with any prefix casing and surrounding
    /// whitespace, so "Lead-42" gives (42, null) and " customer-7 " gives (null, 7). Exactly one id
    /// is ever set. A null key, an unknown prefix or a non-numeric tail such as "lead-abc" throws.
    /// </summary>
    private static (long? LeadId, long? CustomerId) ParseAccountKey(string accountKey)
    {
        var value = accountKey?.Trim() ?? "";
        if (value.StartsWith("lead-", StringComparison.OrdinalIgnoreCase) &&
            long.TryParse(value["lead-".Length..], out var leadId))
        {
            return (leadId, null);
        }

        if (value.StartsWith("customer-", StringComparison.OrdinalIgnoreCase) &&
            long.TryParse(value["customer-".Length..], out var customerId))
        {
            return (null, customerId);
        }

        throw new InvalidOperationException("Customer account key is invalid.");
    }

    /// <summary>
    /// Membership is checked without regard to case. The matching set entry is then returned,
    /// giving callers one fixed spelling to compare against, such as "Lead".
    /// </summary>
    private static string NormalizeStatus(string status)
    {
        var normalized = status?.Trim() ?? "";
        if (!Statuses.Contains(normalized))
        {
            throw new InvalidOperationException("Customer status must be Lead, Trial, or Paid.");
        }

        return Statuses.First(item => item.Equals(normalized, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Returns null for null or whitespace, and the upper-cased code otherwise, so " core " becomes
    /// "CORE". Unknown codes throw.
    /// </summary>
    private static string? NormalizePackage(string? packageCode)
    {
        if (string.IsNullOrWhiteSpace(packageCode))
        {
            return null;
        }

        var normalized = packageCode.Trim().ToUpperInvariant();
        if (!PackageCodes.Contains(normalized))
        {
            throw new InvalidOperationException("Package must be Core, Standard, or Premium.");
        }

        return normalized;
    }

    /// <summary>
    /// Requires at least 8 characters with one letter and one digit. char.IsLetter and char.IsDigit
    /// accept any Unicode letter or digit, not just ASCII.
    /// </summary>
    private static void ValidatePassword(string password)
    {
        if (string.IsNullOrWhiteSpace(password) || password.Length < 8 ||
            !password.Any(char.IsLetter) || !password.Any(char.IsDigit))
        {
            throw new InvalidOperationException("Password must contain at least 8 characters, including a letter and a number.");
        }
    }

    /// <summary>
    /// Returns null for null, empty or whitespace input. Otherwise it trims, then cuts to
    /// maxLength, so "  abc  " becomes "abc".
    /// </summary>
    private static string? TrimTo(string? value, int maxLength)
    {
        var trimmed = value?.Trim();
        if (string.IsNullOrWhiteSpace(trimmed))
        {
            return null;
        }

        return trimmed.Length <= maxLength ? trimmed : trimmed[..maxLength];
    }

    /// <summary>
    /// OBJECT_ID with type N'U' looks only for user tables by the schema-qualified name, so a view
    /// with the same name reads as absent.
    /// </summary>
    private static Task<bool> TableExistsAsync(IDbConnection connection, string objectName, CancellationToken cancellationToken)
    {
        return connection.ExecuteScalarAsync<bool>(new CommandDefinition(
            "SELECT CAST(CASE WHEN OBJECT_ID(@Name, N'U') IS NULL THEN 0 ELSE 1 END AS bit);",
            new { Name = objectName },
            cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Dapper fills this row from the account query; the property names must match the column
    /// aliases produced by BuildAccountSql.
    /// </summary>
    private sealed class AccountRow
    {
        public string AccountKey { get; set; } = "";
        public long? LeadId { get; set; }
        public long? CustomerId { get; set; }
        public string SchoolName { get; set; } = "";
        public string? CustomerCode { get; set; }
        public string ContactName { get; set; } = "";
        public string Email { get; set; } = "";
        public string Phone { get; set; } = "";
        public string? RootUsername { get; set; }
        public bool CanChangeRootPassword { get; set; }
        public bool IsOwnerAccount { get; set; }
        public bool SchoolEnabled { get; set; }
        /// <summary>
        /// Default used before Dapper assigns a value; the query always supplies CustomerStatus
        /// through its final CASE.
        /// </summary>
        public string CustomerStatus { get; set; } = "Lead";
        public string? PackageCode { get; set; }
        public string? PackageName { get; set; }
        public decimal OutstandingBalance { get; set; }
        public DateTime? NextDueDate { get; set; }
        public DateTime? TrialExpiresAt { get; set; }
        public DateTime? LicenseValidUntil { get; set; }
        /// <summary>
        /// Sum of Stripe order count and manual payment count.
        /// </summary>
        public int PaymentCount { get; set; }
        /// <summary>
        /// Sum of paid Stripe orders and all manual payments, whatever their currency.
        /// </summary>
        public decimal TotalPaid { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
