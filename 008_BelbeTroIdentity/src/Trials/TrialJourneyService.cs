/*
 * Tracks a trial user's progress through an ordered set of guided steps and per-module work items
 * stored in SQL Server tables, and queues idle-reminder emails through an outbox. Each step or
 * work-item call opens its own connection and read-committed transaction. It then resolves the
 * user's lead row, creating it from the user and person records if it is absent, and seeds a
 * progress row for every active step. It applies one mutation statement when the target step is
 * unlocked, recomputes the lead's summary columns, and returns a snapshot loaded inside the same
 * transaction. Unlocking is computed in memory by matching each step's comma-separated
 * prerequisite keys against the set of completed or skipped steps. The reminder sweep locks idle
 * trial leads, skipping rows held by other sessions, writes one notification event per lead, and
 * stamps each lead inside the same transaction.
 */
using System.Data;
using BelbeTro.Shared.Contracts.Messaging;
using BelbeTro.Shared.Infrastructure.Messaging;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.SharedKernel;
using Dapper;

namespace BelbeTro.Identity.Trials;

/// <summary>
/// The primary constructor captures only the connection factory and the outbox writer, so an
/// instance keeps no per-call state and every public call works on its own connection.
/// </summary>
public sealed class TrialJourneyService(
    IBelbeTroDbConnectionFactory connectionFactory,
    IOutboxWriter outboxWriter) : ITrialJourneyService
{
    private const string EnsureProgressSql = """
        INSERT INTO admin.TrialJourneyProgress(LeadID,StepKey,Status)
        SELECT @LeadId, step.StepKey, N'NotStarted'
        FROM admin.TrialJourneyStep step
        WHERE step.IsActive=1
          AND NOT EXISTS (
              SELECT 1 FROM admin.TrialJourneyProgress existing
              WHERE existing.LeadID=@LeadId AND existing.StepKey=step.StepKey);

        UPDATE admin.LeadsInfo
        SET CurrentStepKey=COALESCE(CurrentStepKey, (
                SELECT TOP (1) StepKey FROM admin.TrialJourneyStep WHERE IsActive=1 ORDER BY SortOrder)),
            LastJourneyActivityAt=COALESCE(LastJourneyActivityAt,SYSUTCDATETIME()),
            UpdatedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId;
        """;

    /// <summary>
    /// Completed and Skipped rows keep their status, so revisiting a finished step never reopens
    /// it, and StartedAt keeps the first visit time. The lead never drops back from Completed.
    /// CurrentStepKey is set to the requested key here, but RefreshLeadSummaryAsync runs afterwards
    /// and replaces it with the first unfinished active step.
    /// </summary>
    private const string StartStepSql = """
        UPDATE admin.TrialJourneyProgress
        SET Status=CASE WHEN Status IN (N'Completed',N'Skipped') THEN Status ELSE N'InProgress' END,
            StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
            LastVisitedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId AND StepKey=@StepKey;

        UPDATE admin.LeadsInfo
        SET JourneyStatus=CASE WHEN JourneyStatus=N'Completed' THEN JourneyStatus ELSE N'InProgress' END,
            CurrentStepKey=@StepKey,
            LastJourneyActivityAt=SYSUTCDATETIME(),
            UpdatedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId;
        """;

    /// <summary>
    /// Marks the step Completed whatever its prior status, including Skipped. StartedAt is filled
    /// as well when the step was never started, so a finished row always has both timestamps. A key
    /// with no progress row for the lead updates nothing.
    /// </summary>
    private const string CompleteStepSql = """
        UPDATE admin.TrialJourneyProgress
        SET Status=N'Completed',
            StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
            CompletedAt=SYSUTCDATETIME(),
            LastVisitedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId AND StepKey=@StepKey;
        """;

    /// <summary>
    /// Same shape as completion, including the CompletedAt stamp, so skipped and completed steps
    /// count alike as done in the summary totals and in prerequisite unlocking.
    /// </summary>
    private const string SkipStepSql = """
        UPDATE admin.TrialJourneyProgress
        SET Status=N'Skipped',
            StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
            CompletedAt=SYSUTCDATETIME(),
            LastVisitedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId AND StepKey=@StepKey;
        """;

    /// <summary>
    /// Only promotes NotStarted to InProgress and never alters a finished or in-progress status.
    /// Touching LastJourneyActivityAt on the lead pushes it out of the idle window used by
    /// QueueIdleRemindersAsync.
    /// </summary>
    private const string HeartbeatSql = """
        UPDATE admin.TrialJourneyProgress
        SET LastVisitedAt=SYSUTCDATETIME(),
            StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
            Status=CASE WHEN Status=N'NotStarted' THEN N'InProgress' ELSE Status END
        WHERE LeadID=@LeadId AND StepKey=@StepKey;

        UPDATE admin.LeadsInfo
        SET LastJourneyActivityAt=SYSUTCDATETIME(),
            JourneyStatus=CASE WHEN JourneyStatus=N'NotStarted' THEN N'InProgress' ELSE JourneyStatus END,
            UpdatedAt=SYSUTCDATETIME()
        WHERE LeadID=@LeadId;
        """;

    /// <summary>
    /// The OBJECT_ID guard turns every work-item statement into a no-op when the work-item table
    /// does not exist. The insert runs only when no row exists for the lead, module and item
    /// triple.
    /// </summary>
    private const string EnsureWorkItemSql = """
        IF OBJECT_ID(N'admin.TrialJourneyWorkItem', N'U') IS NOT NULL
        BEGIN
            INSERT INTO admin.TrialJourneyWorkItem(LeadID,ModuleKey,WorkItemKey,Status)
            SELECT @LeadId, @ModuleKey, @WorkItemKey, N'NotStarted'
            WHERE NOT EXISTS (
                SELECT 1 FROM admin.TrialJourneyWorkItem existing
                WHERE existing.LeadID=@LeadId AND existing.ModuleKey=@ModuleKey AND existing.WorkItemKey=@WorkItemKey);
        END
        """;

    /// <summary>
    /// Applies the same status-preserving rule as StartStepSql, but to a single work item within a
    /// module.
    /// </summary>
    private const string StartWorkItemSql = """
        IF OBJECT_ID(N'admin.TrialJourneyWorkItem', N'U') IS NOT NULL
        BEGIN
            UPDATE admin.TrialJourneyWorkItem
            SET Status=CASE WHEN Status IN (N'Completed',N'Skipped') THEN Status ELSE N'InProgress' END,
                StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
                LastVisitedAt=SYSUTCDATETIME()
            WHERE LeadID=@LeadId AND ModuleKey=@ModuleKey AND WorkItemKey=@WorkItemKey;
        END
        """;

    /// <summary>
    /// Completion overwrites any prior status and backfills StartedAt, as the step-level completion
    /// does.
    /// </summary>
    private const string CompleteWorkItemSql = """
        IF OBJECT_ID(N'admin.TrialJourneyWorkItem', N'U') IS NOT NULL
        BEGIN
            UPDATE admin.TrialJourneyWorkItem
            SET Status=N'Completed',
                StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
                CompletedAt=SYSUTCDATETIME(),
                LastVisitedAt=SYSUTCDATETIME()
            WHERE LeadID=@LeadId AND ModuleKey=@ModuleKey AND WorkItemKey=@WorkItemKey;
        END
        """;

    /// <summary>
    /// A skipped work item gets a CompletedAt stamp just like a completed one.
    /// </summary>
    private const string SkipWorkItemSql = """
        IF OBJECT_ID(N'admin.TrialJourneyWorkItem', N'U') IS NOT NULL
        BEGIN
            UPDATE admin.TrialJourneyWorkItem
            SET Status=N'Skipped',
                StartedAt=COALESCE(StartedAt,SYSUTCDATETIME()),
                CompletedAt=SYSUTCDATETIME(),
                LastVisitedAt=SYSUTCDATETIME()
            WHERE LeadID=@LeadId AND ModuleKey=@ModuleKey AND WorkItemKey=@WorkItemKey;
        END
        """;

    /// <summary>
    /// Passing EnsureProgressSql as the mutation makes MutateAsync run only seeding, the summary
    /// refresh and the load.
    /// </summary>
    public Task<TrialJourneyResponse> GetOrCreateAsync(long userId, CancellationToken cancellationToken)
        => MutateAsync(userId, null, EnsureProgressSql, cancellationToken);

    /// <summary>
    /// Start, complete and skip pass through the unlock check in MutateAsync. A locked or unknown
    /// step key returns the current snapshot without changing that step.
    /// </summary>
    public Task<TrialJourneyResponse> StartStepAsync(long userId, string stepKey, CancellationToken cancellationToken)
        => MutateAsync(userId, stepKey, StartStepSql, cancellationToken);

    public Task<TrialJourneyResponse> CompleteStepAsync(long userId, string stepKey, CancellationToken cancellationToken)
        => MutateAsync(userId, stepKey, CompleteStepSql, cancellationToken);

    public Task<TrialJourneyResponse> SkipStepAsync(long userId, string stepKey, CancellationToken cancellationToken)
        => MutateAsync(userId, stepKey, SkipStepSql, cancellationToken);

    /// <summary>
    /// Heartbeat is not among the statements MutateAsync checks for unlocking, so it runs for
    /// locked steps too. An unknown key changes no progress row but still refreshes the lead's
    /// activity time.
    /// </summary>
    public Task<TrialJourneyResponse> HeartbeatAsync(long userId, string stepKey, CancellationToken cancellationToken)
        => MutateAsync(userId, stepKey, HeartbeatSql, cancellationToken);

    /// <summary>
    /// Only starting a work item passes true, which also starts the owning module step. Completing
    /// or skipping a work item leaves the module step's status alone.
    /// </summary>
    public Task<TrialJourneyResponse> StartWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken)
        => MutateWorkItemAsync(userId, moduleKey, workItemKey, StartWorkItemSql, true, cancellationToken);

    public Task<TrialJourneyResponse> CompleteWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken)
        => MutateWorkItemAsync(userId, moduleKey, workItemKey, CompleteWorkItemSql, false, cancellationToken);

    public Task<TrialJourneyResponse> SkipWorkItemAsync(long userId, string moduleKey, string workItemKey, CancellationToken cancellationToken)
        => MutateWorkItemAsync(userId, moduleKey, workItemKey, SkipWorkItemSql, false, cancellationToken);

    /// <summary>
    /// Returns how many leads were queued. The whole batch shares one transaction, so any failure
    /// rolls back every outbox event and every reminder stamp written so far.
    /// </summary>
    public async Task<int> QueueIdleRemindersAsync(TimeSpan idleAfter, CancellationToken cancellationToken)
    {
        // Whole minutes with a floor of 30: 10 minutes becomes 30, 2 hours becomes 120, and 45.9
        // minutes truncates to 45.
        var idleMinutes = Math.Max(30, (int)idleAfter.TotalMinutes);
        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        try
        {
            // UPDLOCK with READPAST holds the chosen lead rows until commit and skips rows another
            // session has locked, so concurrent sweeps pick different leads. Leads with no
            // activity are measured from CreatedAt. Because of the JourneyReminderSentAt IS NULL
            // filter, and since this class never clears that column, a lead is picked once.
            var candidates = (await connection.QueryAsync<ReminderCandidate>(new CommandDefinition(
                """
                SELECT lead.LeadID,lead.SchoolName,lead.ContactName,lead.Email,lead.JourneyStatus,
                       lead.JourneyPercentComplete,lead.CurrentStepKey,step.Title AS CurrentStepTitle,
                       lead.LastJourneyActivityAt
                FROM admin.LeadsInfo lead WITH (UPDLOCK, READPAST, ROWLOCK)
                LEFT JOIN admin.TrialJourneyStep step ON step.StepKey=lead.CurrentStepKey
                WHERE lead.Status=N'Trial'
                  AND lead.TrialExpiresAt>SYSUTCDATETIME()
                  AND lead.JourneyStatus IN (N'NotStarted',N'InProgress')
                  AND lead.JourneyReminderSentAt IS NULL
                  AND COALESCE(lead.LastJourneyActivityAt,lead.CreatedAt) < DATEADD(MINUTE,-@IdleMinutes,SYSUTCDATETIME());
                """,
                new { IdleMinutes = idleMinutes },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false)).AsList();
            foreach (var candidate in candidates)
            {
                // Totals the unfinished active steps, locked ones included. For example,
                // unfinished steps of 10, 15 and 20 minutes give 45 minutes and a count of 3.
                // COALESCE yields 0 for a lead with no progress rows.
                var remaining = await connection.QuerySingleAsync<RemainingRow>(new CommandDefinition("""
                    SELECT
                        COALESCE(SUM(CASE WHEN progress.Status IN (N'Completed',N'Skipped') THEN 0 ELSE step.EstimatedMinutes END),0) AS RemainingMinutes,
                        COALESCE(SUM(CASE WHEN progress.Status IN (N'Completed',N'Skipped') THEN 0 ELSE 1 END),0) AS RemainingCount
                    FROM admin.TrialJourneyProgress progress
                    INNER JOIN admin.TrialJourneyStep step ON step.StepKey=progress.StepKey AND step.IsActive=1
                    WHERE progress.LeadID=@LeadId;
                    """, new { candidate.LeadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                // The LEFT JOIN leaves the title null when CurrentStepKey is null or names no
                // step, so generic wording is used instead.
                var body = BuildReminderEmail(candidate.ContactName, candidate.SchoolName, candidate.CurrentStepTitle ?? "your next guided step",
                    candidate.JourneyPercentComplete, remaining.RemainingCount, remaining.RemainingMinutes);
                // The outbox writer receives the sweep's connection and transaction, so the event
                // becomes durable only if the commit below succeeds, together with the stamp.
                await outboxWriter.WriteAsync(connection, transaction, new NotificationRequestedEvent(
                    "Email", candidate.Email, null, "Continue your BelbeTros365 trial journey", body,
                    "Trial.JourneyReminder", candidate.LeadId), cancellationToken).ConfigureAwait(false);
                // Stamping the lead keeps it out of every later sweep.
                await connection.ExecuteAsync(new CommandDefinition("""
                    UPDATE admin.LeadsInfo
                    SET JourneyReminderSentAt=SYSUTCDATETIME(),UpdatedAt=SYSUTCDATETIME()
                    WHERE LeadID=@LeadId;
                    """, new { candidate.LeadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // Committing releases the update locks taken by the candidate query.
            transaction.Commit();
            return candidates.Count;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Shared pipeline for step calls: resolve the lead, seed progress, optionally check unlocking
    /// and mutate, refresh the summary, then load. It returns null when no lead can be resolved for
    /// the user.
    /// </summary>
    private async Task<TrialJourneyResponse?> MutateAsync(
        long userId,
        string? stepKey,
        string mutationSql,
        CancellationToken cancellationToken)
    {
        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        try
        {
            // Resolution runs inside this transaction, so a newly created lead commits or rolls
            // back together with its progress rows.
            var leadId = await ResolveOrCreateLeadIdAsync(connection, transaction, userId, cancellationToken).ConfigureAwait(false);
            if (leadId is null)
            {
                // Without a lead there is nothing to seed or load, and the resolver inserts no row
                // when it finds no lead.
                transaction.Rollback();
                return null;
            }
            // Seeding first guarantees the targeted progress row exists before any update. It also
            // guarantees LoadAsync's inner join sees every active step.
            await connection.ExecuteAsync(new CommandDefinition(EnsureProgressSql, new { LeadId = leadId.Value, StepKey = stepKey },
                transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Ordinal equality with the constant identifies the get-or-create call, whose only
            // work was the seeding just done.
            if (!string.Equals(mutationSql, EnsureProgressSql, StringComparison.Ordinal))
            {
                // C# string equality compares contents here. Only start, complete and skip are
                // checked for unlocking, and a blank step key bypasses the check.
                if ((mutationSql == StartStepSql || mutationSql == CompleteStepSql || mutationSql == SkipStepSql)
                    && !string.IsNullOrWhiteSpace(stepKey))
                {
                    var loaded = await LoadAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
                    var requestedStep = loaded.Steps.FirstOrDefault(step =>
                        step.StepKey.Equals(stepKey, StringComparison.OrdinalIgnoreCase));
                    // The pattern treats both an unknown key (null) and a locked step as refusals.
                    // The commit keeps any lead creation and seeding done so far, and the snapshot
                    // returned was loaded before any summary refresh.
                    if (requestedStep is not { IsUnlocked: true })
                    {
                        transaction.Commit();
                        return loaded;
                    }
                }
                await connection.ExecuteAsync(new CommandDefinition(mutationSql, new { LeadId = leadId.Value, StepKey = stepKey },
                    transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // The refresh must follow the mutation so that the status, percentage and current step
            // read by LoadAsync reflect the change.
            await RefreshLeadSummaryAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
            var response = await LoadAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return response;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Same pipeline as MutateAsync, but the unlock check is always applied to the module step
    /// named by moduleKey. The mutation then targets the work item.
    /// </summary>
    private async Task<TrialJourneyResponse> MutateWorkItemAsync(
        long userId,
        string moduleKey,
        string workItemKey,
        string mutationSql,
        bool startModule,
        CancellationToken cancellationToken)
    {
        // Blank keys fall back to a plain get-or-create snapshot on a separate connection, without
        // touching any work item.
        if (string.IsNullOrWhiteSpace(moduleKey) || string.IsNullOrWhiteSpace(workItemKey))
        {
            return (await GetOrCreateAsync(userId, cancellationToken).ConfigureAwait(false))!;
        }
        using var connection = await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        try
        {
            var leadId = await ResolveOrCreateLeadIdAsync(connection, transaction, userId, cancellationToken).ConfigureAwait(false);
            if (leadId is null)
            {
                transaction.Rollback();
                // Returns null when no lead can be resolved, matching MutateAsync.
                return null!;
            }

            // moduleKey is passed as StepKey, but the seeding statement does not reference it.
            // Work items are keyed by the module's step key.
            await connection.ExecuteAsync(new CommandDefinition(EnsureProgressSql,
                new { LeadId = leadId.Value, StepKey = moduleKey }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            var loaded = await LoadAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
            var module = loaded.Steps.FirstOrDefault(step => step.StepKey.Equals(moduleKey, StringComparison.OrdinalIgnoreCase));
            // A locked or unknown module returns the snapshot without creating or updating the
            // work item.
            if (module is not { IsUnlocked: true })
            {
                transaction.Commit();
                return loaded;
            }
            // Starting a work item marks its module step InProgress too, unless the module is
            // already finished.
            if (startModule)
            {
                await connection.ExecuteAsync(new CommandDefinition(StartStepSql,
                    new { LeadId = leadId.Value, StepKey = moduleKey }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // Ensuring the row first gives the following update something to change. Completing or
            // skipping a never-started item therefore creates and finishes it in one call.
            await connection.ExecuteAsync(new CommandDefinition(EnsureWorkItemSql,
                new { LeadId = leadId.Value, ModuleKey = moduleKey, WorkItemKey = workItemKey }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            await connection.ExecuteAsync(new CommandDefinition(mutationSql,
                new { LeadId = leadId.Value, ModuleKey = moduleKey, WorkItemKey = workItemKey }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // The summary counts only step progress rows, so work-item changes alone never move
            // the percentage.
            await RefreshLeadSummaryAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
            var response = await LoadAsync(connection, transaction, leadId.Value, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return response;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Recomputes the lead's derived journey columns from its progress rows on active steps. Every
    /// mutation path runs it before loading the response.
    /// </summary>
    private static async Task RefreshLeadSummaryAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long leadId,
        CancellationToken cancellationToken)
    {
        // The leading semicolon terminates any prior statement, as a CTE requires. totals always
        // yields one row because it aggregates without GROUP BY. With no rows DoneCount is null,
        // which the first WHEN catches. Zero done keeps InProgress, so a started-but-unfinished
        // journey does not revert. Rounding example: 1 of 3 gives 33 and 2 of 3 gives 67.
        // currentStep ignores prerequisite locks, and the LEFT JOIN sets it null once all steps
        // are done. JourneyCompletedAt keeps the first completion time and is cleared when the
        // journey becomes unfinished again.
        const string refreshSql = """
            ;WITH totals AS (
                SELECT
                    SUM(CASE WHEN progress.Status IN (N'Completed',N'Skipped') THEN 1 ELSE 0 END) AS DoneCount,
                    COUNT(1) AS TotalCount
                FROM admin.TrialJourneyProgress progress
                INNER JOIN admin.TrialJourneyStep step ON step.StepKey=progress.StepKey AND step.IsActive=1
                WHERE progress.LeadID=@LeadId
            ),
            currentStep AS (
                SELECT TOP (1) progress.StepKey
                FROM admin.TrialJourneyProgress progress
                INNER JOIN admin.TrialJourneyStep step ON step.StepKey=progress.StepKey AND step.IsActive=1
                WHERE progress.LeadID=@LeadId AND progress.Status NOT IN (N'Completed',N'Skipped')
                ORDER BY step.SortOrder
            )
            UPDATE lead
            SET JourneyStatus=CASE
                    WHEN totals.TotalCount=0 THEN N'NotStarted'
                    WHEN totals.DoneCount=0 THEN CASE WHEN lead.JourneyStatus=N'InProgress' THEN N'InProgress' ELSE N'NotStarted' END
                    WHEN totals.DoneCount>=totals.TotalCount THEN N'Completed'
                    ELSE N'InProgress' END,
                JourneyPercentComplete=CASE WHEN totals.TotalCount=0 THEN 0 ELSE CAST(ROUND(100.0*totals.DoneCount/totals.TotalCount,0) AS INT) END,
                CurrentStepKey=currentStep.StepKey,
                JourneyCompletedAt=CASE WHEN totals.TotalCount>0 AND totals.DoneCount>=totals.TotalCount THEN COALESCE(lead.JourneyCompletedAt,SYSUTCDATETIME()) ELSE NULL END,
                LastJourneyActivityAt=SYSUTCDATETIME(),
                UpdatedAt=SYSUTCDATETIME()
            FROM admin.LeadsInfo lead
            CROSS JOIN totals
            LEFT JOIN currentStep ON 1=1
            WHERE lead.LeadID=@LeadId;
            """;
        await connection.ExecuteAsync(new CommandDefinition(refreshSql, new { LeadId = leadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks the lead up by TrialUserID, then tries to insert one, then falls back to a broader
    /// lookup. The result is null only when every stage finds nothing.
    /// </summary>
    private static async Task<long?> ResolveOrCreateLeadIdAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long userId,
        CancellationToken cancellationToken)
    {
        const string findSql = "SELECT LeadID FROM admin.LeadsInfo WHERE TrialUserID=@UserId;";
        var existing = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(findSql, new { UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (existing is not null) return existing;

        // Builds the lead from the user and person rows. For example, a null FirstName
        // concatenates to a single space, trims to empty, and NULLIF then falls back to the
        // username. The short name drops the fixed prefix from the username, falls back to
        // 'trial', and is cut to 40 characters. The trial runs 14 days. The insert produces no row
        // when the user or person is missing, or when a lead already holds that user ID or that
        // email.
        const string insertSql = """
            INSERT INTO admin.LeadsInfo(
                SchoolName,ShortSchoolName,ContactName,Email,Phone,Status,TrialUserID,TrialStartsAt,TrialExpiresAt,
                JourneyStatus,JourneyPercentComplete)
            OUTPUT INSERTED.LeadID
            SELECT
                COALESCE(NULLIF(LTRIM(RTRIM(CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')))), N''), appUser.Username),
                LEFT(COALESCE(NULLIF(REPLACE(appUser.Username, N'trialadmin@', N''), N''), N'trial'), 40),
                COALESCE(NULLIF(LTRIM(RTRIM(CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')))), N''), appUser.Username),
                COALESCE(NULLIF(person.Email, N''), appUser.Username),
                COALESCE(NULLIF(person.PrimaryPhone, N''), N'0000000000'),
                N'Trial',
                appUser.UserID,
                SYSUTCDATETIME(),
                DATEADD(DAY, 14, SYSUTCDATETIME()),
                N'NotStarted',
                0
            FROM security.AppUser appUser
            INNER JOIN core.Person person ON person.PersonID=appUser.PersonID
            WHERE appUser.UserID=@UserId
              AND NOT EXISTS (SELECT 1 FROM admin.LeadsInfo existing WHERE existing.TrialUserID=@UserId)
              AND NOT EXISTS (SELECT 1 FROM admin.LeadsInfo existing WHERE existing.Email=COALESCE(NULLIF(person.Email, N''), appUser.Username));
            """;
        var inserted = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(insertSql, new { UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (inserted is not null) return inserted;

        // Prefers a lead owned by this user. Otherwise it takes the lowest LeadID whose email
        // matches the user's effective email, so a user can be attached to an existing lead with
        // the same address. The inner join on AppUser returns nothing when the user does not
        // exist.
        const string retrySql = """
            SELECT TOP (1) lead.LeadID
            FROM admin.LeadsInfo lead
            INNER JOIN security.AppUser appUser ON appUser.UserID=@UserId
            INNER JOIN core.Person person ON person.PersonID=appUser.PersonID
            WHERE lead.TrialUserID=@UserId
               OR lead.Email=COALESCE(NULLIF(person.Email, N''), appUser.Username)
            ORDER BY CASE WHEN lead.TrialUserID=@UserId THEN 0 ELSE 1 END, lead.LeadID;
            """;
        return await connection.ExecuteScalarAsync<long?>(new CommandDefinition(retrySql, new { UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the response snapshot inside the caller's transaction, so uncommitted changes are
    /// visible. Step-level unlocks and the current step are computed here rather than read from the
    /// lead's stored CurrentStepKey.
    /// </summary>
    private static async Task<TrialJourneyResponse> LoadAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long leadId,
        CancellationToken cancellationToken)
    {
        const string leadSql = "SELECT LeadID,SchoolName,ContactName,Email,JourneyStatus,JourneyPercentComplete,CurrentStepKey,\n       LastJourneyActivityAt,JourneyReminderSentAt,JourneyCompletedAt\nFROM admin.LeadsInfo\nWHERE LeadID=@LeadId;";
// QuerySingleAsync throws unless exactly one lead row matches, so callers pass only an ID the
// resolver returned.
var lead = await connection.QuerySingleAsync<LeadJourneyRow>(new CommandDefinition(leadSql, new { LeadId = leadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The inner join omits active steps that lack a progress row, which is why every caller
        // seeds progress before loading.
        const string stepsSql = """
            SELECT step.StepKey,step.SortOrder,step.StageKey,step.StageTitle,step.Title,step.Problem,step.Outcome,
                   step.Route,step.EstimatedMinutes,step.UsesExcel,step.ExcelHint,step.ControlGuidance,step.WhyItMatters,
                   progress.Status,progress.StartedAt,progress.CompletedAt,progress.LastVisitedAt,step.PrerequisiteKeys
            FROM admin.TrialJourneyStep step
            INNER JOIN admin.TrialJourneyProgress progress ON progress.StepKey=step.StepKey AND progress.LeadID=@LeadId
            WHERE step.IsActive=1
            ORDER BY step.SortOrder;
            """;
        var rows = (await connection.QueryAsync<JourneyStepRow>(new CommandDefinition(stepsSql, new { LeadId = leadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).AsList();
        // Only loaded active steps enter the covered set. A prerequisite naming an inactive or
        // unknown step is therefore never met, and the step that depends on it stays locked.
        var covered = rows
            .Where(step => step.Status is "Completed" or "Skipped")
            .Select(step => step.StepKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Example: A is done, B requires A, and C requires B. Then covered is {A}, B is unlocked
        // and C is locked.
        var steps = rows.Select(step => new TrialJourneyStepResponse(
            step.StepKey,step.SortOrder,step.StageKey,step.StageTitle,step.Title,step.Problem,step.Outcome,step.Route,
            step.EstimatedMinutes,step.UsesExcel,step.ExcelHint,step.ControlGuidance,step.WhyItMatters,step.Status,
            step.StartedAt,step.CompletedAt,step.LastVisitedAt,step.PrerequisiteKeys) { IsUnlocked = PrerequisitesMet(step.PrerequisiteKeys, covered) }).ToList();

        // An empty array is the default so the response carries no null work-item list when the
        // table is absent.
        TrialJourneyWorkItemResponse[] workItems = [];
        if (await WorkItemTableExistsAsync(connection, transaction, cancellationToken).ConfigureAwait(false))
        {
            const string workItemSql = """
                SELECT ModuleKey, WorkItemKey, Status, StartedAt, CompletedAt, LastVisitedAt
                FROM admin.TrialJourneyWorkItem
                WHERE LeadID=@LeadId;
                """;
            var rowsWork = await connection.QueryAsync<JourneyWorkItemRow>(
                new CommandDefinition(workItemSql, new { LeadId = leadId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            workItems = rowsWork.Select(item => new TrialJourneyWorkItemResponse(
                item.ModuleKey,
                item.WorkItemKey,
                item.Status,
                item.StartedAt,
                item.CompletedAt,
                item.LastVisitedAt)).ToArray();
        }

        var completed = steps.Count(step => step.Status is "Completed" or "Skipped");
        var remaining = steps.Where(step => step.Status is not ("Completed" or "Skipped")).ToArray();
        // Picks the first unfinished unlocked step by SortOrder, falls back to the first
        // unfinished step, and is null when every step is done.
        var currentStepKey = steps.FirstOrDefault(step => step.Status is not ("Completed" or "Skipped") && step.IsUnlocked)?.StepKey
                             ?? remaining.FirstOrDefault()?.StepKey;
        // The percentage comes from the stored lead column that RefreshLeadSummaryAsync maintains.
        // The counts and minute totals are recomputed from the loaded steps.
        return new TrialJourneyResponse(
            lead.LeadId,lead.SchoolName,lead.ContactName,lead.Email,lead.JourneyStatus,completed,remaining.Length,steps.Count,
            lead.JourneyPercentComplete,remaining.Sum(step => step.EstimatedMinutes),steps.Sum(step => step.EstimatedMinutes),currentStepKey,
            lead.LastJourneyActivityAt,lead.JourneyReminderSentAt,lead.JourneyCompletedAt,steps,workItems);
    }

    /// <summary>
    /// OBJECT_ID returns NULL for a missing table, and `is &gt; 0` treats that as false.
    /// </summary>
    private static async Task<bool> WorkItemTableExistsAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        CancellationToken cancellationToken)
    {
        var exists = await connection.ExecuteScalarAsync<int?>(new CommandDefinition(
            "SELECT OBJECT_ID(N'admin.TrialJourneyWorkItem', N'U');",
            transaction: transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        return exists is > 0;
    }

    /// <summary>
    /// Dapper fills this record from the lead query's columns by name.
    /// </summary>
    private sealed record LeadJourneyRow(
        long LeadId,
        string SchoolName,
        string ContactName,
        string Email,
        string JourneyStatus,
        int JourneyPercentComplete,
        string? CurrentStepKey,
        DateTime? LastJourneyActivityAt,
        DateTime? JourneyReminderSentAt,
        DateTime? JourneyCompletedAt);

    /// <summary>
    /// Mutable row type filled by Dapper from the steps query. PrerequisiteKeys holds the raw
    /// comma-separated text that ParsePrerequisiteKeys splits.
    /// </summary>
    private sealed class JourneyStepRow
    {
        public string StepKey { get; set; } = string.Empty;
        public int SortOrder { get; set; }
        public string StageKey { get; set; } = string.Empty;
        public string StageTitle { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string Problem { get; set; } = string.Empty;
        public string Outcome { get; set; } = string.Empty;
        public string Route { get; set; } = string.Empty;
        public int EstimatedMinutes { get; set; }
        public bool UsesExcel { get; set; }
        public string? ExcelHint { get; set; }
        public string ControlGuidance { get; set; } = string.Empty;
        public string WhyItMatters { get; set; } = string.Empty;
        public string Status { get; set; } = "NotStarted";
        public DateTime? StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public DateTime? LastVisitedAt { get; set; }
        public string? PrerequisiteKeys { get; set; }
    }

    private sealed class JourneyWorkItemRow
    {
        public string ModuleKey { get; set; } = string.Empty;
        public string WorkItemKey { get; set; } = string.Empty;
        public string Status { get; set; } = "NotStarted";
        public DateTime? StartedAt { get; set; }
        public DateTime? CompletedAt { get; set; }
        public DateTime? LastVisitedAt { get; set; }
    }

    /// <summary>
    /// An empty prerequisite list makes All return true, so such a step is always unlocked. Case
    /// sensitivity follows the comparer of the set passed in, which LoadAsync builds as
    /// ordinal-ignore-case. For example, "A, B" with covered {a} fails because B is missing.
    /// </summary>
    internal static bool PrerequisitesMet(string? prerequisiteKeys, IReadOnlySet<string> covered)
        => ParsePrerequisiteKeys(prerequisiteKeys).All(covered.Contains);

    /// <summary>
    /// Splits on commas, trims each entry and drops empty ones, so " A, ,B " yields A and B. A null
    /// or whitespace value yields an empty list.
    /// </summary>
    internal static IReadOnlyList<string> ParsePrerequisiteKeys(string? prerequisiteKeys)
        => string.IsNullOrWhiteSpace(prerequisiteKeys)
            ? []
            : prerequisiteKeys.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Row shape for the reminder sweep's candidate query, including the joined step title.
    /// </summary>
    private sealed record ReminderCandidate(
        long LeadId,
        string SchoolName,
        string ContactName,
        string Email,
        string JourneyStatus,
        int JourneyPercentComplete,
        string? CurrentStepKey,
        string? CurrentStepTitle,
        DateTime? LastJourneyActivityAt);

    /// <summary>
    /// Holds the per-lead totals of unfinished active steps used in the reminder text.
    /// </summary>
    private sealed record RemainingRow(int RemainingMinutes, int RemainingCount);

    /// <summary>
    /// Builds a plain-text body with one line per AppendLine, using the runtime's newline. All
    /// values are inserted as given, without escaping.
    /// </summary>
    private static string BuildReminderEmail(
        string contactName,
        string schoolName,
        string currentStepTitle,
        int percentComplete,
        int remainingCount,
        int remainingMinutes)
        => new System.Text.StringBuilder()
            .AppendLine($"Hello {contactName},")
            .AppendLine()
            .AppendLine($"You started a BelbeTros365 trial for {schoolName} and paused the guided journey.")
            .AppendLine($"Progress: {percentComplete}% complete.")
            .AppendLine($"Next step: {currentStepTitle}.")
            .AppendLine($"Still to explore: {remainingCount} workflows, about {remainingMinutes} minutes.")
            .AppendLine()
            .AppendLine("Continue where you left off:")
            .AppendLine("https://school-portal.example/school-management-software-login")
            .AppendLine("After sign-in, open Trial journey from the sidebar. We will resume the same step.")
            .AppendLine()
            .AppendLine("The fastest path is Excel setup for campuses, classes, teachers and students, then attendance, fees and notices.")
            .AppendLine()
            .AppendLine("Developed by Sample Software House")
            .AppendLine("https://sample-software.example/")
            .ToString();
}
