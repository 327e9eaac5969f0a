/*
 * Records each user's progress through fixed, ordered lists of onboarding steps in
 * admin.ImplementerProgress, and returns a hub view covering every track. The start, complete and
 * skip entry points all go through MutateAsync, which checks the track and step against the static
 * table, checks earlier steps when a step is being finished, upserts the row in a transaction, and
 * then reloads the whole hub. Loading the hub first marks two admin steps as completed for users
 * linked to trial leads. It then fills in NotStarted for steps that have no row and works out
 * counts, a percentage and a suggested next step for each track. The suggested track comes from
 * the caller's role names.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Identity.Implementer
{
    public sealed class ImplementerGuideService : IImplementerGuideService
    {
        private readonly IBelbeTroDbConnectionFactory _connectionFactory;
        /// <summary>
        /// Step order matters: EnsurePrerequisitesMetAsync treats every earlier entry in a track as
        /// a prerequisite, and the hub lists steps in this order. Normalize also uses this table to
        /// reject unknown keys and to supply the canonical spelling that gets stored.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string[]> TrackSteps = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["admin"] = new[]
            {
                "admin-profile", "admin-master-data", "admin-teachers", "admin-users", "admin-roles",
                "admin-admissions", "admin-fees-setup", "admin-timetable", "admin-ready"
            },
            ["accountant"] = new[]
            {
                "acct-fees-home", "acct-fees-setup", "acct-generate-invoices",
                "acct-receive-payment", "acct-fee-records", "acct-fee-reports"
            },
            ["teacher"] = new[]
            {
                "teach-attendance", "teach-leave", "teach-study", "teach-marks", "teach-notices"
            },
            ["principal"] = new[]
            {
                "prin-hub", "prin-leave", "prin-exams", "prin-comms", "prin-access"
            },
            ["student"] = new[]
            {
                "stu-dashboard", "stu-study", "stu-notices", "stu-comms", "stu-online"
            },
            ["parent"] = new[]
            {
                "par-dashboard", "par-connect", "par-notices"
            },
            ["store"] = new[]
            {
                "store-home", "store-products", "store-requisitions", "store-stock", "store-reports"
            },
            ["shop"] = new[]
            {
                "shop-home", "shop-sales", "shop-inventory", "shop-reports"
            },
            ["hr"] = new[]
            {
                "hr-leave", "hr-staff-leave", "hr-payroll", "hr-payroll-setup", "hr-payroll-runs"
            }
        };

        /// <summary>
        /// SuggestTrack returns the first entry, in enumeration order, that shares a role with the
        /// caller. A role such as Admin appears under several tracks, so for Admin the enumeration
        /// order decides which track is suggested.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string[]> SuggestRoles = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["admin"] = new[] { "SuperAdmin", "Admin" },
            ["accountant"] = new[] { "Accountant" },
            ["teacher"] = new[] { "Teacher" },
            ["principal"] = new[] { "Principal" },
            ["student"] = new[] { "Student" },
            ["parent"] = new[] { "Parent" },
            ["store"] = new[] { "Store", "Admin" },
            ["shop"] = new[] { "Shop", "Admin" },
            ["hr"] = new[] { "HR", "Admin" }
        };

        public ImplementerGuideService(IBelbeTroDbConnectionFactory connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        public Task<ImplementerHubResponse> GetHubAsync(long userId, IReadOnlyCollection<string> roles, CancellationToken cancellationToken)
        {
            return LoadHubAsync(userId, roles, cancellationToken);
        }

        public Task<ImplementerHubResponse> StartStepAsync(long userId, string trackKey, string stepKey, IReadOnlyCollection<string> roles, CancellationToken cancellationToken)
        {
            // If the step is already Completed or Skipped, InProgress keeps that status; the
            // MERGE's Status CASE handles this.
            return MutateAsync(userId, trackKey, stepKey, roles, "InProgress", cancellationToken);
        }

        public Task<ImplementerHubResponse> CompleteStepAsync(long userId, string trackKey, string stepKey, IReadOnlyCollection<string> roles, CancellationToken cancellationToken)
        {
            return MutateAsync(userId, trackKey, stepKey, roles, "Completed", cancellationToken);
        }

        public Task<ImplementerHubResponse> SkipStepAsync(long userId, string trackKey, string stepKey, IReadOnlyCollection<string> roles, CancellationToken cancellationToken)
        {
            return MutateAsync(userId, trackKey, stepKey, roles, "Skipped", cancellationToken);
        }

        private async Task<ImplementerHubResponse> MutateAsync(long userId, string trackKey, string stepKey, IReadOnlyCollection<string> roles, string status, CancellationToken cancellationToken)
        {
            // Runs before any connection is opened, so an unknown track or step throws without
            // touching the database. The track is lowercased and the step takes the casing from
            // TrackSteps, which makes the stored keys match the hub's lookups.
            Normalize(trackKey, stepKey, out var track, out var step);
            using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
            // One ReadCommitted transaction covers both the prerequisite check and the upsert.
            using var transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
            try
            {
                // Only finishing a step is gated, so a later step can still be started out of
                // order.
                if (status.Equals("Completed", StringComparison.OrdinalIgnoreCase)
                    || status.Equals("Skipped", StringComparison.OrdinalIgnoreCase))
                {
                    await EnsurePrerequisitesMetAsync(connection, transaction, userId, track, step, cancellationToken).ConfigureAwait(false);
                }

                // If the table is missing, THROW 51010 raises an error that the catch below rolls
                // back. For an existing row, StartedAt is set only once, and CompletedAt is
                // refreshed on every complete or skip but otherwise kept. Example: completing a
                // step and then starting it again leaves Status Completed and CompletedAt
                // unchanged, and only LastVisitedAt moves.
                await connection.ExecuteAsync(new CommandDefinition(@"
IF OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL
    THROW 51010, 'Apply-Implementer-Guides.sql before using implementer progress.', 1;

MERGE admin.ImplementerProgress AS target
USING (SELECT @UserId AS UserID, @TrackKey AS TrackKey, @StepKey AS StepKey) AS source
ON target.UserID = source.UserID AND target.TrackKey = source.TrackKey AND target.StepKey = source.StepKey
WHEN MATCHED THEN UPDATE SET
    Status = CASE
        WHEN @Status = N'InProgress' AND target.Status IN (N'Completed', N'Skipped') THEN target.Status
        ELSE @Status END,
    StartedAt = CASE WHEN target.StartedAt IS NULL THEN SYSUTCDATETIME() ELSE target.StartedAt END,
    CompletedAt = CASE WHEN @Status IN (N'Completed', N'Skipped') THEN SYSUTCDATETIME() ELSE target.CompletedAt END,
    LastVisitedAt = SYSUTCDATETIME()
WHEN NOT MATCHED THEN INSERT (UserID, TrackKey, StepKey, Status, StartedAt, CompletedAt, LastVisitedAt)
VALUES (
    @UserId,
    @TrackKey,
    @StepKey,
    @Status,
    SYSUTCDATETIME(),
    CASE WHEN @Status IN (N'Completed', N'Skipped') THEN SYSUTCDATETIME() ELSE NULL END,
    SYSUTCDATETIME());",
                    new { UserId = userId, TrackKey = track, StepKey = step, Status = status },
                    transaction,
                    cancellationToken: cancellationToken)).ConfigureAwait(false);

                // The commit happens before the reload, so the hub read on another connection sees
                // this change.
                transaction.Commit();
            }
            catch
            {
                // Rolls back on any failure, including a prerequisite InvalidOperationException,
                // and then rethrows the original exception.
                transaction.Rollback();
                throw;
            }

            // LoadHubAsync opens its own connection, so the returned hub reflects committed data
            // plus any trial auto-completion.
            return await LoadHubAsync(userId, roles, cancellationToken).ConfigureAwait(false);
        }

        private static async Task EnsurePrerequisitesMetAsync(
            IDbConnection connection,
            IDbTransaction transaction,
            long userId,
            string track,
            string step,
            CancellationToken cancellationToken)
        {
            // Normalize has already rejected unknown tracks, so this early return only guards
            // direct calls.
            if (!TrackSteps.TryGetValue(track, out var steps))
            {
                return;
            }

            // The first step (index 0) has no prerequisites. Example: completing admin-users
            // (index 4) requires admin-profile, admin-master-data, admin-teachers and admin-roles
            // to be Completed or Skipped.
            var index = Array.FindIndex(steps, item => item.Equals(step, StringComparison.OrdinalIgnoreCase));
            if (index <= 0)
            {
                return;
            }

            // The table is checked before it is queried, so a missing table gives the same setup
            // message as the MERGE path.
            var hasProgressTable = await connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
SELECT CASE WHEN OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL THEN 0 ELSE 1 END;", transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (hasProgressTable == 0)
            {
                throw new InvalidOperationException("Apply-Implementer-Guides.sql before using implementer progress.");
            }

            var priorKeys = steps.Take(index).ToArray();
            // Dapper expands the array into an IN list with one parameter per key. The returned
            // keys are hashed case-insensitively to match priorKeys.
            var covered = (await connection.QueryAsync<string>(new CommandDefinition(@"
SELECT StepKey
FROM admin.ImplementerProgress
WHERE UserID = @UserId
  AND TrackKey = @TrackKey
  AND StepKey IN @StepKeys
  AND Status IN (N'Completed', N'Skipped');",
                new { UserId = userId, TrackKey = track, StepKeys = priorKeys },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false)).ToHashSet(StringComparer.OrdinalIgnoreCase);

            // A prior step that has no row or is only InProgress blocks finishing this step.
            if (priorKeys.Any(key => !covered.Contains(key)))
            {
                throw new InvalidOperationException("Complete or Mark done all prerequisite steps before finishing this step.");
            }
        }

        private async Task<ImplementerHubResponse> LoadHubAsync(long userId, IReadOnlyCollection<string> roles, CancellationToken cancellationToken)
        {
            using var connection = await _connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);
            // Runs before the read, so trial auto-completed rows already appear in this response.
            await EnsureTrialSchoolIdentityStepCompleteAsync(connection, userId, cancellationToken).ConfigureAwait(false);
            // Stays empty when the table is missing, so the hub still returns every step as
            // NotStarted instead of failing.
            IReadOnlyCollection<ImplementerStepProgressResponse> rows = Array.Empty<ImplementerStepProgressResponse>();
            var hasProgressTable = await connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
SELECT CASE WHEN OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL THEN 0 ELSE 1 END;", cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (hasProgressTable == 1)
            {
                var loadedRows = await connection.QueryAsync<ImplementerStepProgressResponse>(new CommandDefinition(@"
SELECT TrackKey, StepKey, Status, StartedAt, CompletedAt, LastVisitedAt
FROM admin.ImplementerProgress
WHERE UserID = @UserId;", new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
                rows = loadedRows.ToArray();
            }
            // The key is track and step joined with a pipe. Two rows whose keys differ only in
            // case would make ToDictionary throw.
            var byKey = rows.ToDictionary(row => $"{row.TrackKey}|{row.StepKey}", row => row, StringComparer.OrdinalIgnoreCase);
            var tracks = new List<ImplementerTrackProgressResponse>();

            // Rows whose keys are not in TrackSteps are never looked up, so they do not show up in
            // the hub.
            foreach (var pair in TrackSteps)
            {
                var steps = pair.Value.Select(stepKey =>
                {
                    if (byKey.TryGetValue($"{pair.Key}|{stepKey}", out var progress))
                    {
                        return progress;
                    }

                    return new ImplementerStepProgressResponse(pair.Key, stepKey, "NotStarted", null, null, null);
                }).ToArray();

                // Skipped counts as done here, just as it does in the prerequisite check.
                var completed = steps.Count(step => step.Status.Equals("Completed", StringComparison.OrdinalIgnoreCase)
                    || step.Status.Equals("Skipped", StringComparison.OrdinalIgnoreCase));
                // Picks the first InProgress step, otherwise the first NotStarted one, otherwise
                // the last step. Example: Completed, NotStarted, InProgress suggests the third
                // step, and a fully finished track suggests its last step.
                var suggested = steps.FirstOrDefault(step => step.Status.Equals("InProgress", StringComparison.OrdinalIgnoreCase))?.StepKey
                    ?? steps.FirstOrDefault(step => step.Status.Equals("NotStarted", StringComparison.OrdinalIgnoreCase))?.StepKey
                    ?? steps.LastOrDefault()?.StepKey;

                // The percentage is rounded to the nearest integer. Example: 1 of the 6 accountant
                // steps is 16.67, which rounds to 17, and 2 of the 3 parent steps is 66.67, which
                // rounds to 67.
                tracks.Add(new ImplementerTrackProgressResponse(
                    pair.Key,
                    completed,
                    steps.Length,
                    steps.Length == 0 ? 0 : (int)Math.Round(100.0 * completed / steps.Length),
                    suggested,
                    steps));
            }

            // The suggested track is null when none of the caller's roles match.
            return new ImplementerHubResponse(tracks, SuggestTrack(roles));
        }

        private static async Task EnsureTrialSchoolIdentityStepCompleteAsync(
            IDbConnection connection,
            long userId,
            CancellationToken cancellationToken)
        {
            // The user counts as a trial user if they are a lead's TrialUserID or appear as a
            // persona for a lead.
            var linkedToTrial = await connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM admin.LeadsInfo lead
    WHERE lead.TrialUserID = @UserId
       OR EXISTS (
            SELECT 1 FROM admin.LeadTrialPersona persona
            WHERE persona.LeadID = lead.LeadID AND persona.UserID = @UserId)
) THEN 1 ELSE 0 END;",
                new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

            if (linkedToTrial == 0)
            {
                return;
            }

            var hasProgressTable = await connection.ExecuteScalarAsync<int>(new CommandDefinition(@"
SELECT CASE WHEN OBJECT_ID(N'admin.ImplementerProgress', N'U') IS NULL THEN 0 ELSE 1 END;",
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Quietly skips when the table is missing, unlike MutateAsync, which throws.
            if (hasProgressTable == 0)
            {
                return;
            }

            // Marks admin-profile and admin-users as Completed without running the prerequisite
            // check. Rows that are already Completed or Skipped are left untouched. This runs on
            // every hub load, outside any transaction.
            await connection.ExecuteAsync(new CommandDefinition(@"
MERGE admin.ImplementerProgress AS target
USING (
    SELECT @UserId AS UserID, N'admin' AS TrackKey, step.StepKey
    FROM (VALUES (N'admin-profile'), (N'admin-users')) AS step(StepKey)
) AS source
ON target.UserID = source.UserID AND target.TrackKey = source.TrackKey AND target.StepKey = source.StepKey
WHEN MATCHED AND target.Status NOT IN (N'Completed', N'Skipped') THEN
    UPDATE SET Status = N'Completed', CompletedAt = SYSUTCDATETIME(), LastVisitedAt = SYSUTCDATETIME()
WHEN NOT MATCHED THEN
    INSERT (UserID, TrackKey, StepKey, Status, StartedAt, CompletedAt, LastVisitedAt)
    VALUES (source.UserID, source.TrackKey, source.StepKey, N'Completed', SYSUTCDATETIME(), SYSUTCDATETIME(), SYSUTCDATETIME());",
                new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        private static string SuggestTrack(IReadOnlyCollection<string> roles)
        {
            // Role names are matched regardless of case.
            var granted = new HashSet<string>(roles, StringComparer.OrdinalIgnoreCase);
            foreach (var suggestion in SuggestRoles)
            {
                if (suggestion.Value.Any(granted.Contains))
                {
                    return suggestion.Key;
                }
            }

            return null;
        }

        private static void Normalize(string trackKey, string stepKey, out string track, out string step)
        {
            // A null or whitespace key becomes empty, which then fails the lookup below and
            // throws.
            track = (trackKey ?? string.Empty).Trim().ToLowerInvariant();
            var requested = (stepKey ?? string.Empty).Trim();
            // FirstOrDefault yields null when nothing matches, so the pattern fails and the method
            // throws. Example: track "ADMIN" with step " Admin-Users " becomes "admin" and
            // "admin-users".
            if (!TrackSteps.TryGetValue(track, out var steps)
                || steps.FirstOrDefault(item => item.Equals(requested, StringComparison.OrdinalIgnoreCase)) is not { } matched)
            {
                throw new InvalidOperationException("Unknown implementer track or step.");
            }

            step = matched;
        }
    }
}
