/*
 * Signs up a school for a time-limited trial and manages that trial afterwards: creating it,
 * resuming it by email and password, listing leads for staff and extending expiry.
 * CreateTrialAsync does all its writes in one serializable transaction. It creates an owner login,
 * one login per role track, a demo campus with teaching staff and journey progress rows, and it
 * queues the credential email through the outbox so the email only goes out if the data commits.
 * Every trial account shares the owner's hash and salt, and ResumeTrialAsync copies the owner's
 * values back onto the role accounts. LoadWorkspaceAsync reads progress per track and turns it
 * into percentages using the fixed step totals.
 */
using System.Data;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Dapper;
using BelbeTro.Identity.Application;
using BelbeTro.Shared.Contracts.Messaging;
using BelbeTro.Shared.Infrastructure.Messaging;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Identity.Trials;

public sealed class TrialManagementService : ITrialManagementService
{
    /// <summary>
    /// Strips every character that is not a lowercase ASCII letter or digit. It is applied only
    /// after lowercasing, so upper-case input keeps its letters.
    /// </summary>
    private static readonly Regex SlugCharacters =
        new("[^a-z0-9]", RegexOptions.Compiled | RegexOptions.CultureInvariant);

    // Trial personas: one shared password, linked identities per role.
    private static readonly (string TrackKey, string RoleLabel, string UsernamePrefix, string[] Roles)[]
        PersonaBlueprints =
        {
            ("admin", "School Admin", "schooladmin", new[] { "Admin" }),
            ("principal", "Principal", "principal", new[] { "Principal" }),
            ("teacher", "Teacher", "teacher", new[] { "Teacher" }),
            ("student", "Student", "student", new[] { "Student" }),
            ("parent", "Parent", "parent", new[] { "Parent" }),
            ("accountant", "Finance", "finance", new[] { "Accountant" }),
            ("store", "Store", "store", new[] { "Store" }),
            ("shop", "Shop", "shop", new[] { "Shop" }),
            ("hr", "HR Officer", "hr", new[] { "HR" })
        };

    // Total suggested steps per track.
    private static readonly IReadOnlyDictionary<string, int> TrackStepTotals =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["admin"] = 9, ["principal"] = 5, ["teacher"] = 5, ["student"] = 5,
            ["parent"] = 3, ["accountant"] = 6, ["store"] = 5, ["shop"] = 4, ["hr"] = 5
        };

    /// <summary>
    /// Each public method opens its own connection from this factory and disposes it when the
    /// method ends.
    /// </summary>
    private readonly IBelbeTroDbConnectionFactory _connectionFactory;
    /// <summary>
    /// Writes events on the caller's connection and transaction, so a queued notification commits
    /// or rolls back together with the trial rows.
    /// </summary>
    private readonly IOutboxWriter _outboxWriter;

    public TrialManagementService(
        IBelbeTroDbConnectionFactory connectionFactory,
        IOutboxWriter outboxWriter)
    {
        _connectionFactory = connectionFactory;
        _outboxWriter = outboxWriter;
    }

    /// <summary>
    /// Runs validation before opening a connection. It then writes, in order: the person, owner
    /// user and roles, the lead and owner persona row, one user and persona row per blueprint, the
    /// campus pack, the profile-step shortcut, the journey rows and the outbox email. It commits
    /// once at the end. Any exception along the way rolls the whole signup back, including
    /// usernames and short names that were already reserved.
    /// </summary>
    public async Task<CreateTrialResponse> CreateTrialAsync(
        CreateTrialRequest request,
        CancellationToken cancellationToken)
    {
        // Required trims the value and silently cuts it to the given length. For example, a
        // 250-character school name is stored as its first 200 characters rather than rejected.
        var schoolName = Required(request.SchoolName, "School or college name", 200);
        var contactName = Required(request.ContactName, "Contact person", 160);
        // The email comes back lowercased, so the duplicate-lead check and the stored value both
        // use the lowercase form.
        var email = ValidateEmail(request.Email);
        var phone = Required(request.Phone, "Phone / WhatsApp", 40);
        // Only the policy is checked here. The untrimmed password is what gets hashed, and it is
        // also what the credential email shows.
        ValidatePassword(request.Password);

        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // Serializable isolation, together with the UPDLOCK/HOLDLOCK hints below, holds range
        // locks on the rows it probes. Two concurrent signups for the same email or short name
        // cannot both see a count of zero and insert.
        using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);

        try
        {
            // Counts leads with this email under a key-range lock. The lock is held until commit,
            // so any later insert with the same email waits.
            var existingLead = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM admin.LeadsInfo WITH(UPDLOCK,HOLDLOCK) WHERE Email=@Email;",
                    new { Email = email },
                    transaction,
                    cancellationToken: cancellationToken));

            // One lead per email is what lets ResumeTrialAsync use a single-row query on Email.
            if (existingLead > 0)
            {
                throw new InvalidOperationException("A trial request already exists for this email address.");
            }

            // Must run before the first insert into admin.LeadTrialPersona. It runs inside the
            // transaction, so on a fresh database the table creation is also rolled back if the
            // signup fails.
            EnsurePersonaTable(connection, transaction);
            // Ensures the HR, Store, Shop and Principal roles exist before any persona needs them.
            // The Admin, Accountant, Teacher, Student and Parent roles are not created here and
            // must already exist.
            await EnsureStandardTrialRolesAsync(connection, transaction, cancellationToken);

            // Returns a slug whose owner username is free. For a school named "Green Valley
            // School" the slug is "gvs", or "gvs2" and so on if that is taken.
            var shortName = await CreateAvailableShortNameAsync(
                connection,
                transaction,
                schoolName,
                cancellationToken);

            // With short name "gvs" this gives the owner login "trialadmin@gvs". It is the same
            // name CreateAvailableShortNameAsync probed under lock.
            var username = $"trialadmin@{shortName}";
            // Never fails on an empty name, because Required already rejected blank contact names.
            var (firstName, lastName) = SplitName(contactName);

            var ownerPersonId = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(
                    """
                    INSERT INTO core.Person(FirstName,LastName,Email,PrimaryPhone)
                    OUTPUT INSERTED.PersonID
                    VALUES(@FirstName,@LastName,@Email,@Phone);
                    """,
                    new { FirstName = firstName, LastName = lastName, Email = email, Phone = phone },
                    transaction,
                    cancellationToken: cancellationToken));

            // A single salt and hash are generated and reused for every account in this trial.
            // That is what makes the password shared across the owner and all personas.
            var salt = PasswordHasher.CreateSalt();
            var passwordHash = PasswordHasher.Hash(request.Password, salt);

            var userId = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(
                    """
                    INSERT INTO security.AppUser(PersonID,Username,PasswordHash,PasswordSalt,MustChangePassword,IsLocked,IsActive)
                    OUTPUT INSERTED.UserID
                    VALUES(@PersonId,@Username,@PasswordHash,@PasswordSalt,0,0,1);
                    """,
                    new
                    {
                        PersonId = ownerPersonId,
                        Username = username,
                        PasswordHash = passwordHash,
                        PasswordSalt = salt
                    },
                    transaction,
                    cancellationToken: cancellationToken));

            // Grants the owner both Admin and Accountant. NOT EXISTS skips any pair that is
            // already present, so the returned row count reflects only new grants.
            var adminRoleCount = await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    INSERT INTO security.AppUserRole(UserID,RoleID)
                    SELECT @UserId,role.RoleID
                    FROM security.AppRole role
                    WHERE role.RoleName IN (N'Admin',N'Accountant')
                      AND NOT EXISTS(
                          SELECT 1 FROM security.AppUserRole existing
                          WHERE existing.UserID=@UserId AND existing.RoleID=role.RoleID);
                    """,
                    new { UserId = userId },
                    transaction,
                    cancellationToken: cancellationToken));

            // A count below 2 means at least one of the two role names is missing from
            // security.AppRole. The thrown exception rolls back everything inserted so far.
            if (adminRoleCount != 2)
            {
                throw new InvalidOperationException(
                    "Trial roles are not configured. Apply the trial lead migration and seed the standard roles.");
            }

            // All trial times are UTC. The trial ends exactly 14 days after creation, to the same
            // hour and minute.
            var trialStartsAt = DateTime.UtcNow;
            var trialExpiresAt = trialStartsAt.AddDays(14);

            // The lead starts with Status 'Trial'. That status, and the expiry set here, are what
            // LoadWorkspaceAsync, ResumeTrialAsync and GetLeadsAsync later test against.
            var leadId = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(
                    """
                    INSERT INTO admin.LeadsInfo(
                        SchoolName,ShortSchoolName,ContactName,Email,Phone,Status,TrialUserID,TrialStartsAt,TrialExpiresAt)
                    OUTPUT INSERTED.LeadID
                    VALUES(@SchoolName,@ShortSchoolName,@ContactName,@Email,@Phone,N'Trial',@TrialUserId,@TrialStartsAt,@TrialExpiresAt);
                    """,
                    new
                    {
                        SchoolName = schoolName,
                        ShortSchoolName = shortName,
                        ContactName = contactName,
                        Email = email,
                        Phone = phone,
                        TrialUserId = userId,
                        TrialStartsAt = trialStartsAt,
                        TrialExpiresAt = trialExpiresAt
                    },
                    transaction,
                    cancellationToken: cancellationToken));

            // The owner is recorded as a persona row with a NULL TrackKey. A filtered unique index
            // allows only one such row per lead. The workspace persona list excludes it, but the
            // campus access grant and the password re-sync include it.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    INSERT INTO admin.LeadTrialPersona(LeadID,UserID,TrackKey,RoleLabel,Username)
                    VALUES(@LeadId,@UserId,NULL,N'Owner',@Username);
                    """,
                    new { LeadId = leadId, UserId = userId, Username = username },
                    transaction,
                    cancellationToken: cancellationToken));

            // Sized for exactly one response entry per blueprint.
            var personas = new List<TrialPersonaCredentialResponse>(PersonaBlueprints.Length);

            foreach (var blueprint in PersonaBlueprints)
            {
                // For example, the teacher blueprint with short name "gvs" gives "teacher@gvs".
                var personaUsername = $"{blueprint.UsernamePrefix}@{shortName}";
                // Throws if the username is taken or a role is missing. Because it runs inside the
                // trial transaction, the signup then rolls back as a whole.
                var personaUserId = await CreatePersonaUserAsync(
                    connection,
                    transaction,
                    personaUsername,
                    blueprint.RoleLabel,
                    phone,
                    passwordHash,
                    salt,
                    blueprint.Roles,
                    cancellationToken);

                // The unique index on (LeadID, TrackKey) allows one persona per track per lead.
                // The UNIQUE constraint on Username also blocks reuse across leads.
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        INSERT INTO admin.LeadTrialPersona(LeadID,UserID,TrackKey,RoleLabel,Username)
                        VALUES(@LeadId,@UserId,@TrackKey,@RoleLabel,@Username);
                        """,
                        new
                        {
                            LeadId = leadId,
                            UserId = personaUserId,
                            blueprint.TrackKey,
                            blueprint.RoleLabel,
                            Username = personaUsername
                        },
                        transaction,
                        cancellationToken: cancellationToken));

                // This list feeds the response, the credential email and the admin-username lookup
                // in SeedSchoolIdentityAndSkipProfileStepAsync.
                personas.Add(new TrialPersonaCredentialResponse(
                    blueprint.TrackKey,
                    blueprint.RoleLabel,
                    personaUsername));
            }

            // Has to come after every persona row exists. Its final step grants campus access by
            // reading admin.LeadTrialPersona for this lead.
            await SeedTrialCampusPackAsync(
                connection,
                transaction,
                leadId,
                schoolName,
                shortName,
                phone,
                cancellationToken);

            // Needs the persona list to find the admin persona's username. The owner and that
            // persona then both get the profile steps marked complete.
            await SeedSchoolIdentityAndSkipProfileStepAsync(
                connection,
                transaction,
                userId,
                personas,
                cancellationToken);

            // Does nothing when either journey table is absent. Otherwise it adds a NotStarted row
            // for each active step and points CurrentStepKey at the active step with the lowest
            // SortOrder. If no step is active, CurrentStepKey becomes NULL.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    IF OBJECT_ID(N'admin.TrialJourneyProgress', N'U') IS NOT NULL
                    AND OBJECT_ID(N'admin.TrialJourneyStep', N'U') IS NOT NULL
                    BEGIN
                        INSERT INTO admin.TrialJourneyProgress(LeadID,StepKey,Status)
                        SELECT @LeadId, step.StepKey, N'NotStarted'
                        FROM admin.TrialJourneyStep step
                        WHERE step.IsActive=1;

                        UPDATE admin.LeadsInfo
                        SET CurrentStepKey=(SELECT TOP (1) StepKey FROM admin.TrialJourneyStep WHERE IsActive=1 ORDER BY SortOrder),
                            LastJourneyActivityAt=SYSUTCDATETIME(),
                            JourneyStatus=N'NotStarted',
                            UpdatedAt=SYSUTCDATETIME()
                        WHERE LeadID=@LeadId;
                    END
                    """,
                    new { LeadId = leadId },
                    transaction,
                    cancellationToken: cancellationToken));

            // Built from the plain request password because the stored hash cannot be turned back
            // into the password.
            var credentialEmail = BuildCredentialEmail(
                contactName,
                schoolName,
                username,
                request.Password,
                trialExpiresAt,
                personas);

            // Written before Commit on the same transaction, so a rollback also discards the
            // queued email.
            await _outboxWriter.WriteAsync(
                connection,
                transaction,
                new NotificationRequestedEvent(
                    Channel: "Email",
                    Recipient: email,
                    CcRecipients: null,
                    Subject: "Your BelbeTros365 trial login credentials",
                    Body: credentialEmail,
                    Category: "Trial.Signup",
                    ReferenceId: leadId),
                cancellationToken);

            // The only commit point. Everything earlier, including schema and role creation,
            // becomes visible together here.
            transaction.Commit();

            return new CreateTrialResponse(
                leadId,
                schoolName,
                shortName,
                username,
                trialStartsAt,
                trialExpiresAt,
                personas);
        }
        catch
        {
            // Covers both database errors and the InvalidOperationExceptions thrown inside the try
            // block. The bare throw rethrows the original exception and keeps its stack trace.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Returns null in two cases: the user is neither the owner nor a persona of any lead, or the
    /// lead is no longer active (LoadWorkspaceAsync filters on status and expiry).
    /// </summary>
    public async Task<TrialWorkspaceResponse?> GetWorkspaceForUserAsync(
        long userId,
        CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken);
        // Creates the persona table outside any transaction if it is missing. The lookup that
        // follows queries that table.
        EnsurePersonaTable(connection);

        var leadId = await ResolveLeadIdForUserAsync(connection, transaction: null, userId, cancellationToken);

        return leadId is null
            ? null
            : await LoadWorkspaceAsync(connection, leadId.Value, cancellationToken);
    }

    /// <summary>
    /// Authenticates against the owner account of the lead found by email. It then re-syncs the
    /// role accounts and returns the workspace. Every failure is an InvalidOperationException
    /// carrying a user-facing message.
    /// </summary>
    public async Task<TrialWorkspaceResponse> ResumeTrialAsync(
        ResumeTrialRequest request,
        CancellationToken cancellationToken)
    {
        // The password policy is checked first, so an obviously invalid password is rejected
        // without a database round trip.
        var email = ValidateEmail(request.Email);
        ValidatePassword(request.Password);

        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken);
        EnsurePersonaTable(connection);

        // QuerySingleOrDefault throws if more than one lead shares this email. CreateTrialAsync
        // prevents that by refusing a second lead for the same address.
        var lead = await connection.QuerySingleOrDefaultAsync<ResumeLeadRow>(
            new CommandDefinition(
                """
                SELECT lead.LeadID, lead.SchoolName, lead.ShortSchoolName, lead.TrialExpiresAt, lead.Status,
                       appUser.UserID, appUser.PasswordHash, appUser.PasswordSalt, appUser.Username
                FROM admin.LeadsInfo lead
                INNER JOIN security.AppUser appUser ON appUser.UserID=lead.TrialUserID
                WHERE lead.Email=@Email;
                """,
                new { Email = email },
                cancellationToken: cancellationToken));

        if (lead is null)
        {
            throw new InvalidOperationException("No trial school was found for that email address.");
        }

        // Only Trial, Paid and Converted leads can be resumed. The comparison ignores case.
        if (!lead.Status.Equals("Trial", StringComparison.OrdinalIgnoreCase)
            && !lead.Status.Equals("Paid", StringComparison.OrdinalIgnoreCase)
            && !lead.Status.Equals("Converted", StringComparison.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException("This trial is no longer active.");
        }

        // Expiry applies only to Trial. A Paid or Converted lead resumes even after its
        // TrialExpiresAt has passed.
        if (lead.Status.Equals("Trial", StringComparison.OrdinalIgnoreCase)
            && lead.TrialExpiresAt <= DateTime.UtcNow)
        {
            throw new InvalidOperationException(
                "This trial has expired. Contact BelbeTros365 to extend access.");
        }

        // Checks the password against the owner account's hash and salt. The persona accounts are
        // not consulted.
        if (!PasswordHasher.Verify(request.Password, lead.PasswordHash, lead.PasswordSalt))
        {
            throw new InvalidOperationException("Email or password is incorrect.");
        }

        // Copies the owner's hash and salt onto every account linked to this lead, then clears
        // locks and reactivates them. The WHERE clause limits the update to rows that differ or
        // are locked or inactive. This runs without a transaction.
        await connection.ExecuteAsync(
            new CommandDefinition(
                """
                UPDATE personaUser
                SET PasswordHash=@PasswordHash,
                    PasswordSalt=@PasswordSalt,
                    MustChangePassword=0,
                    IsLocked=0,
                    IsActive=1
                FROM security.AppUser personaUser
                INNER JOIN admin.LeadTrialPersona persona ON persona.UserID=personaUser.UserID
                WHERE persona.LeadID=@LeadId
                  AND (personaUser.PasswordHash<>@PasswordHash OR personaUser.PasswordSalt<>@PasswordSalt
                       OR personaUser.IsActive=0 OR personaUser.IsLocked=1);
                """,
                new
                {
                    LeadId = lead.LeadId,
                    lead.PasswordHash,
                    lead.PasswordSalt
                },
                cancellationToken: cancellationToken));

        // The header query in LoadWorkspaceAsync uses the same status and expiry rules checked
        // above. It returns null only if the lead changes between those checks and this call.
        return (await LoadWorkspaceAsync(connection, lead.LeadId, cancellationToken))!;
    }

    /// <summary>
    /// Returns every lead, newest first. Status shows 'Expired' for Trial leads past their expiry,
    /// although the stored value stays 'Trial'. RemainingMinutes adds up EstimatedMinutes over
    /// active steps not yet Completed or Skipped. For example, active steps of 10, 20 and 30
    /// minutes with the first completed give 50. A lead with no progress rows gets 0.
    /// </summary>
    public async Task<IReadOnlyCollection<TrialLeadResponse>> GetLeadsAsync(
        CancellationToken cancellationToken)
    {
        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken);

        const string sql =
            """
            SELECT lead.LeadID,lead.SchoolName,lead.ShortSchoolName,lead.ContactName,lead.Email,lead.Phone,
                   CASE WHEN lead.Status=N'Trial' AND lead.TrialExpiresAt<=SYSUTCDATETIME() THEN N'Expired' ELSE lead.Status END AS Status,
                   appUser.Username,lead.TrialStartsAt,lead.TrialExpiresAt,lead.ExtensionCount,lead.CreatedAt,
                   lead.JourneyStatus,lead.JourneyPercentComplete,currentStep.Title AS CurrentStepTitle,
                   COALESCE(remaining.RemainingMinutes,0) AS RemainingMinutes,
                   lead.LastJourneyActivityAt,lead.JourneyReminderSentAt
            FROM admin.LeadsInfo lead
            INNER JOIN security.AppUser appUser ON appUser.UserID=lead.TrialUserID
            LEFT JOIN admin.TrialJourneyStep currentStep ON currentStep.StepKey=lead.CurrentStepKey
            OUTER APPLY (
                SELECT COALESCE(SUM(CASE WHEN progress.Status IN (N'Completed',N'Skipped') THEN 0 ELSE step.EstimatedMinutes END),0) AS RemainingMinutes
                FROM admin.TrialJourneyProgress progress
                INNER JOIN admin.TrialJourneyStep step ON step.StepKey=progress.StepKey AND step.IsActive=1
                WHERE progress.LeadID=lead.LeadID
            ) remaining
            ORDER BY lead.CreatedAt DESC,lead.LeadID DESC;
            """;

        var rows = await connection.QueryAsync<TrialLeadResponse>(
            new CommandDefinition(sql, cancellationToken: cancellationToken));
        // AsList materialises the Dapper result into a list that can be returned as a read-only
        // collection.
        return rows.AsList();
    }

    /// <summary>
    /// Returns null when the lead does not exist. Otherwise it returns the updated lead row as
    /// listed by GetLeadsAsync.
    /// </summary>
    public async Task<TrialLeadResponse?> ExtendTrialAsync(
        long leadId,
        ExtendTrialRequest request,
        long extendedByUserId,
        CancellationToken cancellationToken)
    {
        // Rejects zero, negative values and anything above 365 before any database work.
        if (request.ExtensionDays is < 1 or > 365)
        {
            throw new InvalidOperationException("Extension days must be between 1 and 365.");
        }

        using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);

        try
        {
            // The updates below filter users through admin.LeadTrialPersona, so the table has to
            // exist.
            EnsurePersonaTable(connection, transaction);

            // UPDLOCK/HOLDLOCK locks this lead row until commit. Two extensions running at once
            // are applied one after the other, not from the same baseline.
            var current = await connection.QuerySingleOrDefaultAsync<TrialExpiryRow>(
                new CommandDefinition(
                    """
                    SELECT LeadID,TrialUserID,TrialExpiresAt
                    FROM admin.LeadsInfo WITH(UPDLOCK,HOLDLOCK)
                    WHERE LeadID=@LeadId;
                    """,
                    new { LeadId = leadId },
                    transaction,
                    cancellationToken: cancellationToken));

            if (current is null)
            {
                // The rollback is explicit because this path returns instead of throwing.
                transaction.Rollback();
                return null;
            }

            // A trial that is still running is extended from its current expiry, and a lapsed one
            // from the current time. For example, 3 days left plus 7 gives 10 days from now, while
            // 5 days expired plus 7 gives 7 days from now.
            var baseline = current.TrialExpiresAt > DateTime.UtcNow
                ? current.TrialExpiresAt
                : DateTime.UtcNow;
            var newExpiry = baseline.AddDays(request.ExtensionDays);

            // A single batch that records the extension history and sets the lead back to Trial
            // with the new expiry. It also reactivates and unlocks the owner and all persona
            // users, and revokes their refresh tokens. COALESCE keeps an earlier revocation time
            // instead of overwriting it.
            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    INSERT INTO admin.LeadsInfoTrialExtension(
                        LeadID,PreviousTrialExpiresAt,NewTrialExpiresAt,ExtensionDays,Reason,ExtendedByUserID)
                    VALUES(@LeadId,@PreviousExpiry,@NewExpiry,@ExtensionDays,@Reason,@ExtendedByUserId);

                    UPDATE admin.LeadsInfo
                    SET TrialExpiresAt=@NewExpiry,Status=N'Trial',ExtensionCount=ExtensionCount+1,
                        LastExtendedAt=SYSUTCDATETIME(),LastExtendedByUserID=@ExtendedByUserId,UpdatedAt=SYSUTCDATETIME()
                    WHERE LeadID=@LeadId;

                    UPDATE security.AppUser
                    SET IsActive=1,IsLocked=0
                    WHERE UserID=@TrialUserId
                       OR UserID IN (SELECT UserID FROM admin.LeadTrialPersona WHERE LeadID=@LeadId);

                    UPDATE security.RefreshToken
                    SET RevokedAt=COALESCE(RevokedAt,SYSUTCDATETIME())
                    WHERE UserID=@TrialUserId
                       OR UserID IN (SELECT UserID FROM admin.LeadTrialPersona WHERE LeadID=@LeadId);
                    """,
                    new
                    {
                        LeadId = leadId,
                        PreviousExpiry = current.TrialExpiresAt,
                        NewExpiry = newExpiry,
                        request.ExtensionDays,
                        Reason = string.IsNullOrWhiteSpace(request.Reason)
                            ? null
                            : request.Reason.Trim()[..Math.Min(request.Reason.Trim().Length, 500)],
                        ExtendedByUserId = extendedByUserId,
                        TrialUserId = current.TrialUserId
                    },
                    transaction,
                    cancellationToken: cancellationToken));

            // Committed before the reload, so the GetLeadsAsync call below, on its own connection,
            // sees the new expiry.
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }

        // Reloads the full lead list and picks this lead from it. That way the computed Status and
        // RemainingMinutes match what the list view shows.
        var leads = await GetLeadsAsync(cancellationToken);
        return leads.FirstOrDefault(item => item.LeadId == leadId);
    }

    /// <summary>
    /// Creates a person, a user and role grants for one persona using the owner's precomputed hash
    /// and salt. It throws if the username is taken or any role is missing. It must run inside the
    /// signup transaction so a failure undoes the earlier personas too.
    /// </summary>
    private async Task<long> CreatePersonaUserAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        string username,
        string roleLabel,
        string phone,
        string passwordHash,
        string passwordSalt,
        string[] roles,
        CancellationToken cancellationToken)
    {
        // The lock makes the free-username check hold until commit, so no other transaction can
        // insert the same name in between.
        var exists = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(
                "SELECT COUNT(1) FROM security.AppUser WITH(UPDLOCK,HOLDLOCK) WHERE Username=@Username;",
                new { Username = username },
                transaction,
                cancellationToken: cancellationToken));

        if (exists > 0)
        {
            throw new InvalidOperationException($"Trial username {username} is already in use.");
        }

        // Derives a display name from the role label. "School Admin" becomes first "School", last
        // "Admin". A one-word label such as "Teacher" gets the last name "Trial".
        var nameParts = roleLabel.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var firstName = nameParts[0];
        var lastName = nameParts.Length > 1 ? nameParts[1] : "Trial";
        // Builds a synthetic email from the username by replacing '@' with '.' and appending a
        // fixed trial domain. For example, "teacher@gvs" contributes "teacher.gvs".
        var personaEmail = $"{username.Replace('@', '.')}@trial.belbetros365.local";

        var personId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO core.Person(FirstName,LastName,Email,PrimaryPhone)
                OUTPUT INSERTED.PersonID
                VALUES(@FirstName,@LastName,@Email,@Phone);
                """,
                new { FirstName = firstName, LastName = lastName, Email = personaEmail, Phone = phone },
                transaction,
                cancellationToken: cancellationToken));

        var userId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO security.AppUser(PersonID,Username,PasswordHash,PasswordSalt,MustChangePassword,IsLocked,IsActive)
                OUTPUT INSERTED.UserID
                VALUES(@PersonId,@Username,@PasswordHash,@PasswordSalt,0,0,1);
                """,
                new
                {
                    PersonId = personId,
                    Username = username,
                    PasswordHash = passwordHash,
                    PasswordSalt = passwordSalt
                },
                transaction,
                cancellationToken: cancellationToken));

        // Dapper expands IN @Roles into one parameter per array element. NOT EXISTS prevents
        // duplicate user-role rows.
        var roleCount = await connection.ExecuteAsync(
            new CommandDefinition(
                """
                INSERT INTO security.AppUserRole(UserID,RoleID)
                SELECT @UserId, role.RoleID
                FROM security.AppRole role
                WHERE role.RoleName IN @Roles
                  AND NOT EXISTS (
                      SELECT 1 FROM security.AppUserRole existing
                      WHERE existing.UserID=@UserId AND existing.RoleID=role.RoleID);
                """,
                new { UserId = userId, Roles = roles },
                transaction,
                cancellationToken: cancellationToken));

        // Every role name in the blueprint must exist in security.AppRole exactly once for the
        // count to match. Otherwise the persona, and with it the whole signup, is rejected.
        if (roleCount != roles.Length)
        {
            throw new InvalidOperationException(
                $"Required trial role(s) missing for {roleLabel}: {string.Join(", ", roles)}.");
        }

        return userId;
    }

    /// <summary>
    /// Returns null unless the lead is Paid, Converted or an unexpired Trial. Otherwise it returns
    /// the lead header plus one entry per role track with its completion percentage. The owner row
    /// is left out.
    /// </summary>
    private static async Task<TrialWorkspaceResponse?> LoadWorkspaceAsync(
        IDbConnection connection,
        long leadId,
        CancellationToken cancellationToken)
    {
        // The status and expiry filter sits in SQL, so an expired Trial lead yields no header and
        // the method returns null.
        var header = await connection.QuerySingleOrDefaultAsync<WorkspaceHeaderRow>(
            new CommandDefinition(
                """
                SELECT lead.LeadID, lead.SchoolName, lead.ShortSchoolName, lead.TrialExpiresAt, owner.Username AS OwnerUsername
                FROM admin.LeadsInfo lead
                INNER JOIN security.AppUser owner ON owner.UserID=lead.TrialUserID
                WHERE lead.LeadID=@LeadId
                  AND (lead.Status IN (N'Paid', N'Converted')
                       OR (lead.Status=N'Trial' AND lead.TrialExpiresAt>SYSUTCDATETIME()));
                """,
                new { LeadId = leadId },
                cancellationToken: cancellationToken));

        if (header is null)
        {
            return null;
        }

        // Counts Completed and Skipped implementer steps for each persona user on that persona's
        // own track. It yields 0 when the ImplementerProgress table does not exist. The CASE
        // ordering puts tracks in the same order as the blueprint list, and unknown keys go last.
        const string personaSql =
            """
            SELECT persona.TrackKey, persona.RoleLabel, persona.Username,
                   CASE
                     WHEN OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL THEN 0
                     ELSE COALESCE((
                        SELECT COUNT(1)
                        FROM admin.ImplementerProgress progress
                        WHERE progress.UserID=persona.UserID
                          AND progress.TrackKey=persona.TrackKey
                          AND progress.Status IN (N'Completed', N'Skipped')
                     ), 0)
                   END AS CompletedCount
            FROM admin.LeadTrialPersona persona
            WHERE persona.LeadID=@LeadId
              AND persona.TrackKey IS NOT NULL
            ORDER BY CASE persona.TrackKey
                WHEN N'admin' THEN 1 WHEN N'principal' THEN 2 WHEN N'teacher' THEN 3
                WHEN N'student' THEN 4 WHEN N'parent' THEN 5 WHEN N'accountant' THEN 6
                WHEN N'store' THEN 7 WHEN N'shop' THEN 8 WHEN N'hr' THEN 9 ELSE 99 END;
            """;

        var personaRows = await connection.QueryAsync<WorkspacePersonaRow>(
            new CommandDefinition(personaSql, new { LeadId = leadId }, cancellationToken: cancellationToken));

        var workspacePersonas = personaRows
            .Select(row =>
            {
                // A track missing from TrackStepTotals gets total 0 and therefore 0 percent. For
                // admin with 9 steps, 4 done gives round(44.4) = 44. 12 done is capped at 9,
                // giving 100.
                var total = TrackStepTotals.GetValueOrDefault(row.TrackKey, 0);
                var percent = total <= 0
                    ? 0
                    : (int)Math.Round(100.0 * Math.Min(row.CompletedCount, total) / total);

                // Clamp keeps the value within 0 to 100 even though the Min above already caps
                // completions.
                return new TrialWorkspacePersonaResponse(
                    row.TrackKey,
                    row.RoleLabel,
                    row.Username,
                    Math.Clamp(percent, 0, 100));
            })
            .ToArray();

        return new TrialWorkspaceResponse(
            header.LeadId,
            header.SchoolName,
            header.ShortSchoolName,
            header.OwnerUsername,
            header.TrialExpiresAt,
            workspacePersonas);
    }

    /// <summary>
    /// Finds the lead a user belongs to, either as owner or as persona. An owner match wins over a
    /// persona match, and ties go to the lowest LeadID. When no row matches, the nullable scalar
    /// comes back as null.
    /// </summary>
    private static async Task<long?> ResolveLeadIdForUserAsync(
        IDbConnection connection,
        IDbTransaction? transaction,
        long userId,
        CancellationToken cancellationToken)
    {
        return await connection.ExecuteScalarAsync<long?>(
            new CommandDefinition(
                """
                SELECT TOP (1) lead.LeadID
                FROM admin.LeadsInfo lead
                WHERE lead.TrialUserID=@UserId
                   OR EXISTS (
                        SELECT 1 FROM admin.LeadTrialPersona persona
                        WHERE persona.LeadID=lead.LeadID AND persona.UserID=@UserId)
                ORDER BY CASE WHEN lead.TrialUserID=@UserId THEN 0 ELSE 1 END, lead.LeadID;
                """,
                new { UserId = userId },
                transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Dapper maps result columns to these record constructors by name, ignoring case. So LeadID
    /// fills LeadId, and the parameter names must stay aligned with the SELECT lists.
    /// </summary>
    private sealed record TrialExpiryRow(long LeadId, long TrialUserId, DateTime TrialExpiresAt);

    private sealed record ResumeLeadRow(
        long LeadId, string SchoolName, string ShortSchoolName, DateTime TrialExpiresAt,
        string Status, long UserId, string PasswordHash, string PasswordSalt, string Username);

    private sealed record WorkspaceHeaderRow(
        long LeadId, string SchoolName, string ShortSchoolName, DateTime TrialExpiresAt, string OwnerUsername);

    private sealed record WorkspacePersonaRow(string TrackKey, string RoleLabel, string Username, int CompletedCount);

    /// <summary>
    /// Creates the persona table and its indexes only when the table is absent, so calling it again
    /// is harmless. The filtered indexes allow one persona per track per lead and one owner row per
    /// lead. UserID and Username are each unique across all leads.
    /// </summary>
    private static void EnsurePersonaTable(IDbConnection connection, IDbTransaction? transaction = null)
    {
        // Runs synchronously even when the callers are async. It is passed the caller's
        // transaction when one is open.
        connection.Execute(
            """
            IF OBJECT_ID(N'admin.LeadTrialPersona', N'U') IS NULL
            BEGIN
                CREATE TABLE admin.LeadTrialPersona
                (
                    LeadTrialPersonaID BIGINT IDENTITY(1,1) NOT NULL CONSTRAINT PK_LeadTrialPersona PRIMARY KEY,
                    LeadID BIGINT NOT NULL,
                    UserID BIGINT NOT NULL,
                    TrackKey NVARCHAR(40) NULL,
                    RoleLabel NVARCHAR(80) NOT NULL,
                    Username NVARCHAR(200) NOT NULL,
                    CreatedAt DATETIME2 NOT NULL CONSTRAINT DF_LeadTrialPersona_CreatedAt DEFAULT (SYSUTCDATETIME()),
                    CONSTRAINT UQ_LeadTrialPersona_User UNIQUE (UserID),
                    CONSTRAINT UQ_LeadTrialPersona_Username UNIQUE (Username),
                    CONSTRAINT FK_LeadTrialPersona_Lead FOREIGN KEY (LeadID) REFERENCES admin.LeadsInfo(LeadID),
                    CONSTRAINT FK_LeadTrialPersona_User FOREIGN KEY (UserID) REFERENCES security.AppUser(UserID)
                );
                CREATE INDEX IX_LeadTrialPersona_LeadID ON admin.LeadTrialPersona(LeadID);
                CREATE UNIQUE INDEX UQ_LeadTrialPersona_Lead_TrackKey
                    ON admin.LeadTrialPersona(LeadID, TrackKey) WHERE TrackKey IS NOT NULL;
                CREATE UNIQUE INDEX UQ_LeadTrialPersona_Lead_Owner
                    ON admin.LeadTrialPersona(LeadID) WHERE TrackKey IS NULL;
            END
            """,
            transaction: transaction);
    }

    /// <summary>
    /// Adds the HR, Store, Shop and Principal roles if they are missing, then grants the HR, Store
    /// and Shop roles their permission keys. Keys absent from security.Permission are silently
    /// skipped by the inner join. Existing grants are skipped by NOT EXISTS, so repeated calls add
    /// nothing new.
    /// </summary>
    private static async Task EnsureStandardTrialRolesAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        CancellationToken cancellationToken)
    {
        const string sql =
            """
            IF NOT EXISTS (SELECT 1 FROM security.AppRole WHERE RoleName=N'HR')
                INSERT INTO security.AppRole(RoleName, Description, IsSystemRole)
                VALUES (N'HR', N'Human resources: attendance, leave, and payroll', 1);

            IF NOT EXISTS (SELECT 1 FROM security.AppRole WHERE RoleName=N'Store')
                INSERT INTO security.AppRole(RoleName, Description, IsSystemRole)
                VALUES (N'Store', N'Internal warehouse / store operations', 1);

            IF NOT EXISTS (SELECT 1 FROM security.AppRole WHERE RoleName=N'Shop')
                INSERT INTO security.AppRole(RoleName, Description, IsSystemRole)
                VALUES (N'Shop', N'School counter / POS shop operations', 1);

            IF NOT EXISTS (SELECT 1 FROM security.AppRole WHERE RoleName=N'Principal')
                INSERT INTO security.AppRole(RoleName, Description, IsSystemRole)
                VALUES (N'Principal', N'School principal oversight', 1);

            ;WITH roleKeys AS (
                SELECT * FROM (VALUES
                    (N'HR', N'Students.View'),
                    (N'HR', N'Attendance.View'), (N'HR', N'Attendance.Mark'),
                    (N'HR', N'Leave.Submit'), (N'HR', N'Leave.ViewOwn'), (N'HR', N'Leave.ViewDepartment'),
                    (N'HR', N'Leave.ReviewHr'), (N'HR', N'Leave.Admin'),
                    (N'HR', N'Finance.Payroll.View'), (N'HR', N'Finance.Payroll.Process'),
                    (N'HR', N'Finance.Payroll.Approve'), (N'HR', N'Finance.Payroll.Setup'),
                    (N'HR', N'Communication.Notice.View'),
                    (N'Store', N'Store.View'), (N'Store', N'Store.Manage'),
                    (N'Store', N'Inventory.View'), (N'Store', N'Inventory.Edit'),
                    (N'Store', N'Purchase.View'), (N'Store', N'Purchase.Receive'),
                    (N'Store', N'Communication.Notice.View'),
                    (N'Shop', N'Shop.View'), (N'Shop', N'Shop.Sell'),
                    (N'Shop', N'Inventory.View'), (N'Shop', N'Inventory.Edit'),
                    (N'Shop', N'Communication.Notice.View')
                ) v(RoleName, PermissionKey)
            )
            INSERT INTO security.RolePermission(RoleID, PermissionID)
            SELECT role.RoleID, permission.PermissionID
            FROM roleKeys
            INNER JOIN security.AppRole role ON role.RoleName=roleKeys.RoleName
            INNER JOIN security.Permission permission ON permission.PermissionKey=roleKeys.PermissionKey
            WHERE NOT EXISTS (
                SELECT 1 FROM security.RolePermission existing
                WHERE existing.RoleID=role.RoleID AND existing.PermissionID=permission.PermissionID);
            """;

        await connection.ExecuteAsync(
            new CommandDefinition(sql, transaction: transaction, cancellationToken: cancellationToken));
    }

    /// <summary>
    /// Creates one campus for the trial with a unique code and three teaching staff who are given
    /// subjects where those subjects exist. It then grants every persona of the lead, including the
    /// owner, access to that campus. It relies on the persona rows already existing.
    /// </summary>
    private static async Task SeedTrialCampusPackAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long leadId,
        string schoolName,
        string shortName,
        string phone,
        CancellationToken cancellationToken)
    {
        // The campus code is the first 20 characters of the short name, upper-cased. For example,
        // "gvs" becomes "GVS".
        var campusCode = shortName.Length <= 20 ? shortName : shortName[..20];
        campusCode = campusCode.ToUpperInvariant();

        // A short name of "main" is turned into "TMAIN" so the trial campus code is never plain
        // MAIN.
        if (campusCode.Equals("MAIN", StringComparison.OrdinalIgnoreCase))
        {
            campusCode = ("T" + campusCode)[..Math.Min(20, ("T" + campusCode).Length)];
        }

        // Attempt 1 tries the code as it is. Later attempts use the first 18 characters plus the
        // attempt number, so "GVS" becomes "GVS2" and so on up to "GVS99". That keeps the code
        // within 20 characters.
        for (var attempt = 1; attempt <= 99; attempt++)
        {
            var candidate = attempt == 1 ? campusCode : $"{campusCode[..Math.Min(campusCode.Length, 18)]}{attempt}";
            var exists = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM core.Campus WITH(UPDLOCK,HOLDLOCK) WHERE CampusCode=@CampusCode;",
                    new { CampusCode = candidate },
                    transaction,
                    cancellationToken: cancellationToken));

            if (exists == 0)
            {
                campusCode = candidate;
                break;
            }

            // The exception is reached only when all 99 candidates are already taken.
            if (attempt == 99)
            {
                throw new InvalidOperationException("A unique campus code could not be generated for this trial school.");
            }
        }

        // The campus name keeps at most the first 150 characters of the school name.
        var campusName = schoolName.Length <= 150 ? schoolName : schoolName[..150];
        var campusId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                """
                INSERT INTO core.Campus(CampusCode,CampusName,City,Country,IsActive)
                OUTPUT INSERTED.CampusID
                VALUES(@CampusCode,@CampusName,N'Karachi',N'Pakistan',1);
                """,
                new { CampusCode = campusCode, CampusName = campusName },
                transaction,
                cancellationToken: cancellationToken));

        // Prefers a designation named exactly 'Teacher' and otherwise falls back to the lowest-ID
        // teaching designation. It returns null if neither exists, which the next check turns into
        // an error.
        var teacherDesignationId = await connection.ExecuteScalarAsync<long?>(
            new CommandDefinition(
                """
                SELECT TOP (1) DesignationID
                FROM core.StaffDesignation
                WHERE DesignationName=N'Teacher' OR IsTeachingStaff=1
                ORDER BY CASE WHEN DesignationName=N'Teacher' THEN 0 ELSE 1 END, DesignationID;
                """,
                transaction: transaction,
                cancellationToken: cancellationToken));

        if (teacherDesignationId is null)
        {
            throw new InvalidOperationException(
                "Teacher designation is not configured. Seed StaffDesignation before creating trials.");
        }

        // Three fixed sample staff. Each tuple holds a code suffix and a first and last name.
        var staffSeeds = new[]
        {
            ("01", "Ayesha", "Khan"),
            ("02", "Bilal", "Ahmed"),
            ("03", "Sana", "Malik")
        };

        // Staff codes embed the lead id, for example "T-L42-01" for lead 42. Because LeadID is
        // unique, codes from different trials do not collide.
        var codePrefix = $"L{leadId}";
        foreach (var (suffix, firstName, lastName) in staffSeeds)
        {
            var staffCode = $"T-{codePrefix}-{suffix}";
            var personId = await connection.ExecuteScalarAsync<long>(
                new CommandDefinition(
                    """
                    INSERT INTO core.Person(FirstName,LastName,Email,PrimaryPhone)
                    OUTPUT INSERTED.PersonID
                    VALUES(@FirstName,@LastName,@Email,@Phone);
                    """,
                    new
                    {
                        FirstName = firstName,
                        LastName = lastName,
                        Email = $"{firstName.ToLowerInvariant()}.{suffix}.l{leadId}@{shortName}.trial.local",
                        Phone = phone
                    },
                    transaction,
                    cancellationToken: cancellationToken));

            await connection.ExecuteAsync(
                new CommandDefinition(
                    """
                    INSERT INTO core.Staff(PersonID,StaffCode,CampusID,DesignationID,JoinDate,EmploymentStatus,BaseSalary,IsActive)
                    VALUES(@PersonId,@StaffCode,@CampusId,@DesignationId,CAST(SYSUTCDATETIME() AS date),N'Active',0,1);
                    """,
                    new
                    {
                        PersonId = personId,
                        StaffCode = staffCode,
                        CampusId = campusId,
                        DesignationId = teacherDesignationId.Value
                    },
                    transaction,
                    cancellationToken: cancellationToken));
        }

        // Gives each seeded teacher one subject by subject code. The inner join on active subjects
        // leaves a teacher unchanged if the code is missing or inactive. AvailabilityTime is set
        // only where it is still NULL.
        await connection.ExecuteAsync(
            new CommandDefinition(
                """
                UPDATE staff
                SET PrimarySubjectID = map.SubjectID,
                    AvailabilityTime = COALESCE(staff.AvailabilityTime, N'08:00 AM - 03:00 PM')
                FROM core.Staff staff
                INNER JOIN (VALUES
                    (@Staff01, N'BIO-001'),
                    (@Staff02, N'CHEM-001'),
                    (@Staff03, N'PHY-001')
                ) map(StaffCode, SubjectCode) ON map.StaffCode = staff.StaffCode
                INNER JOIN academic.Subject subject ON subject.SubjectCode = map.SubjectCode AND subject.IsActive = 1
                WHERE staff.CampusID = @CampusId;
                """,
                new
                {
                    Staff01 = $"T-{codePrefix}-01",
                    Staff02 = $"T-{codePrefix}-02",
                    Staff03 = $"T-{codePrefix}-03",
                    CampusId = campusId
                },
                transaction,
                cancellationToken: cancellationToken));

        // Grants campus access to every persona row of the lead, including the owner's NULL-track
        // row. NOT EXISTS prevents duplicate access rows.
        await connection.ExecuteAsync(
            new CommandDefinition(
                """
                INSERT INTO security.UserCampusAccess(UserID,CampusID,IsActive)
                SELECT persona.UserID, @CampusId, 1
                FROM admin.LeadTrialPersona persona
                WHERE persona.LeadID=@LeadId
                  AND NOT EXISTS (
                      SELECT 1 FROM security.UserCampusAccess existing
                      WHERE existing.UserID=persona.UserID AND existing.CampusID=@CampusId);
                """,
                new { LeadId = leadId, CampusId = campusId },
                transaction,
                cancellationToken: cancellationToken));
    }

    /// <summary>
    /// New trial schools get implementation profile done automatically.
    /// Applies to every mapped profile user (owner + admin persona).
    /// </summary>
    private static async Task SeedSchoolIdentityAndSkipProfileStepAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long ownerUserId,
        IReadOnlyList<TrialPersonaCredentialResponse> personas,
        CancellationToken cancellationToken)
    {
        // Returns 0 or 1 depending on whether the progress table exists. The whole step is skipped
        // on databases without it.
        const string implementerTableSql =
            """
            SELECT CASE WHEN OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL THEN 0 ELSE 1 END;
            """;

        var implementerTableExists = await connection.ExecuteScalarAsync<int>(
            new CommandDefinition(implementerTableSql, transaction: transaction, cancellationToken: cancellationToken));

        if (implementerTableExists == 0)
        {
            return;
        }

        // Selects the owner's user id and, when an admin persona exists, that persona's id. A null
        // @AdminUsername leaves only the owner.
        const string resolveProfileUserIdsSql =
            """
            SELECT UserID FROM security.AppUser
            WHERE UserID = @OwnerUserId
               OR (@AdminUsername IS NOT NULL AND Username = @AdminUsername);
            """;

        // Null if the persona list has no 'admin' track. The SQL guard above then matches only the
        // owner.
        var adminUsername = personas
            .FirstOrDefault(p => p.TrackKey.Equals("admin", StringComparison.OrdinalIgnoreCase))
            ?.Username;

        // Distinct guards against the owner id appearing twice.
        var profileUserIds = (await connection.QueryAsync<long>(
            new CommandDefinition(
                resolveProfileUserIdsSql,
                new { OwnerUserId = ownerUserId, AdminUsername = adminUsername },
                transaction,
                cancellationToken: cancellationToken)))
            .Distinct()
            .ToArray();

        // Each resolved user gets the 'admin-profile' and 'admin-users' steps on the admin track
        // set to Completed. As a result, the admin persona's workspace starts at 2 of 9 steps,
        // shown as 22 percent.
        foreach (var profileUserId in profileUserIds)
        {
            foreach (var profileStepKey in new[] { "admin-profile", "admin-users" })
            {
                // MERGE updates an existing step row or inserts a new one, so running it again
                // only refreshes the timestamps.
                await connection.ExecuteAsync(
                    new CommandDefinition(
                        """
                        MERGE admin.ImplementerProgress AS target
                        USING (SELECT @UserId AS UserID, N'admin' AS TrackKey, @StepKey AS StepKey) AS source
                        ON target.UserID = source.UserID AND target.TrackKey = source.TrackKey AND target.StepKey = source.StepKey
                        WHEN MATCHED THEN
                            UPDATE SET Status = N'Completed', CompletedAt = SYSUTCDATETIME(), LastVisitedAt = SYSUTCDATETIME()
                        WHEN NOT MATCHED THEN
                            INSERT (UserID, TrackKey, StepKey, Status, StartedAt, CompletedAt, LastVisitedAt)
                            VALUES (source.UserID, source.TrackKey, source.StepKey, N'Completed', SYSUTCDATETIME(), SYSUTCDATETIME(), SYSUTCDATETIME());
                        """,
                        new { UserId = profileUserId, StepKey = profileStepKey },
                        transaction,
                        cancellationToken: cancellationToken));
            }
        }
    }

    /// <summary>
    /// Builds a slug from the school name and appends 2, 3 and so on until "trialadmin@slug" is
    /// free, stopping after 9999 tries. Only the owner username is probed here. Persona usernames
    /// are checked later in CreatePersonaUserAsync, which rejects a taken one.
    /// </summary>
    private static async Task<string> CreateAvailableShortNameAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        string schoolName,
        CancellationToken cancellationToken)
    {
        // Multiple words give their lowercased initials, and a single word gives the whole
        // lowercased name. For example, "Green Valley School" gives "gvs".
        var words = schoolName.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var seed = words.Length > 1
            ? string.Concat(words.Select(word => char.ToLowerInvariant(word[0])))
            : schoolName.ToLowerInvariant();

        seed = SlugCharacters.Replace(seed, string.Empty);
        // If fewer than 3 letters and digits survive, it falls back to the whole name stripped of
        // other characters. For example, "St. Mary" gives "sm" and then "stmary".
        if (seed.Length < 3)
        {
            seed = SlugCharacters.Replace(schoolName.ToLowerInvariant(), string.Empty);
        }

        // A name with no ASCII letters or digits becomes "school". Longer slugs are cut to 30
        // characters.
        seed = string.IsNullOrWhiteSpace(seed) ? "school" : seed[..Math.Min(seed.Length, 30)];

        for (var suffix = 1; suffix <= 9999; suffix++)
        {
            var candidate = suffix == 1 ? seed : $"{seed}{suffix}";
            var exists = await connection.ExecuteScalarAsync<int>(
                new CommandDefinition(
                    "SELECT COUNT(1) FROM security.AppUser WITH(UPDLOCK,HOLDLOCK) WHERE Username=@Username;",
                    new { Username = $"trialadmin@{candidate}" },
                    transaction,
                    cancellationToken: cancellationToken));

            if (exists == 0)
            {
                return candidate;
            }
        }

        throw new InvalidOperationException("A unique short school name could not be generated.");
    }

    /// <summary>
    /// Treats null, empty and whitespace-only input as missing and throws with the given label. It
    /// returns the trimmed value, cut to maxLength without any error.
    /// </summary>
    private static string Required(string? value, string label, int maxLength)
    {
        var trimmed = value?.Trim();

        if (string.IsNullOrWhiteSpace(trimmed))
        {
            throw new InvalidOperationException($"{label} is required.");
        }

        return trimmed.Length > maxLength ? trimmed[..maxLength] : trimmed;
    }

    private static string ValidateEmail(string? value)
    {
        var normalized = Required(value, "Email address", 200).ToLowerInvariant();

        try
        {
            var address = new MailAddress(normalized);

            if (!address.Address.Equals(normalized, StringComparison.OrdinalIgnoreCase))
            {
                throw new FormatException();
            }
        }
        catch (FormatException)
        {
            throw new InvalidOperationException("Enter a valid email address.");
        }

        return normalized;
    }

    /// <summary>
    /// Requires at least 8 characters with at least one letter and one digit. char.IsLetter and
    /// char.IsDigit accept Unicode letters and digits, not only ASCII.
    /// </summary>
    private static void ValidatePassword(string? password)
    {
        if (string.IsNullOrWhiteSpace(password)
            || password.Length < 8
            || !password.Any(char.IsLetter)
            || !password.Any(char.IsDigit))
        {
            throw new InvalidOperationException(
                "Password must contain at least 8 characters, including a letter and a number.");
        }
    }

    /// <summary>
    /// Splits on the first space only. "first middle last" gives ("first", "middle last"), and a
    /// single word gives a null last name. The caller guarantees a non-blank name, so parts[0]
    /// always exists.
    /// </summary>
    private static (string FirstName, string? LastName) SplitName(string contactName)
    {
        var parts = contactName.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return (parts[0], parts.Length > 1 ? parts[1] : null);
    }

    /// <summary>
    /// Builds a plain-text body listing the expiry in UTC, the shared password, the owner login and
    /// one line per persona in blueprint order, followed by fixed instructions.
    /// </summary>
    private static string BuildCredentialEmail(
        string contactName,
        string schoolName,
        string ownerUsername,
        string password,
        DateTime expiresAt,
        IReadOnlyList<TrialPersonaCredentialResponse> personas)
    {
        // The expiry uses a fixed yyyy-MM-dd HH:mm format and is labelled UTC because
        // trialExpiresAt comes from DateTime.UtcNow.
        var builder = new StringBuilder()
            .AppendLine($"Hello {contactName},")
            .AppendLine()
            .AppendLine($"Your 14-day BelbeTros365 trial for {schoolName} is ready.")
            .AppendLine($"Trial expires (UTC): {expiresAt:yyyy-MM-dd HH:mm}")
            .AppendLine()
            .AppendLine("Shared password for all trial users below:")
            .AppendLine(password)
            .AppendLine()
            .AppendLine("Owner (full admin):")
            .AppendLine($"  {ownerUsername}")
            .AppendLine()
            .AppendLine("Role users for Trial Journey (same password):");

        // The personas appear in the same order as PersonaBlueprints, formatted as "label:
        // username".
        foreach (var persona in personas)
        {
            builder.AppendLine($"  {persona.RoleLabel}: {persona.Username}");
        }

        // Fixed closing text. Nothing in it depends on the trial's data.
        builder
            .AppendLine()
            .AppendLine("Login: https://portal.example/")
            .AppendLine("Trial Journey (resume anytime within the trial): https://portal.example/trial-implementer")
            .AppendLine("On Trial Journey, choose “Resume my trial school”, enter this email and password, then continue the next unfinished role track.")
            .AppendLine("Progress is saved per role in Implementation Guide — you can pause for days or weeks and pick up where you left off.")
            .AppendLine("Please keep these credentials private.")
            .AppendLine()
            .AppendLine("Developed by Northwind Software Studio")
            .AppendLine("https://vendor.example/");

        return builder.ToString();
    }
}
