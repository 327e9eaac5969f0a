/*
 * Reads and saves finance posting profiles, each mapping a profile key, optionally tied to one
 * campus, to a chart-of-accounts entry. Reads return global profiles plus those for campuses where
 * the user has active access. A save runs in one transaction: permission and account checks, an
 * insert or update guarded against duplicate key-and-campus pairs, an audit row, then a read-back
 * through the shared select before commit.
 */
namespace BelbeTro.Finance.Application;

using System.Text.Json;

using Dapper;

using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

public sealed class PostingProfileRepository : DapperRepository, IPostingProfileRepository
{
    /// <summary>
    /// Shared by the list query and the post-save read-back. The campus join is LEFT because global
    /// profiles have a null CampusID, while the INNER account join drops any profile whose
    /// AccountID matches no account.
    /// </summary>
    private const string SelectSql = """
        SELECT profile.PostingProfileID, profile.ProfileKey, profile.CampusID, campus.CampusName,
               profile.AccountID, account.AccountCode, account.AccountName, profile.IsActive, profile.UpdatedAt
        FROM finance.PostingProfile profile
        LEFT JOIN core.Campus campus ON campus.CampusID = profile.CampusID
        INNER JOIN finance.ChartOfAccount account ON account.AccountID = profile.AccountID
        """;

    public PostingProfileRepository(IBelbeTroDbConnectionFactory connectionFactory) : base(connectionFactory)
    {
    }

    public async Task<IReadOnlyCollection<PostingProfileResponse>> GetAsync(
        long userId,
        CancellationToken cancellationToken)
    {
        using var connection = await this.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // Within each key the global row sorts first (0 before 1), then campus rows by campus
        // name.
        const string sql = SelectSql + "\n" + """
            WHERE profile.CampusID IS NULL OR EXISTS (
                SELECT 1 FROM security.UserCampusAccess access
                WHERE access.UserID = @UserId AND access.CampusID = profile.CampusID AND access.IsActive = 1
            )
            ORDER BY profile.ProfileKey, CASE WHEN profile.CampusID IS NULL THEN 0 ELSE 1 END, campus.CampusName;
            """;

        // ToArray copies the rows so the result does not depend on the connection, which is
        // disposed on return.
        return (await connection.QueryAsync<PostingProfileResponse>(
            new CommandDefinition(sql, new { UserId = userId }, cancellationToken: cancellationToken)
        ).ConfigureAwait(false)).ToArray();
    }

    public async Task<PostingProfileResponse> SaveAsync(
        long? postingProfileId,
        SavePostingProfileRequest request,
        long userId,
        bool canManageGlobal,
        CancellationToken cancellationToken)
    {
        using var connection = await this.OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // If anything throws before Commit, disposing the uncommitted transaction rolls back the
        // insert or update and the audit row.
        using var transaction = connection.BeginTransaction();

        // Campus-scoped: admin must have access to that campus
        if (request.CampusId.HasValue)
        {
            // This checks only the target campus; access to a row's current campus is enforced by
            // the update's WHERE clause.
            var hasAccess = await connection.ExecuteScalarAsync<int>(new CommandDefinition("""
                SELECT COUNT(1) FROM security.UserCampusAccess
                WHERE UserID = @UserId AND CampusID = @CampusId AND IsActive = 1;
                """,
                new { UserId = userId, request.CampusId },
                transaction: transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (hasAccess == 0)
            {
                throw new InvalidOperationException("You do not have access to the selected campus.");
            }
        }
        else if (!canManageGlobal)
        {
            throw new InvalidOperationException("Only SuperAdmin can change global posting profiles.");
        }

        // Verify the account is postable
        var accountPostable = await connection.ExecuteScalarAsync<int>(new CommandDefinition("""
            SELECT COUNT(1) FROM finance.ChartOfAccount
            WHERE AccountID = @AccountId AND IsActive = 1 AND AllowDirectPosting = 1;
            """,
            new { request.AccountId },
            transaction: transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Zero covers a missing, inactive or non-postable account alike.
        if (accountPostable == 0)
        {
            throw new InvalidOperationException("Select an active account that allows direct posting.");
        }

        long savedId;
        if (!postingProfileId.HasValue)
        {
            // The explicit null branch is needed because CampusID = NULL is never true in SQL. Key
            // FeePayment.Cash with campus 3 conflicts only with an existing campus-3 row, and with
            // no campus only with an existing global row. THROW stops the batch before the INSERT;
            // OUTPUT returns the new ID.
            const string insertSql = """
                IF EXISTS (SELECT 1 FROM finance.PostingProfile WHERE ProfileKey = @ProfileKey AND
                    ((CampusID IS NULL AND @CampusId IS NULL) OR CampusID = @CampusId))
                    THROW 51000, 'A posting profile already exists for this key and campus.', 1;
                INSERT INTO finance.PostingProfile (ProfileKey, CampusID, AccountID, IsActive, UpdatedByUserID)
                OUTPUT INSERTED.PostingProfileID
                VALUES (@ProfileKey, @CampusId, @AccountId, @IsActive, @UserId);
                """;

            savedId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(insertSql, new
            {
                request.ProfileKey,
                request.CampusId,
                request.AccountId,
                request.IsActive,
                UserId = userId
            }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        else
        {
            savedId = postingProfileId.Value;

            // The scope test reads the stored CampusID, not @CampusId, so moving a profile from
            // campus 2 to campus 5 needs access to campus 2 here and to campus 5 from the earlier
            // check. An existing global row is editable only when @CanManageGlobal is 1.
            const string updateSql = """
                IF EXISTS (SELECT 1 FROM finance.PostingProfile WHERE ProfileKey = @ProfileKey AND
                    ((CampusID IS NULL AND @CampusId IS NULL) OR CampusID = @CampusId)
                    AND PostingProfileID <> @PostingProfileId)
                    THROW 51000, 'A posting profile already exists for this key and campus.', 1;
                UPDATE finance.PostingProfile
                SET ProfileKey = @ProfileKey, CampusID = @CampusId, AccountID = @AccountId, IsActive = @IsActive,
                    UpdatedAt = SYSUTCDATETIME(), UpdatedByUserID = @UserId
                WHERE PostingProfileID = @PostingProfileId
                    AND ((CampusID IS NULL AND @CanManageGlobal = 1) OR EXISTS (
                      SELECT 1 FROM security.UserCampusAccess access
                      WHERE access.UserID = @UserId AND access.CampusID = finance.PostingProfile.CampusID AND access.IsActive = 1));
                """;

            var rows = await connection.ExecuteAsync(new CommandDefinition(updateSql, new
            {
                PostingProfileId = savedId,
                request.ProfileKey,
                request.CampusId,
                request.AccountId,
                request.IsActive,
                UserId = userId,
                CanManageGlobal = canManageGlobal
            }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // A missing ID and an out-of-scope row both give zero rows and are not told apart.
            if (rows == 0)
            {
                throw new InvalidOperationException("Posting profile was not found or is outside your campus scope.");
            }
        }

        const string auditSql = """
            INSERT INTO finance.FinanceAuditEvent (EntityType, EntityID, ActionName, PerformedByUserID, CampusID, DetailsJson)
            VALUES (N'PostingProfile', @PostingProfileId, N'Saved', @UserId, @CampusId, @DetailsJson);
            """;
        await connection.ExecuteAsync(new CommandDefinition(auditSql, new
        {
            PostingProfileId = savedId,
            UserId = userId,
            request.CampusId,
            DetailsJson = JsonSerializer.Serialize(new
            {
                request.ProfileKey,
                request.AccountId,
                request.IsActive
            })
        }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        const string selectBackSql = SelectSql + " WHERE profile.PostingProfileID = @PostingProfileId;";
        // The read-back runs inside the transaction so it sees the uncommitted row;
        // QuerySingleAsync throws unless exactly one row returns.
        var response = await connection.QuerySingleAsync<PostingProfileResponse>(new CommandDefinition(selectBackSql,
            new { PostingProfileId = savedId },
            transaction: transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Committing after the read-back means a failed read also undoes the save.
        transaction.Commit();
        return response;
    }
}
