/*
 * Reads and writes identity and access-control data in SQL Server through Dapper. It covers
 * sign-in lookups with roles and effective permissions, refresh-token storage and revocation, and
 * admin edits of roles, permissions and the user-role, role-permission and user-permission links.
 * It also handles per-user campus access, option lists for pickers and a test-persona listing.
 * Single statements go through the base class's QuerySingleOrDefaultAsync, QueryAsync and
 * ExecuteAsync helpers, while multi-step edits open their own connection with OpenConnectionAsync,
 * mostly inside one transaction. Both user lookups end by loading roles and permissions for the
 * found user and folding them into an IdentityUserRecord through IdentityUserRow.ToRecord.
 */
using System.Data;
using Dapper;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Identity.Application;

/// <summary>
/// The primary constructor hands the connection factory to DapperRepository. The class keeps no
/// other state, so every method gets its connections from that base.
/// </summary>
public sealed class IdentityRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IIdentityRepository
{
    /// <summary>
    /// Returns null when the username matches no active, unlocked user, or when the user's linked
    /// trial lead excludes them. Otherwise it runs two more queries for role names and effective
    /// permission keys and builds the record from all three results.
    /// </summary>
    public async Task<IdentityUserRecord?> FindByUsernameAsync(string username, CancellationToken cancellationToken)
    {
        // OUTER APPLY picks at most one lead per user. A lead whose TrialUserID is the user sorts
        // first (key 0), ahead of one linked only through LeadTrialPersona (key 1), and ties go to
        // the lowest LeadID. The outer WHERE admits the user when no lead is linked, when the
        // status is Paid or Converted, or when it is Trial and TrialExpiresAt is still ahead of
        // the server's UTC clock. Example: a Trial lead that expired an hour ago yields no row, so
        // the caller sees null exactly as for an unknown username. Any other status also yields no
        // row.
        var user = await QuerySingleOrDefaultAsync<IdentityUserRow>(
            """
            SELECT u.UserID, u.PersonID, u.Username, u.PasswordHash, u.PasswordSalt, p.FirstName, p.LastName, p.Email, p.PrimaryPhone,
                   trial.TrialExpiresAt, trial.SchoolName AS TrialSchoolName
            FROM security.AppUser u
            LEFT JOIN core.Person p ON p.PersonID = u.PersonID
            OUTER APPLY (
                SELECT TOP (1) lead.LeadID, lead.Status, lead.TrialExpiresAt, lead.SchoolName
                FROM admin.LeadsInfo lead
                WHERE lead.TrialUserID = u.UserID
                   OR EXISTS (
                        SELECT 1
                        FROM admin.LeadTrialPersona persona
                        WHERE persona.LeadID = lead.LeadID AND persona.UserID = u.UserID)
                ORDER BY CASE WHEN lead.TrialUserID = u.UserID THEN 0 ELSE 1 END, lead.LeadID
            ) trial
            WHERE u.Username = @Username AND u.IsActive = 1 AND u.IsLocked=0
              AND (trial.LeadID IS NULL
                   OR trial.Status IN (N'Paid', N'Converted')
                   OR (trial.Status=N'Trial' AND trial.TrialExpiresAt>SYSUTCDATETIME()));
            """,
            new { Username = username },
            cancellationToken).ConfigureAwait(false);

        // No row means either no such user or a user gated out by the checks above. The role and
        // permission queries are skipped in both cases.
        if (user is null)
        {
            return null;
        }

        // These are only the roles linked directly in AppUserRole, sorted by name.
        var roles = await QueryAsync<string>(
            """
            SELECT r.RoleName
            FROM security.AppUserRole ur
            INNER JOIN security.AppRole r ON r.RoleID = ur.RoleID
            WHERE ur.UserID = @UserId
            ORDER BY r.RoleName;
            """,
            new { user.UserId },
            cancellationToken).ConfigureAwait(false);

        // The effective permission set is every key granted through any of the user's roles, plus
        // every key granted directly in UserPermission. DISTINCT makes a key granted both ways
        // appear once. Example: a role grants X and direct grants add X and Y, giving [X, Y].
        var permissions = await QueryAsync<string>(
            """
            SELECT DISTINCT p.PermissionKey
            FROM security.Permission p
            WHERE EXISTS (
                SELECT 1
                FROM security.AppUserRole ur
                INNER JOIN security.RolePermission rp ON rp.RoleID = ur.RoleID
                WHERE ur.UserID = @UserId AND rp.PermissionID = p.PermissionID
            )
            OR EXISTS (
                SELECT 1 FROM security.UserPermission up
                WHERE up.UserID = @UserId AND up.PermissionID = p.PermissionID
            )
            ORDER BY p.PermissionKey;
            """,
            new { user.UserId },
            cancellationToken).ConfigureAwait(false);

        // Both lists are materialised into arrays here, so the record holds no deferred query.
        return user.ToRecord(roles.ToArray(), permissions.ToArray());
    }

    /// <summary>
    /// Delegates to FindByUserIdInternalAsync, which applies the same active, unlocked and trial
    /// filtering keyed on UserID instead of Username.
    /// </summary>
    public Task<IdentityUserRecord?> FindByIdAsync(long userId, CancellationToken cancellationToken)
        => FindByUserIdInternalAsync(userId, cancellationToken);

    /// <summary>
    /// Matches only on the stored hash, so callers pass the hashed token. Revoked and expired rows
    /// are returned as well, leaving RevokedAt and ExpiresAt for the caller to judge. The alias
    /// lets the column bind to the record's RefreshTokenId parameter.
    /// </summary>
    public async Task<RefreshTokenRecord?> FindRefreshTokenByHashAsync(string tokenHash, CancellationToken cancellationToken)
        => await QuerySingleOrDefaultAsync<RefreshTokenRecord>(
            """
            SELECT RefreshTokenID AS RefreshTokenId, UserID, TokenHash, ExpiresAt, CreatedAt, RevokedAt
            FROM security.RefreshToken
            WHERE TokenHash = @TokenHash;
            """,
            new { TokenHash = tokenHash },
            cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// CreatedAt comes from the server's UTC clock, while ExpiresAt is stored exactly as passed.
    /// The affected-row count is turned into true when at least one row was inserted.
    /// </summary>
    public Task<bool> StoreRefreshTokenAsync(long userId, string tokenHash, DateTime expiresAt, CancellationToken cancellationToken)
        => ExecuteAsync(
            """
            INSERT INTO security.RefreshToken (UserID, TokenHash, ExpiresAt, CreatedAt)
            VALUES (@UserId, @TokenHash, @ExpiresAt, SYSUTCDATETIME());
            """,
            new { userId, tokenHash, expiresAt },
            cancellationToken).ContinueWith(task => task.Result > 0, cancellationToken);

    /// <summary>
    /// Only rows not yet revoked are touched. Revoking an unknown or already revoked hash therefore
    /// returns false and keeps the first RevokedAt timestamp.
    /// </summary>
    public Task<bool> RevokeRefreshTokenAsync(string tokenHash, CancellationToken cancellationToken)
        => ExecuteAsync(
            """
            UPDATE security.RefreshToken
            SET RevokedAt = SYSUTCDATETIME()
            WHERE TokenHash = @TokenHash AND RevokedAt IS NULL;
            """,
            new { TokenHash = tokenHash },
            cancellationToken).ContinueWith(task => task.Result > 0, cancellationToken);

    /// <summary>
    /// The role name is trimmed and the description is stored as given. OUTPUT INSERTED.RoleID
    /// returns the new key in the same round trip as the insert.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> CreateRoleAsync(CreateRoleRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO security.AppRole (RoleName, Description, IsSystemRole)
                OUTPUT INSERTED.RoleID
                VALUES (@RoleName, @Description, @IsSystemRole);
                """,
                new { RoleName = request.RoleName.Trim(), request.Description, request.IsSystemRole },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The second argument labels which table the returned id belongs to. The other create and
        // assign methods follow the same pattern.
        return new IdentityAdminEntityCreatedResponse(id, "AppRole");
    }

    /// <summary>
    /// Permission and user counts come from correlated COUNT subqueries, so a role with no links
    /// reports 0 rather than null. The CAST to bit lets IsSystemRole bind to a bool.
    /// </summary>
    public async Task<IReadOnlyCollection<RoleDetailResponse>> GetRolesAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var roles = await connection.QueryAsync<RoleDetailResponse>(
            new CommandDefinition(
                """
                SELECT r.RoleID AS RoleId, r.RoleName, r.Description, CAST(r.IsSystemRole AS bit) AS IsSystemRole,
                       (SELECT COUNT(1) FROM security.RolePermission rp WHERE rp.RoleID = r.RoleID) AS PermissionCount,
                       (SELECT COUNT(1) FROM security.AppUserRole ur WHERE ur.RoleID = r.RoleID) AS UserCount
                FROM security.AppRole r
                ORDER BY r.RoleName;
                """,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return roles.ToArray();
    }

    /// <summary>
    /// Loads the role, enforces the system-role and unique-name rules, writes the name and
    /// description, then rereads the role with its counts. A missing role, a renamed system role or
    /// a name clash each throw InvalidOperationException.
    /// </summary>
    public async Task<RoleDetailResponse> UpdateRoleAsync(long roleId, UpdateRoleRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var role = await connection.QuerySingleOrDefaultAsync<RoleDetailRow>(
            new CommandDefinition(
                """
                SELECT RoleID, RoleName, Description, CAST(IsSystemRole AS bit) IsSystemRole
                FROM security.AppRole WHERE RoleID = @RoleId;
                """,
                new { RoleId = roleId },
                cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Role was not found.");
        // The trimmed name is the value used by both checks below and the value that gets stored.
        var newName = request.RoleName.Trim();
        // A system role may only resubmit its own name, with case ignored. Example: sending
        // "admin" for the role "Admin" passes, and the UPDATE then stores the new casing.
        if (role.IsSystemRole && !string.Equals(role.RoleName, newName, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("System role names cannot be changed.");
        // Counts other roles, excluding this RoleID, that already carry the new name. Whether
        // letter case matters in this match depends on the column's collation in the database.
        var duplicate = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(
                "SELECT COUNT(1) FROM security.AppRole WHERE RoleName = @RoleName AND RoleID <> @RoleId;",
                new { RoleName = newName, RoleId = roleId },
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (duplicate > 0)
            throw new InvalidOperationException("Another role already uses that name.");

        // A blank or whitespace-only description is stored as NULL, and any other description is
        // trimmed. IsSystemRole is never changed by this method.
        await connection.ExecuteAsync(
            new CommandDefinition(
                """
                UPDATE security.AppRole
                SET RoleName = @RoleName, Description = @Description
                WHERE RoleID = @RoleId;
                """,
                new { RoleId = roleId, RoleName = newName, Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim() },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Rereads through GetRolesAsync so the response carries the permission and user counts.
        // First throws if the role is no longer present at that moment.
        return (await GetRolesAsync(cancellationToken).ConfigureAwait(false)).First(role => role.RoleId == roleId);
    }

    /// <summary>
    /// Runs every step in one transaction. It returns false when the role does not exist, and
    /// throws for a system role or a role still assigned to users. Otherwise it removes the role's
    /// permission links and then the role itself.
    /// </summary>
    public async Task<bool> DeleteRoleAsync(long roleId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            var role = await connection.QuerySingleOrDefaultAsync<RoleDetailRow>(
                new CommandDefinition(
                    """
                    SELECT RoleID, RoleName, Description, CAST(IsSystemRole AS bit) IsSystemRole
                    FROM security.AppRole WHERE RoleID = @RoleId;
                    """,
                    new { RoleId = roleId },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Nothing has been written yet, so leaving here without a commit changes no data.
            if (role is null)
                return false;
            if (role.IsSystemRole)
                throw new InvalidOperationException("System roles cannot be deleted.");
            var assigned = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM security.AppUserRole WHERE RoleID = @RoleId;",
                    new { RoleId = roleId },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Role assignments are not removed automatically. Callers must unassign every user
            // first, or this exception stops the delete.
            if (assigned > 0)
                throw new InvalidOperationException("Remove the role from all users before deleting it.");
            // Both DELETEs run as one batch, with the role's RolePermission rows removed before
            // the AppRole row. This leaves no permission link pointing at a deleted RoleID.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    DELETE FROM security.RolePermission WHERE RoleID = @RoleId;
                    DELETE FROM security.AppRole WHERE RoleID = @RoleId;
                    """,
                    new { RoleId = roleId },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            // The commit comes only after both deletes succeed. Any exception on the way reaches
            // the catch, which rolls back and rethrows.
            transaction.Commit();
            return true;
        }
        catch { transaction.Rollback(); throw; }
    }

    /// <summary>
    /// An unknown or empty role returns an empty array rather than an error. Rows are ordered by
    /// module, then by permission key.
    /// </summary>
    public async Task<IReadOnlyCollection<RolePermissionItemResponse>> GetRolePermissionsAsync(long roleId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var permissions = await connection.QueryAsync<RolePermissionItemResponse>(
            new CommandDefinition(
                """
                SELECT p.PermissionID AS PermissionId, p.PermissionKey, p.ModuleName, p.Description
                FROM security.RolePermission rp
                JOIN security.Permission p ON p.PermissionID = rp.PermissionID
                WHERE rp.RoleID = @RoleId
                ORDER BY p.ModuleName, p.PermissionKey;
                """,
                new { RoleId = roleId },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return permissions.ToArray();
    }

    /// <summary>
    /// Replaces a role's grants within one form's scope only. FormPermissionKeys define the scope
    /// and PermissionKeys list the subset to grant, while grants outside the scope are left alone.
    /// Example: scope {A, B, C}, role holding A and D, selection {B}: A is removed, B is added and
    /// D stays.
    /// </summary>
    public async Task<IReadOnlyCollection<RolePermissionItemResponse>> SetRoleFormPermissionsAsync(
        long roleId,
        SetRoleFormPermissionsRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            // The existence check runs inside the transaction, so a missing role aborts before any
            // delete happens.
            var roleKnown = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM security.AppRole WHERE RoleID = @RoleId;",
                    new { RoleId = roleId },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (roleKnown == 0)
                throw new InvalidOperationException("Role was not found.");

            // Normalisation treats a null list as empty, drops blank entries, trims each key and
            // removes duplicates ignoring case. Example: [" a", "A", ""] becomes ["a"]. The
            // selected keys below go through the same steps.
            var formKeys = (request.FormPermissionKeys ?? [])
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Select(key => key.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            var selectedKeys = (request.PermissionKeys ?? [])
                .Where(key => !string.IsNullOrWhiteSpace(key))
                .Select(key => key.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToArray();
            // An empty scope is rejected before anything is deleted.
            if (formKeys.Length == 0)
                throw new InvalidOperationException("Form permission scope is required.");
            // Every selected key must appear in the scope, compared ignoring case. Example: scope
            // {Fees.View} with selection {fees.view} passes, while selection {Fees.Edit} throws.
            if (selectedKeys.Where(key => !formKeys.Contains(key, StringComparer.OrdinalIgnoreCase)).ToArray().Length > 0)
                throw new InvalidOperationException("Selected permissions must belong to the chosen form.");

            // Dapper expands IN @FormKeys into one parameter per key. Only the role's links whose
            // permission key falls inside the scope are deleted.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    DELETE rp
                    FROM security.RolePermission rp
                    JOIN security.Permission p ON p.PermissionID = rp.PermissionID
                    WHERE rp.RoleID = @RoleId
                      AND p.PermissionKey IN @FormKeys;
                    """,
                    new { RoleId = roleId, FormKeys = formKeys },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);

            // An empty selection leaves the scope cleared: the delete above ran and nothing is
            // inserted.
            if (selectedKeys.Length > 0)
            {
                // Resolves the selected keys to permission IDs within the same transaction.
                var permissionIds = (await connection.QueryAsync<long>(
                    new CommandDefinition(
                        """
                        SELECT PermissionID
                        FROM security.Permission
                        WHERE PermissionKey IN @SelectedKeys;
                        """,
                        new { SelectedKeys = selectedKeys },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

                // A count that differs from the number of selected keys means the catalog lookup
                // did not match the selection one to one. The exception reaches the catch, and the
                // scope delete is rolled back with everything else.
                if (permissionIds.Length != selectedKeys.Length)
                    throw new InvalidOperationException("One or more selected permissions do not exist in the catalog.");

                // Each ID is inserted by its own statement, guarded so that an existing
                // role-permission link is not written twice.
                foreach (var permissionId in permissionIds)
                {
                    await connection.ExecuteAsync(
                        new CommandDefinition(
                            """
                            IF NOT EXISTS (SELECT 1 FROM security.RolePermission WHERE RoleID = @RoleId AND PermissionID = @PermissionId)
                                INSERT INTO security.RolePermission (RoleID, PermissionID) VALUES (@RoleId, @PermissionId);
                            """,
                            new { RoleId = roleId, PermissionId = permissionId },
                            transaction,
                            cancellationToken: cancellationToken)).ConfigureAwait(false);
                }
            }

            // The commit happens only after the delete and every insert have succeeded.
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        // The reread runs after the transaction, through GetRolePermissionsAsync on its own
        // connection. It returns all of the role's permissions, not just those in the form scope.
        return await GetRolePermissionsAsync(roleId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The key and module name are trimmed and the description is stored as given. The new
    /// PermissionID comes back through OUTPUT INSERTED.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> CreatePermissionAsync(CreatePermissionRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO security.Permission (PermissionKey, ModuleName, Description)
                OUTPUT INSERTED.PermissionID
                VALUES (@PermissionKey, @ModuleName, @Description);
                """,
                new { PermissionKey = request.PermissionKey.Trim(), ModuleName = request.ModuleName.Trim(), request.Description },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new IdentityAdminEntityCreatedResponse(id, "Permission");
    }

    /// <summary>
    /// A fresh salt is made for each user and the hash is computed before any connection opens.
    /// Both values are stored, so the same salt is used again when the password is checked. The
    /// password itself is not trimmed, but the username is.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken)
    {
        var salt = PasswordHasher.CreateSalt();
        var passwordHash = PasswordHasher.Hash(request.Password, salt);

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // New accounts always start unlocked (IsLocked 0). MustChangePassword and IsActive are
        // taken from the request.
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO security.AppUser (
                    PersonID, Username, PasswordHash, PasswordSalt,
                    MustChangePassword, IsLocked, IsActive)
                OUTPUT INSERTED.UserID
                VALUES (
                    @PersonId, @Username, @PasswordHash, @PasswordSalt,
                    @MustChangePassword, 0, @IsActive);
                """,
                new
                {
                    request.PersonId,
                    Username = request.Username.Trim(),
                    PasswordHash = passwordHash,
                    PasswordSalt = salt,
                    request.MustChangePassword,
                    request.IsActive
                },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new IdentityAdminEntityCreatedResponse(id, "AppUser");
    }

    /// <summary>
    /// Idempotent: an existing user-role pair returns its own UserRoleID, otherwise a row is
    /// inserted and its new id returned. Either branch yields a single scalar. The request object
    /// is bound directly, so its UserId and RoleId properties supply the parameters.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> AssignUserRoleAsync(
        AssignUserRoleRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                IF EXISTS (SELECT 1 FROM security.AppUserRole WHERE UserID = @UserId AND RoleID = @RoleId)
                    SELECT UserRoleID FROM security.AppUserRole WHERE UserID = @UserId AND RoleID = @RoleId;
                ELSE
                    INSERT INTO security.AppUserRole (UserID, RoleID)
                    OUTPUT INSERTED.UserRoleID
                    VALUES (@UserId, @RoleId);
                """,
                request,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new IdentityAdminEntityCreatedResponse(id, "AppUserRole");
    }

    /// <summary>
    /// Follows the same return-existing-or-insert pattern as AssignUserRoleAsync, keyed on role and
    /// permission. Repeated calls yield the same RolePermissionID.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> AssignRolePermissionAsync(
        AssignRolePermissionRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                IF EXISTS (SELECT 1 FROM security.RolePermission WHERE RoleID = @RoleId AND PermissionID = @PermissionId)
                    SELECT RolePermissionID FROM security.RolePermission WHERE RoleID = @RoleId AND PermissionID = @PermissionId;
                ELSE
                    INSERT INTO security.RolePermission (RoleID, PermissionID)
                    OUTPUT INSERTED.RolePermissionID
                    VALUES (@RoleId, @PermissionId);
                """,
                request,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new IdentityAdminEntityCreatedResponse(id, "RolePermission");
    }

    /// <summary>
    /// Returns true when a link was deleted and false when the pair was not linked.
    /// </summary>
    public async Task<bool> RevokeRolePermissionAsync(long roleId, long permissionId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteAsync(
            new CommandDefinition(
                """
                DELETE FROM security.RolePermission WHERE RoleID = @RoleId AND PermissionID = @PermissionId;
                """,
                new { RoleId = roleId, PermissionId = permissionId },
                cancellationToken: cancellationToken)).ConfigureAwait(false) > 0;
    }

    /// <summary>
    /// Builds one row per catalog permission, each listing the IDs of the roles that hold it. Both
    /// result sets come back in a single round trip.
    /// </summary>
    public async Task<IReadOnlyCollection<RolePermissionMatrixResponse>> GetRolePermissionMatrixAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var grid = await connection.QueryMultipleAsync(
            new CommandDefinition(
                """
                SELECT PermissionID, PermissionKey, ModuleName, Description
                FROM security.Permission
                ORDER BY ModuleName, PermissionKey;

                SELECT RoleID, PermissionID
                FROM security.RolePermission;
                """,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Result sets must be read in the order the statements appear: permissions first, then
        // assignments.
        var permissions = (await grid.ReadAsync<PermissionMatrixRow>().ConfigureAwait(false)).ToArray();
        // Groups the assignment rows by permission. Example: rows (role 1, perm 10), (2, 10), (1,
        // 11) give 10 → [1, 2] and 11 → [1].
        var assignments = (await grid.ReadAsync<RolePermissionRow>().ConfigureAwait(false))
            .GroupBy(item => item.PermissionId)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyCollection<long>)group.Select(item => item.RoleId).ToArray());

        // A permission that no role holds gets an empty array rather than null.
        return permissions.Select(permission => new RolePermissionMatrixResponse(
            permission.PermissionId,
            permission.PermissionKey,
            permission.ModuleName,
            permission.Description,
            assignments.GetValueOrDefault(permission.PermissionId, Array.Empty<long>()))).ToArray();
    }

    /// <summary>
    /// Inside one transaction, wipes every role-permission link and rebuilds it from
    /// RolePermissionBaseline for each role by name. Direct user grants in UserPermission are not
    /// touched. It returns counts plus the names of roles the baseline does not treat as standard.
    /// </summary>
    public async Task<RolePermissionBaselineResponse> ResetRolePermissionsToBaselineAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            var roles = (await connection.QueryAsync<IdentityOptionResponse>(
                new CommandDefinition(
                    "SELECT RoleID AS Id, RoleName AS Name FROM security.AppRole ORDER BY RoleName;",
                    transaction: transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

            var permissions = (await connection.QueryAsync<PermissionMatrixRow>(
                new CommandDefinition(
                    """
                    SELECT PermissionID, PermissionKey, ModuleName, Description
                    FROM security.Permission
                    ORDER BY PermissionKey;
                    """,
                    transaction: transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

            // This deletes every row in RolePermission, for all roles. A role's grants afterwards
            // are exactly what the baseline returns for it.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    "DELETE FROM security.RolePermission;",
                    transaction: transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);

            // Keys are matched ignoring case. ToDictionary throws if two catalog keys differ only
            // in case, which aborts the reset through the catch.
            var permissionIdsByKey = permissions.ToDictionary(
                item => item.PermissionKey,
                item => item.PermissionId,
                StringComparer.OrdinalIgnoreCase);
            var assignments = new List<object>();
            foreach (var role in roles)
            {
                // The baseline receives the role name and the available keys. Each key it returns
                // is looked up with the indexer, which throws KeyNotFoundException for a key not
                // in the catalog.
                foreach (var key in RolePermissionBaseline.PermissionKeysFor(role.Name, permissionIdsByKey.Keys))
                    assignments.Add(new { RoleId = role.Id, PermissionId = permissionIdsByKey[key] });
            }

            // Given a list of parameter objects, Dapper runs the INSERT once per element. The call
            // is skipped when no role gets any permission.
            if (assignments.Count > 0)
            {
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        INSERT INTO security.RolePermission (RoleID, PermissionID)
                        VALUES (@RoleId, @PermissionId);
                        """,
                        assignments,
                        transaction: transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false);
            }

            // The commit runs before the response is built. The response needs only the arrays
            // already in memory.
            transaction.Commit();

            var customizedRoles = roles
                .Where(role => !RolePermissionBaseline.IsStandardRole(role.Name))
                .Select(role => role.Name)
                .ToArray();
            // Returns the inserted link count, the role and permission totals, and the
            // non-standard role names.
            return new RolePermissionBaselineResponse(assignments.Count, roles.Length, permissions.Length, customizedRoles);
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Follows the same return-existing-or-insert pattern as the other assign methods, here on
    /// direct user grants.
    /// </summary>
    public async Task<IdentityAdminEntityCreatedResponse> AssignUserPermissionAsync(
        AssignUserPermissionRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                IF EXISTS (SELECT 1 FROM security.UserPermission WHERE UserID = @UserId AND PermissionID = @PermissionId)
                    SELECT UserPermissionID FROM security.UserPermission WHERE UserID = @UserId AND PermissionID = @PermissionId;
                ELSE
                    INSERT INTO security.UserPermission (UserID, PermissionID)
                    OUTPUT INSERTED.UserPermissionID
                    VALUES (@UserId, @PermissionId);
                """,
                request,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new IdentityAdminEntityCreatedResponse(id, "UserPermission");
    }

    /// <summary>
    /// Removes only a direct grant. The user may still hold the same permission through one of
    /// their roles.
    /// </summary>
    public async Task<bool> RevokeUserPermissionAsync(long userId, long permissionId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var rows = await connection.ExecuteAsync(
            new CommandDefinition(
                """
                DELETE FROM security.UserPermission WHERE UserID = @UserId AND PermissionID = @PermissionId;
                """,
                new { UserId = userId, PermissionId = permissionId },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return rows > 0;
    }

    /// <summary>
    /// Lists direct grants only. Permissions that come through roles are not included.
    /// </summary>
    public async Task<IReadOnlyCollection<UserPermissionResponse>> GetUserPermissionsAsync(long userId, CancellationToken cancellationToken)
        => (await QueryAsync<UserPermissionResponse>(
            """
            SELECT p.PermissionID, p.PermissionKey, p.ModuleName, p.Description
            FROM security.UserPermission up
            INNER JOIN security.Permission p ON p.PermissionID = up.PermissionID
            WHERE up.UserID = @UserId
            ORDER BY p.PermissionKey;
            """,
            new { UserId = userId },
            cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Only access rows with IsActive = 1 are listed, sorted by campus name. The campus's own
    /// IsActive flag is not checked here.
    /// </summary>
    public async Task<IReadOnlyCollection<UserCampusAccessResponse>> GetUserCampusesAsync(
        long userId,
        CancellationToken cancellationToken)
    {
        return (await QueryAsync<UserCampusAccessResponse>(
            """
            SELECT access.CampusID AS CampusId, campus.CampusName
            FROM security.UserCampusAccess access
            INNER JOIN core.Campus campus ON campus.CampusID = access.CampusID
            WHERE access.UserID = @UserId AND access.IsActive = 1
            ORDER BY campus.CampusName;
            """,
            new { UserId = userId },
            cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Replaces the user's active campus set. IDs of zero or below are dropped and duplicates
    /// removed first, so an empty result deactivates all of the user's access. Access rows are
    /// switched off rather than deleted, and a reactivated row gets a fresh AssignedAt.
    /// </summary>
    public async Task<IReadOnlyCollection<UserCampusAccessResponse>> SetUserCampusesAsync(
        SetUserCampusesRequest request,
        CancellationToken cancellationToken)
    {
        var campusIds = request.CampusIds.Where(id => id > 0).Distinct().ToArray();
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The user must exist in AppUser. The check runs on the same transaction as the writes
        // that follow.
        var userExists = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(
                "SELECT COUNT(1) FROM security.AppUser WHERE UserID = @UserId;",
                new { UserId = request.UserId },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (userExists == 0)
            throw new InvalidOperationException("User was not found.");

        if (campusIds.Length > 0)
        {
            // Since the IDs are distinct, an equal count proves every requested campus exists and
            // is active. Example: request [3, 5] with only campus 3 active counts 1, which is not
            // 2, so it throws before any write.
            var activeCampusCount = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM core.Campus WHERE CampusID IN @CampusIds AND IsActive = 1;",
                    new { CampusIds = campusIds },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (activeCampusCount != campusIds.Length)
                throw new InvalidOperationException("One or more campuses were not found or are inactive.");
        }

        // Deactivates everything first, then switches back on only the requested campuses.
        // Example: held {1, 2}, request {2, 3}: 1 stays inactive, 2 is reactivated with a new
        // AssignedAt and 3 is inserted.
        await connection.ExecuteAsync(
            new CommandDefinition(
                "UPDATE security.UserCampusAccess SET IsActive = 0 WHERE UserID = @UserId;",
                new { UserId = request.UserId },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        foreach (var campusId in campusIds)
        {
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    IF EXISTS (SELECT 1 FROM security.UserCampusAccess WHERE UserID = @UserId AND CampusID = @CampusId)
                        UPDATE security.UserCampusAccess SET IsActive = 1, AssignedAt = SYSUTCDATETIME() WHERE UserID = @UserId AND CampusID = @CampusId;
                    ELSE
                        INSERT INTO security.UserCampusAccess (UserID, CampusID) VALUES (@UserId, @CampusId);
                    """,
                    new { request.UserId, CampusId = campusId },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        transaction.Commit();
        // The reread runs after the commit, so it returns the stored active set.
        return await GetUserCampusesAsync(request.UserId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// These rows feed pickers as id and name pairs, sorted by role name.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetRoleOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<IdentityOptionResponse>(
            """
            SELECT RoleID AS Id, RoleName AS Name
            FROM security.AppRole
            ORDER BY RoleName;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Lists every user regardless of IsActive or IsLocked, sorted by username.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetUserOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<IdentityOptionResponse>(
            """
            SELECT UserID AS Id, Username AS Name
            FROM security.AppUser
            ORDER BY Username;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// The name shown is "Key (Module)". CONCAT treats a NULL part as an empty string, so the label
    /// is never NULL.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetPermissionOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<IdentityOptionResponse>(
            """
            SELECT PermissionID AS Id,
                   CONCAT(PermissionKey, N' (', ModuleName, N')') AS Name
            FROM security.Permission
            ORDER BY PermissionKey;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Runs four independent queries (base user rows, a parent's first child, a teacher's first
    /// current assignment, permission totals) and joins them in memory by UserID. The merged rows
    /// are then sorted and mapped to responses with a profile summary and a start route.
    /// </summary>
    public async Task<IReadOnlyCollection<TestUserPersonaResponse>> GetTestUserPersonasAsync(CancellationToken cancellationToken)
    {
        // RankedRoles keeps one role per user by a fixed priority: Admin, Accountant, Teacher,
        // Examiner, Parent, then Student. The inner join drops active users who hold none of
        // these. RankedStaff keeps the lowest StaffID per person. Campus comes from staff, falling
        // back to the student record, and GradeSortOrder defaults to 999 when the user has no
        // student grade.
        var users = await QueryAsync<TestUserPersonaBaseRow>(
            """
            ;WITH RankedRoles AS
            (
                SELECT ur.UserID,r.RoleName,ROW_NUMBER() OVER (PARTITION BY ur.UserID ORDER BY CASE r.RoleName WHEN N'Admin' THEN 1 WHEN N'Accountant' THEN 2 WHEN N'Teacher' THEN 3 WHEN N'Examiner' THEN 4 WHEN N'Parent' THEN 5 WHEN N'Student' THEN 6 END) RowNumber
                FROM security.AppUserRole ur JOIN security.AppRole r ON r.RoleID=ur.RoleID
                WHERE r.RoleName IN (N'Admin',N'Accountant',N'Teacher',N'Examiner',N'Parent',N'Student')
            ), RankedStaff AS
            (
                SELECT staff.*,ROW_NUMBER() OVER (PARTITION BY staff.PersonID ORDER BY staff.StaffID) RowNumber
                FROM core.Staff staff WHERE staff.IsActive=1
            )
            SELECT u.UserID,p.PersonID,u.Username,LTRIM(RTRIM(CONCAT(p.FirstName,N' ',p.LastName))) DisplayName,role.RoleName,staff.StaffID,
                   COALESCE(staffCampus.CampusName,studentCampus.CampusName) CampusName,studentGrade.GradeName,studentSection.SectionName,
                   COALESCE(studentGrade.SortOrder,999) GradeSortOrder
            FROM security.AppUser u
            JOIN core.Person p ON p.PersonID=u.PersonID
            JOIN RankedRoles role ON role.UserID=u.UserID AND role.RowNumber=1
            LEFT JOIN RankedStaff staff ON staff.PersonID=p.PersonID AND staff.RowNumber=1
            LEFT JOIN core.Campus staffCampus ON staffCampus.CampusID=staff.CampusID
            LEFT JOIN core.Student student ON student.PersonID=p.PersonID AND student.IsDeactivated=0
            LEFT JOIN core.Campus studentCampus ON studentCampus.CampusID=student.CurrentCampusID
            LEFT JOIN core.GradeLevel studentGrade ON studentGrade.GradeLevelID=student.CurrentGradeLevelID
            LEFT JOIN core.Section studentSection ON studentSection.SectionID=student.CurrentSectionID
            WHERE u.IsActive=1;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // For parent users, picks one child: primary guardians first, then lowest
        // GuardianPriority, then lowest StudentID. Only active links and non-deactivated children
        // count, and a missing grade sort order becomes 999.
        var childContextRows = await QueryAsync<TestUserPersonaContextRow>(
            """
            ;WITH RankedChildren AS
            (
                SELECT u.UserID,campus.CampusName,grade.GradeName,section.SectionName,grade.SortOrder GradeSortOrder,
                       ROW_NUMBER() OVER (PARTITION BY u.UserID ORDER BY link.IsPrimaryGuardian DESC,link.GuardianPriority,child.StudentID) RowNumber
                FROM security.AppUser u JOIN core.Parent parent ON parent.PersonID=u.PersonID
                JOIN core.ParentStudent link ON link.ParentID=parent.ParentID AND link.IsActive=1
                JOIN core.Student child ON child.StudentID=link.StudentID AND child.IsDeactivated=0
                LEFT JOIN core.Campus campus ON campus.CampusID=child.CurrentCampusID
                LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=child.CurrentGradeLevelID
                LEFT JOIN core.Section section ON section.SectionID=child.CurrentSectionID
            )
            SELECT UserID,CampusName,GradeName,SectionName,COALESCE(GradeSortOrder,999) GradeSortOrder FROM RankedChildren WHERE RowNumber=1;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // ToDictionary requires one row per UserID, which the RowNumber = 1 filter provides.
        var children = childContextRows.ToDictionary(row => row.UserId);

        // Counts assignments with no ToDate or a ToDate on or after today's UTC date. Mathematics
        // is preferred, then the lowest grade sort order, section name and subject name, keeping
        // one row per user.
        var teachingRows = await QueryAsync<TestUserTeachingContextRow>(
            """
            ;WITH RankedTeaching AS
            (
                SELECT u.UserID,grade.GradeName,section.SectionName,subject.SubjectName,grade.SortOrder GradeSortOrder,
                       ROW_NUMBER() OVER (PARTITION BY u.UserID ORDER BY CASE WHEN subject.SubjectName=N'Mathematics' THEN 0 ELSE 1 END,grade.SortOrder,section.SectionName,subject.SubjectName) RowNumber
                FROM security.AppUser u JOIN core.Staff staff ON staff.PersonID=u.PersonID AND staff.IsActive=1
                JOIN academic.SubjectTeacherAssignment assignment ON assignment.StaffID=staff.StaffID
                JOIN core.GradeLevel grade ON grade.GradeLevelID=assignment.GradeLevelID
                LEFT JOIN core.Section section ON section.SectionID=assignment.SectionID
                JOIN academic.Subject subject ON subject.SubjectID=assignment.SubjectID
                WHERE assignment.ToDate IS NULL OR assignment.ToDate>=CONVERT(date,SYSUTCDATETIME())
            )
            SELECT UserID,GradeName,SectionName,SubjectName,COALESCE(GradeSortOrder,999) GradeSortOrder FROM RankedTeaching WHERE RowNumber=1;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Keyed by user like the child rows, with one row per UserID guaranteed by RowNumber = 1.
        var teaching = teachingRows.ToDictionary(row => row.UserId);

        // UNION removes duplicate pairs, so a permission granted by two roles, or by a role and
        // directly, counts once. Users with no permissions get no row at all.
        var permissionRows = await QueryAsync<TestUserPermissionTotalRow>(
            """
            ;WITH UserPermissions AS
            (
                SELECT ur.UserID,rp.PermissionID FROM security.AppUserRole ur JOIN security.RolePermission rp ON rp.RoleID=ur.RoleID
                UNION
                SELECT up.UserID,up.PermissionID FROM security.UserPermission up
            )
            SELECT UserID,COUNT(*) PermissionCount FROM UserPermissions GROUP BY UserID;
            """,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Users missing from this dictionary fall back to 0 through GetValueOrDefault below.
        var permissions = permissionRows.ToDictionary(row => row.UserId, row => row.PermissionCount);

        // The user's own campus, grade and section win, then the first child's, then the teaching
        // assignment's (campus has no teaching fallback). The grade sort order is the minimum of
        // the three sources, each defaulting to 999. Example: a teacher with no student or child
        // record but teaching grade order 4 gets 4. Rows are then ordered by role, grade order,
        // section and username.
        var rows = users.Select(user =>
        {
            children.TryGetValue(user.UserId, out var child);
            teaching.TryGetValue(user.UserId, out var subject);
            return new TestUserPersonaRow(
                user.UserId,
                user.Username,
                user.DisplayName,
                user.RoleName,
                user.CampusName ?? child?.CampusName,
                user.GradeName ?? child?.GradeName ?? subject?.GradeName,
                user.SectionName ?? child?.SectionName ?? subject?.SectionName,
                subject?.SubjectName,
                permissions.GetValueOrDefault(user.UserId),
                Math.Min(user.GradeSortOrder, Math.Min(child?.GradeSortOrder ?? 999, subject?.GradeSortOrder ?? 999)));
        })
            .OrderBy(row => row.RoleName)
            .ThenBy(row => row.GradeSortOrder)
            .ThenBy(row => row.SectionName)
            .ThenBy(row => row.Username)
            .ToArray();

        // Adds the profile summary and recommended route to each merged row. Items keep the order
        // set above.
        return rows.Select(row => new TestUserPersonaResponse(
            row.UserId,
            row.Username,
            row.DisplayName,
            row.RoleName,
            row.CampusName,
            row.GradeName,
            row.SectionName,
            row.SubjectName,
            BuildProfileSummary(row),
            RecommendedRoute(row.RoleName),
            row.PermissionCount)).ToArray();
    }

    /// <summary>
    /// Joins the non-blank campus, grade, "Section X" and subject parts with " · ". Example: North,
    /// Grade 5, section B and no subject give "North · Grade 5 · Section B". When every part is
    /// blank it falls back to "&lt;RoleName&gt; test profile".
    /// </summary>
    private static string BuildProfileSummary(TestUserPersonaRow row)
    {
        var pieces = new[] { row.CampusName, row.GradeName, string.IsNullOrWhiteSpace(row.SectionName) ? null : $"Section {row.SectionName}", row.SubjectName };
        var profile = string.Join(" · ", pieces.Where(value => !string.IsNullOrWhiteSpace(value)));
        return string.IsNullOrWhiteSpace(profile) ? $"{row.RoleName} test profile" : profile;
    }

    /// <summary>
    /// Matches role names exactly and with case. Admin, and any name not listed, goes to "/".
    /// </summary>
    private static string RecommendedRoute(string role) => role switch
    {
        "Teacher" => "/online-assessments",
        "Student" => "/online-assessments",
        "Parent" => "/notices/records",
        "Accountant" => "/finance",
        "Examiner" => "/exams/manage/marks",
        _ => "/"
    };

    /// <summary>
    /// Uses the same query shape as FindByUsernameAsync but filters on UserID. Inactive, locked or
    /// trial-gated users return null, and found users get the same role and permission loading.
    /// </summary>
    private async Task<IdentityUserRecord?> FindByUserIdInternalAsync(long userId, CancellationToken cancellationToken)
    {
        var user = await QuerySingleOrDefaultAsync<IdentityUserRow>(
            """
            SELECT u.UserID, u.PersonID, u.Username, u.PasswordHash, u.PasswordSalt, p.FirstName, p.LastName, p.Email, p.PrimaryPhone,
                   trial.TrialExpiresAt, trial.SchoolName AS TrialSchoolName
            FROM security.AppUser u
            LEFT JOIN core.Person p ON p.PersonID = u.PersonID
            OUTER APPLY (
                SELECT TOP (1) lead.LeadID, lead.Status, lead.TrialExpiresAt, lead.SchoolName
                FROM admin.LeadsInfo lead
                WHERE lead.TrialUserID = u.UserID
                   OR EXISTS (
                        SELECT 1
                        FROM admin.LeadTrialPersona persona
                        WHERE persona.LeadID = lead.LeadID AND persona.UserID = u.UserID)
                ORDER BY CASE WHEN lead.TrialUserID = u.UserID THEN 0 ELSE 1 END, lead.LeadID
            ) trial
            WHERE u.UserID = @UserId AND u.IsActive = 1 AND u.IsLocked=0
              AND (trial.LeadID IS NULL
                   OR trial.Status IN (N'Paid', N'Converted')
                   OR (trial.Status=N'Trial' AND trial.TrialExpiresAt>SYSUTCDATETIME()));
            """,
            new { UserId = userId },
            cancellationToken).ConfigureAwait(false);

        if (user is null)
        {
            return null;
        }

        var roles = await QueryAsync<string>(
            """
            SELECT r.RoleName
            FROM security.AppUserRole ur
            INNER JOIN security.AppRole r ON r.RoleID = ur.RoleID
            WHERE ur.UserID = @UserId
            ORDER BY r.RoleName;
            """,
            new { user.UserId },
            cancellationToken).ConfigureAwait(false);

        var permissions = await QueryAsync<string>(
            """
            SELECT DISTINCT p.PermissionKey
            FROM security.Permission p
            WHERE EXISTS (
                SELECT 1
                FROM security.AppUserRole ur
                INNER JOIN security.RolePermission rp ON rp.RoleID = ur.RoleID
                WHERE ur.UserID = @UserId AND rp.PermissionID = p.PermissionID
            )
            OR EXISTS (
                SELECT 1 FROM security.UserPermission up
                WHERE up.UserID = @UserId AND up.PermissionID = p.PermissionID
            )
            ORDER BY p.PermissionKey;
            """,
            new { user.UserId },
            cancellationToken).ConfigureAwait(false);

        return user.ToRecord(roles.ToArray(), permissions.ToArray());
    }

    /// <summary>
    /// Carries the name and system flag that UpdateRoleAsync and DeleteRoleAsync need for their
    /// system-role checks.
    /// </summary>
    private sealed record RoleDetailRow(long RoleID, string RoleName, string? Description, bool IsSystemRole);

    /// <summary>
    /// Shared by the matrix read and the baseline reset, which needs PermissionKey to map keys to
    /// IDs.
    /// </summary>
    private sealed record PermissionMatrixRow(long PermissionId, string PermissionKey, string ModuleName, string? Description);

    /// <summary>
    /// One role-permission pair from the matrix's second result set.
    /// </summary>
    private sealed record RolePermissionRow(long RoleId, long PermissionId);

    /// <summary>
    /// Mirrors the columns of the two user lookup queries. Both trial fields are null when no lead
    /// is linked.
    /// </summary>
    private sealed record IdentityUserRow(
        long UserId,
        long? PersonId,
        string Username,
        string PasswordHash,
        string PasswordSalt,
        string? FirstName,
        string? LastName,
        string? Email,
        string? PrimaryPhone,
        DateTime? TrialExpiresAt,
        string? TrialSchoolName)
    {
        /// <summary>
        /// Arguments are positional, so roles and permissions must sit between TrialExpiresAt and
        /// TrialSchoolName to match IdentityUserRecord's constructor order.
        /// </summary>
        public IdentityUserRecord ToRecord(string[] roles, string[] permissions)
            => new(UserId, PersonId, Username, PasswordHash, PasswordSalt, FirstName, LastName, Email, PrimaryPhone,
                TrialExpiresAt, roles, permissions, TrialSchoolName);
    }

    /// <summary>
    /// One base row per active user from the first persona query. GradeSortOrder is 999 when the
    /// user has no student grade.
    /// </summary>
    private sealed record TestUserPersonaBaseRow(
        long UserId,
        long PersonId,
        string Username,
        string DisplayName,
        string RoleName,
        long? StaffId,
        string? CampusName,
        string? GradeName,
        string? SectionName,
        int GradeSortOrder);

    /// <summary>
    /// The first-child context for a parent user, read from the second persona query.
    /// </summary>
    private sealed record TestUserPersonaContextRow(
        long UserId,
        string? CampusName,
        string? GradeName,
        string? SectionName,
        int GradeSortOrder);

    /// <summary>
    /// The first current teaching assignment for a staff user, read from the third persona query.
    /// </summary>
    private sealed record TestUserTeachingContextRow(
        long UserId,
        string? GradeName,
        string? SectionName,
        string? SubjectName,
        int GradeSortOrder);

    /// <summary>
    /// The count of distinct effective permissions per user from the UNION query.
    /// </summary>
    private sealed record TestUserPermissionTotalRow(long UserId, int PermissionCount);

    /// <summary>
    /// The merged persona row after the fallbacks are applied. It is the input both for sorting and
    /// for BuildProfileSummary.
    /// </summary>
    private sealed record TestUserPersonaRow(
        long UserId,
        string Username,
        string DisplayName,
        string RoleName,
        string? CampusName,
        string? GradeName,
        string? SectionName,
        string? SubjectName,
        int PermissionCount,
        int GradeSortOrder);
}
