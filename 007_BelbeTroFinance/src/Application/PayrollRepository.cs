/*
 * Stores and reads payroll data through Dapper against SQL Server tables in the finance, core and
 * security schemas. It covers component definitions, monthly payroll runs per campus, their
 * per-staff results, and the hand-off of a run into an approval request. A run moves from Draft to
 * Calculated to Submitted here: CreateRunAsync inserts it, CalculateRunAsync rebuilds its staff
 * rows, component rows and totals, and SubmitRunAsync picks an approval policy and copies its
 * stages into a new request. Each run-changing method uses its own connection and transaction,
 * locks the run or checks campus access first, writes a PayrollAuditEvent row, commits, and then
 * re-reads the result on a fresh connection. Run, staff, approval and audit reads only return
 * campuses where the user has an active UserCampusAccess row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Application;

/// <summary>
/// Implements both IPayrollRepository and IPayrollService with the same members. The connection
/// factory is handed straight to the DapperRepository base, and every public method opens its
/// connection through OpenConnectionAsync.
/// </summary>
public sealed class PayrollRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IPayrollRepository, IPayrollService
{
    /// <summary>
    /// Shared run projection used by GetRunsAsync and LoadDetailAsync, which each append their own
    /// WHERE clause. The UserCampusAccess join is not limited to a user here, so callers must add
    /// campusAccess.UserID and IsActive conditions to get one row per run. For CreatedBy, CONCAT
    /// treats NULL names as empty text, so a user with no Person row or no names yields a single
    /// space. NULLIF turns that space into NULL, and COALESCE then falls back to the username.
    /// </summary>
    private const string RunSelect =
        """
        SELECT run.PayrollRunID,run.RunNumber,run.CampusID,campus.CampusName,run.PayrollMonth,run.Status,run.EmployeeCount,run.ExceptionCount,
               run.GrossAmount,run.DeductionAmount,run.NetAmount,run.ApprovalRequestID,
               COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) CreatedBy,
               run.CreatedAt,run.CalculatedAt,run.SubmittedAt,run.ApprovedAt,run.Notes
        FROM finance.PayrollRun run INNER JOIN core.Campus campus ON campus.CampusID=run.CampusID
        INNER JOIN security.UserCampusAccess campusAccess ON campusAccess.CampusID=run.CampusID
        INNER JOIN security.AppUser appUser ON appUser.UserID=run.CreatedByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
        """;

    /// <summary>
    /// Builds the dashboard figures in one round trip of five SELECTs. The active component count
    /// covers all campuses, while the run figures count only campuses the user actively has access
    /// to. "Current month" is the first day of the server's month from GETDATE(), compared for
    /// equality with PayrollMonth, so only runs stored on the first of the month are counted.
    /// </summary>
    public async Task<PayrollDashboardResponse> GetDashboardAsync(long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The totals exclude Cancelled and Rejected runs, but the current-run count above includes
        // them. The pending count takes every Submitted run regardless of month. The exceptions
        // count takes Calculated or Returned runs with ExceptionCount above zero. COALESCE keeps
        // each sum at zero when no run matches, so the totals query still returns exactly one row.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(
            """
            SELECT COUNT(*) FROM finance.PayrollComponent WHERE IsActive=1;
            SELECT COUNT(*) FROM finance.PayrollRun run
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            WHERE run.PayrollMonth=DATEFROMPARTS(YEAR(GETDATE()),MONTH(GETDATE()),1);
            SELECT COALESCE(SUM(run.EmployeeCount),0) EmployeeCount,COALESCE(SUM(run.GrossAmount),0) GrossAmount,COALESCE(SUM(run.DeductionAmount),0) DeductionAmount,COALESCE(SUM(run.NetAmount),0) NetAmount
            FROM finance.PayrollRun run
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            WHERE run.PayrollMonth=DATEFROMPARTS(YEAR(GETDATE()),MONTH(GETDATE()),1) AND run.Status NOT IN (N'Cancelled',N'Rejected');
            SELECT COUNT(*) FROM finance.PayrollRun run
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            WHERE run.Status=N'Submitted';
            SELECT COUNT(*) FROM finance.PayrollRun run
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            WHERE run.ExceptionCount>0 AND run.Status IN (N'Calculated',N'Returned');
            """,
            new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each read consumes the next result set, so these reads must follow the SELECT order
        // above. Each set yields exactly one row, as ReadSingleAsync requires.
        var activeComponents = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        var currentRuns = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        // Dapper fills the sum row onto PayrollTotalsRow by column name.
        var totals = await grid.ReadSingleAsync<PayrollTotalsRow>().ConfigureAwait(false);
        var pending = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        var exceptions = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        return new PayrollDashboardResponse(activeComponents, currentRuns, totals.EmployeeCount, totals.GrossAmount,
            totals.DeductionAmount, totals.NetAmount, pending, exceptions);
    }

    /// <summary>
    /// Lists components sorted by type, then by name. With includeInactive false only IsActive rows
    /// come back; with true the first condition is met for every row, so inactive components are
    /// included.
    /// </summary>
    public async Task<IReadOnlyCollection<PayrollComponentResponse>> GetComponentsAsync(bool includeInactive, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<PayrollComponentResponse>(new CommandDefinition(
            """
            SELECT PayrollComponentID AS PayrollComponentId,ComponentCode,ComponentName,ComponentType,CalculationType,DefaultValue,ApplyByDefault,IsTaxable,IsActive
            FROM finance.PayrollComponent WHERE @IncludeInactive=1 OR IsActive=1 ORDER BY ComponentType,ComponentName;
            """,
            new { IncludeInactive = includeInactive }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Inserts when componentId is null and updates otherwise, then reads the saved row back in the
    /// same batch. Code and name are trimmed here, and the code is upper-cased in SQL, so " bonus "
    /// is stored as "BONUS". Type and calculation type go through Normalize, so "percentOfBasic"
    /// becomes "PercentOfBasic", the spelling CalculateRunAsync compares against.
    /// </summary>
    public async Task<PayrollComponentResponse> SaveComponentAsync(long? componentId, SavePayrollComponentRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // If an update matches no row, the batch raises error 51000. That reaches the caller as a
        // database exception instead of an empty result. QuerySingleAsync otherwise receives the
        // one saved row.
        return await connection.QuerySingleAsync<PayrollComponentResponse>(new CommandDefinition(
            """
            IF @ComponentId IS NULL
            BEGIN
                INSERT INTO finance.PayrollComponent(ComponentCode,ComponentName,ComponentType,CalculationType,DefaultValue,ApplyByDefault,IsTaxable,IsActive,CreatedByUserID,UpdatedByUserID)
                VALUES(UPPER(@ComponentCode),@ComponentName,@ComponentType,@CalculationType,@DefaultValue,@ApplyByDefault,@IsTaxable,@IsActive,@UserId,@UserId);
                SET @ComponentId=SCOPE_IDENTITY();
            END
            ELSE
            BEGIN
                UPDATE finance.PayrollComponent SET ComponentCode=UPPER(@ComponentCode),ComponentName=@ComponentName,ComponentType=@ComponentType,
                    CalculationType=@CalculationType,DefaultValue=@DefaultValue,ApplyByDefault=@ApplyByDefault,IsTaxable=@IsTaxable,IsActive=@IsActive,
                    UpdatedByUserID=@UserId,UpdatedAt=SYSUTCDATETIME()
                WHERE PayrollComponentID=@ComponentId;
                IF @@ROWCOUNT=0 THROW 51000,'Payroll component was not found.',1;
            END;
            SELECT PayrollComponentID AS PayrollComponentId,ComponentCode,ComponentName,ComponentType,CalculationType,DefaultValue,ApplyByDefault,IsTaxable,IsActive
            FROM finance.PayrollComponent WHERE PayrollComponentID=@ComponentId;
            """,
            new { ComponentId = componentId, ComponentCode = request.ComponentCode.Trim(), ComponentName = request.ComponentName.Trim(), ComponentType = Normalize(request.ComponentType), CalculationType = Normalize(request.CalculationType),
                request.DefaultValue, request.ApplyByDefault, request.IsTaxable, request.IsActive, UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Returns up to take runs from campuses the user actively can access, optionally limited to
    /// one campus. Results are ordered newest month first, then newest id within a month.
    /// </summary>
    public async Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetRunsAsync(long userId, long? campusId, int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // TOP (@Take) is spliced in by replacing "SELECT run." in RunSelect; that text occurs once
        // there, so only the outer SELECT changes. The appended raw string starts with an empty
        // line, which puts WHERE on a new line after RunSelect's last join.
        return (await connection.QueryAsync<PayrollRunRow>(new CommandDefinition(
            RunSelect.Replace("SELECT run.", "SELECT TOP (@Take) run.", StringComparison.Ordinal) + """
            
            WHERE campusAccess.UserID=@UserId AND campusAccess.IsActive=1 AND (@CampusId IS NULL OR run.CampusID=@CampusId)
            ORDER BY run.PayrollMonth DESC,run.PayrollRunID DESC;
            """, new { UserId = userId, CampusId = campusId, Take = take }, cancellationToken: cancellationToken)).ConfigureAwait(false)).Select(MapRun).ToArray();
    }

    /// <summary>
    /// Returns null when the run does not exist or the user has no active access to its campus.
    /// This read runs without a transaction.
    /// </summary>
    public async Task<PayrollRunDetailResponse?> GetRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return await LoadDetailAsync(connection, null, payrollRunId, userId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates a Draft run for one campus and month inside a transaction, after confirming the
    /// user's campus access, and returns its summary.
    /// </summary>
    public async Task<PayrollRunSummaryResponse> CreateRunAsync(CreatePayrollRunRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The access check, insert, run-number update and audit row commit together. Any throw
        // before Commit leaves the transaction uncommitted, and disposing it rolls everything
        // back.
        using var transaction = connection.BeginTransaction();
        await EnsureCampusAccessAsync(connection, transaction, userId, request.CampusId, cancellationToken).ConfigureAwait(false);
        // The duplicate check and the insert run in one batch. An existing run for the same campus
        // and month blocks creation unless it is Cancelled, Rejected or Reversed. RunNumber starts
        // as a placeholder because the identity it is built from does not exist until the row is
        // inserted. PayrollMonth is converted from DateOnly to a DateTime at midnight.
        var runId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            """
            IF EXISTS(SELECT 1 FROM finance.PayrollRun WHERE CampusID=@CampusId AND PayrollMonth=@PayrollMonth AND Status NOT IN(N'Cancelled',N'Rejected',N'Reversed'))
                THROW 51000,'An active payroll run already exists for this campus and month.',1;
            INSERT INTO finance.PayrollRun(RunNumber,CampusID,PayrollMonth,Status,Notes,CreatedByUserID,UpdatedByUserID)
            OUTPUT INSERTED.PayrollRunID
            VALUES(N'PENDING',@CampusId,@PayrollMonth,N'Draft',@Notes,@UserId,@UserId);
            """,
            new { request.CampusId, PayrollMonth = request.PayrollMonth.ToDateTime(TimeOnly.MinValue), Notes = Clean(request.Notes), UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Rewrites RunNumber as "PR-", then the month formatted yyyyMM, a dash and the new id, so
        // run 57 ends in "-57". This has to run after the insert that produced the id.
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE finance.PayrollRun SET RunNumber=CONCAT(N'PR-',FORMAT(PayrollMonth,N'yyyyMM'),N'-',PayrollRunID) WHERE PayrollRunID=@RunId;", new { RunId = runId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The audit details are the whole request serialized to JSON.
        await InsertAuditAsync(connection, transaction, runId, "Created", userId, JsonSerializer.Serialize(request), cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // Re-reads the run through GetRunsAsync on a new connection after commit, so the summary
        // carries the final RunNumber, campus name and creator name. Single expects the new run to
        // be among the first 200 runs for that campus in newest-first order.
        return (await GetRunsAsync(userId, request.CampusId, 200, cancellationToken).ConfigureAwait(false)).Single(run => run.PayrollRunId == runId);
    }

    /// <summary>
    /// Rebuilds a run's results from scratch and sets its status to Calculated. Earlier staff and
    /// component rows for the run are deleted. Active staff of the run's campus are snapshotted
    /// with their base salary, and each active ApplyByDefault component is applied to every staff
    /// row. Staff totals and run totals are then recomputed, and SubmittedAt and ApprovalRequestID
    /// are cleared, so recalculating a Returned run detaches it from its old request. With
    /// unchanged staff and components, repeating the call produces the same figures.
    /// </summary>
    public async Task<PayrollRunDetailResponse> CalculateRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // LockRunAsync holds an update lock on the run row until commit, so two calculations on
        // the same run, or a calculation and a submission, wait for each other. It also throws
        // when the user lacks campus access.
        var run = await LockRunAsync(connection, transaction, payrollRunId, userId, cancellationToken).ConfigureAwait(false);
        // Any other status, including Submitted, is rejected before anything is deleted.
        if (run.Status is not ("Draft" or "Calculated" or "Returned")) throw new InvalidOperationException("Only draft, calculated, or returned payroll can be calculated.");
        // Component rows are deleted before staff rows because they reference PayrollRunStaff. A
        // PercentOfBasic component is BasicSalary × DefaultValue / 100, rounded to 2 places; any
        // other type uses DefaultValue as a fixed amount. For example, basic 50000 with a 10
        // percent earning and a fixed 1500 deduction gives earnings 5000.00, gross 55000,
        // deductions 1500 and net 53500. With basic 1000 and the same deduction, net is -500 and
        // the row gets the negative-net exception. The LEFT JOIN gives staff without components
        // zero sums.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            DELETE component FROM finance.PayrollRunStaffComponent component INNER JOIN finance.PayrollRunStaff staffResult ON staffResult.PayrollRunStaffID=component.PayrollRunStaffID WHERE staffResult.PayrollRunID=@PayrollRunId;
            DELETE FROM finance.PayrollRunStaff WHERE PayrollRunID=@PayrollRunId;

            INSERT INTO finance.PayrollRunStaff(PayrollRunID,StaffID,BasicSalary,GrossAmount,DeductionAmount,NetAmount,ExceptionMessage)
            SELECT @PayrollRunId,staff.StaffID,staff.BaseSalary,staff.BaseSalary,0,staff.BaseSalary,
                   CASE WHEN staff.BaseSalary<=0 THEN N'Base salary must be greater than zero.' ELSE NULL END
            FROM core.Staff staff WHERE staff.CampusID=@CampusId AND staff.IsActive=1 AND staff.EmploymentStatus=N'Active';

            INSERT INTO finance.PayrollRunStaffComponent(PayrollRunStaffID,PayrollComponentID,ComponentCode,ComponentName,ComponentType,Amount,SourceDescription)
            SELECT result.PayrollRunStaffID,component.PayrollComponentID,component.ComponentCode,component.ComponentName,component.ComponentType,
                   ROUND(CASE component.CalculationType WHEN N'PercentOfBasic' THEN result.BasicSalary*component.DefaultValue/100 ELSE component.DefaultValue END,2),
                   CASE component.CalculationType WHEN N'PercentOfBasic' THEN CONCAT(component.DefaultValue,N'% of basic salary') ELSE N'Default fixed component' END
            FROM finance.PayrollRunStaff result CROSS JOIN finance.PayrollComponent component
            WHERE result.PayrollRunID=@PayrollRunId AND component.IsActive=1 AND component.ApplyByDefault=1;

            ;WITH totals AS(
                SELECT result.PayrollRunStaffID,
                       COALESCE(SUM(CASE WHEN component.ComponentType=N'Earning' THEN component.Amount ELSE 0 END),0) AS Earnings,
                       COALESCE(SUM(CASE WHEN component.ComponentType=N'Deduction' THEN component.Amount ELSE 0 END),0) AS Deductions
                FROM finance.PayrollRunStaff result LEFT JOIN finance.PayrollRunStaffComponent component ON component.PayrollRunStaffID=result.PayrollRunStaffID
                WHERE result.PayrollRunID=@PayrollRunId GROUP BY result.PayrollRunStaffID
            )
            UPDATE result SET GrossAmount=result.BasicSalary+totals.Earnings,DeductionAmount=totals.Deductions,
                NetAmount=result.BasicSalary+totals.Earnings-totals.Deductions,
                ExceptionMessage=CASE WHEN result.BasicSalary<=0 THEN N'Base salary must be greater than zero.' WHEN result.BasicSalary+totals.Earnings-totals.Deductions<0 THEN N'Net pay cannot be negative.' ELSE NULL END
            FROM finance.PayrollRunStaff result INNER JOIN totals ON totals.PayrollRunStaffID=result.PayrollRunStaffID;

            UPDATE run SET Status=N'Calculated',EmployeeCount=summary.EmployeeCount,ExceptionCount=summary.ExceptionCount,
                GrossAmount=summary.GrossAmount,DeductionAmount=summary.DeductionAmount,NetAmount=summary.NetAmount,
                CalculatedAt=SYSUTCDATETIME(),SubmittedAt=NULL,ApprovalRequestID=NULL,UpdatedByUserID=@UserId,UpdatedAt=SYSUTCDATETIME()
            FROM finance.PayrollRun run CROSS APPLY(
                SELECT COUNT(*) EmployeeCount,SUM(CASE WHEN ExceptionMessage IS NULL THEN 0 ELSE 1 END) ExceptionCount,
                       COALESCE(SUM(GrossAmount),0) GrossAmount,COALESCE(SUM(DeductionAmount),0) DeductionAmount,COALESCE(SUM(NetAmount),0) NetAmount
                FROM finance.PayrollRunStaff WHERE PayrollRunID=@PayrollRunId
            ) summary WHERE run.PayrollRunID=@PayrollRunId;
            """, new { PayrollRunId = payrollRunId, CampusId = run.CampusId, UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The Calculated audit entry carries no details.
        await InsertAuditAsync(connection, transaction, payrollRunId, "Calculated", userId, null, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // Reads the run back on a new connection after commit. The null check covers a run that is
        // no longer visible to the user.
        return await GetRunAsync(payrollRunId, userId, cancellationToken).ConfigureAwait(false) ?? throw new InvalidOperationException("Calculated payroll run was not found.");
    }

    /// <summary>
    /// Moves a Calculated run into approval inside one transaction. It checks the run and picks one
    /// payroll approval policy for its campus and net amount. It then creates an ApprovalRequest
    /// with a copy of every policy stage and its permissions. Finally it marks the run Submitted
    /// and writes audit rows for both the request and the run.
    /// </summary>
    public async Task<ApprovalRequestResponse> SubmitRunAsync(long payrollRunId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        var run = await LockRunAsync(connection, transaction, payrollRunId, userId, cancellationToken).ConfigureAwait(false);
        // The checks run in this order: status first, then an empty run, then any staff row with
        // an exception. Each check throws before any write, and the rollback on dispose releases
        // the lock.
        if (run.Status != "Calculated") throw new InvalidOperationException("Only calculated payroll can be submitted.");
        if (run.EmployeeCount == 0) throw new InvalidOperationException("Payroll has no employees.");
        if (run.ExceptionCount > 0) throw new InvalidOperationException("Resolve payroll exceptions before submission.");
        // Candidates are active Payroll policies for this campus or for all campuses whose range
        // contains the run's net amount; a NULL MaxAmount leaves the range open upward. A
        // campus-specific policy beats a global one, and among those the highest MinAmount wins.
        // For example, net 120000 with global policies from 0 upward and from 100000 to 500000
        // picks the second, unless a policy for this campus also covers 120000.
        var policy = await connection.QuerySingleOrDefaultAsync<PolicyMatchRow>(new CommandDefinition(
            """
            SELECT TOP(1) ApprovalPolicyID FROM finance.ApprovalPolicy
            WHERE WorkflowType=N'Payroll' AND IsActive=1 AND (CampusID=@CampusId OR CampusID IS NULL)
              AND MinAmount<=@Amount AND (MaxAmount IS NULL OR MaxAmount>=@Amount)
            ORDER BY CASE WHEN CampusID=@CampusId THEN 0 ELSE 1 END,MinAmount DESC;
            """, new { CampusId = run.CampusId, Amount = run.NetAmount }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // With no matching policy no request can be created, so the whole submission stops here.
        if (policy is null) throw new InvalidOperationException("No active payroll approval policy covers this campus and amount.");
        // The matched row itself is the parameter object, so @ApprovalPolicyId binds from its
        // ApprovalPolicyId property. Stages come back in SequenceNumber order, so stages[0] has
        // the lowest sequence number and becomes the starting stage.
        var stages = (await connection.QueryAsync<PolicyStageRow>(new CommandDefinition(
            """
            SELECT ApprovalStageID,SequenceNumber,StageName,CompletionMode,MinimumApprovals FROM finance.ApprovalPolicyStage
            WHERE ApprovalPolicyID=@ApprovalPolicyId ORDER BY SequenceNumber;
            """, policy, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // A policy without stages would leave the request with no stage to start from, so it is
        // rejected.
        if (stages.Length == 0) throw new InvalidOperationException("The matching payroll approval policy has no stages.");
        // The description is built from the run number plus the month name and year, formatted
        // with the current culture. The same payload becomes the request's PayloadJson and the
        // request audit details. The report snapshot later reads PayrollRunId and EmployeeCount
        // back out of that JSON.
        var payload = new SubmitPayrollApprovalRequest(run.PayrollRunId, run.CampusId, DateOnly.FromDateTime(run.PayrollMonth), run.NetAmount, run.EmployeeCount,
            $"Payroll {run.RunNumber} for {run.PayrollMonth:MMMM yyyy}");
        // The request's amount is the run's net amount, and its CurrentSequenceNumber starts at
        // the first stage's number.
        var requestId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            """
            INSERT INTO finance.ApprovalRequest(ApprovalPolicyID,WorkflowType,CampusID,Amount,CurrentSequenceNumber,PayloadJson,SubmittedByUserID)
            OUTPUT INSERTED.ApprovalRequestID
            VALUES(@ApprovalPolicyId,N'Payroll',@CampusId,@Amount,@CurrentSequenceNumber,@PayloadJson,@UserId);
            """, new { ApprovalPolicyId = policy.ApprovalPolicyId, CampusId = run.CampusId, Amount = run.NetAmount, CurrentSequenceNumber = stages[0].SequenceNumber,
                PayloadJson = JsonSerializer.Serialize(payload), UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each policy stage is copied into the request with its name, completion mode and minimum
        // approvals. The first stage starts Pending and the rest start Waiting; any stage sharing
        // the lowest sequence number is also Pending.
        foreach (var stage in stages)
        {
            var requestStageId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
                """
                INSERT INTO finance.ApprovalRequestStage(ApprovalRequestID,SequenceNumber,StageName,CompletionMode,MinimumApprovals,Status)
                OUTPUT INSERTED.ApprovalRequestStageID VALUES(@RequestId,@SequenceNumber,@StageName,@CompletionMode,@MinimumApprovals,@Status);
                """, new { RequestId = requestId, stage.SequenceNumber, stage.StageName, stage.CompletionMode, stage.MinimumApprovals,
                    Status = stage.SequenceNumber == stages[0].SequenceNumber ? "Pending" : "Waiting" }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Copies the permissions allowed to act on the policy stage onto the new request stage
            // in one set-based insert. A policy stage with no permissions gives the request stage
            // none.
            await connection.ExecuteAsync(new CommandDefinition(
                """
                INSERT INTO finance.ApprovalRequestStagePermission(ApprovalRequestStageID,PermissionID)
                SELECT @RequestStageId,PermissionID FROM finance.ApprovalPolicyStagePermission WHERE ApprovalStageID=@ApprovalStageId;
                """, new { RequestStageId = requestStageId, ApprovalStageId = stage.ApprovalStageId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        // Links the run to its request and marks it Submitted. CalculateRunAsync clears this link
        // if a Returned run is recalculated.
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE finance.PayrollRun SET Status=N'Submitted',ApprovalRequestID=@RequestId,SubmittedAt=SYSUTCDATETIME(),UpdatedByUserID=@UserId,UpdatedAt=SYSUTCDATETIME() WHERE PayrollRunID=@PayrollRunId;",
            new { RequestId = requestId, PayrollRunId = payrollRunId, UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The request's own audit row goes to FinanceAuditEvent, separate from the run's
        // PayrollAuditEvent row written next.
        await connection.ExecuteAsync(new CommandDefinition(
            """
            INSERT INTO finance.FinanceAuditEvent(EntityType,EntityID,ActionName,PerformedByUserID,CampusID,DetailsJson)
            VALUES(N'ApprovalRequest',@RequestId,N'Submitted',@UserId,@CampusId,@DetailsJson);
            """, new { RequestId = requestId, UserId = userId, CampusId = run.CampusId, DetailsJson = JsonSerializer.Serialize(payload) }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The run's audit details hold only the new request id.
        await InsertAuditAsync(connection, transaction, payrollRunId, "Submitted", userId, JsonSerializer.Serialize(new { ApprovalRequestId = requestId }), cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        // The response is built in memory instead of read back. Campus name and the other name
        // field are empty strings, the status is "Pending" at the first stage, the timestamp comes
        // from DateTime.UtcNow, and the decision list is empty.
        return new ApprovalRequestResponse(requestId, "Payroll", run.CampusId, string.Empty, run.NetAmount, "Pending", stages[0].SequenceNumber, stages[0].StageName, string.Empty,
            DateTime.UtcNow, null, null, null, payload.Description, []);
    }

    /// <summary>
    /// Returns everything a payroll report needs in eight result sets from one batch. The sets are
    /// runs, staff results, staff components, payroll approval requests, their decisions, payroll
    /// policies, run audit events, and the component catalog. A null campusId covers every campus
    /// the user actively can access.
    /// </summary>
    public async Task<PayrollReportSnapshotResponse> GetPayrollReportSnapshotAsync(long userId, long? campusId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Every set except the catalog joins or checks UserCampusAccess for the user, so rows from
        // campuses without active access drop out. Approval rows find their run by extracting
        // PayrollRunId from PayloadJson; TRY_CONVERT gives NULL for a missing or non-numeric
        // value, which leaves the run columns NULL through the LEFT JOIN. CompletedStageCount
        // counts stages that are Approved, Rejected or Returned. Policies include global ones
        // (CampusID NULL). The component catalog is unfiltered and includes inactive components.
        using var results = await connection.QueryMultipleAsync(new CommandDefinition(
            """
            SELECT run.PayrollRunID PayrollRunId,run.RunNumber,run.CampusID CampusId,campus.CampusName,run.PayrollMonth,run.Status,
                   run.EmployeeCount,run.ExceptionCount,run.GrossAmount,run.DeductionAmount,run.NetAmount,run.ApprovalRequestID ApprovalRequestId,
                   COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) CreatedBy,
                   run.CreatedAt,run.CalculatedAt,run.SubmittedAt,run.ApprovedAt,run.Notes
            FROM finance.PayrollRun run
            INNER JOIN core.Campus campus ON campus.CampusID=run.CampusID
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN security.AppUser appUser ON appUser.UserID=run.CreatedByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
            WHERE (@CampusId IS NULL OR run.CampusID=@CampusId);

            SELECT result.PayrollRunStaffID PayrollRunStaffId,result.PayrollRunID PayrollRunId,run.RunNumber,run.CampusID CampusId,campus.CampusName,
                   run.PayrollMonth,run.Status,result.StaffID StaffId,staff.StaffCode,
                   CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN N'' ELSE N' '+person.LastName END) StaffName,
                   designation.DesignationName,result.BasicSalary,result.GrossAmount,result.DeductionAmount,result.NetAmount,result.ExceptionMessage
            FROM finance.PayrollRunStaff result
            INNER JOIN finance.PayrollRun run ON run.PayrollRunID=result.PayrollRunID
            INNER JOIN core.Campus campus ON campus.CampusID=run.CampusID
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN core.Staff staff ON staff.StaffID=result.StaffID
            INNER JOIN core.Person person ON person.PersonID=staff.PersonID
            INNER JOIN core.StaffDesignation designation ON designation.DesignationID=staff.DesignationID
            WHERE (@CampusId IS NULL OR run.CampusID=@CampusId);

            SELECT component.PayrollRunStaffComponentID PayrollRunStaffComponentId,result.PayrollRunID PayrollRunId,run.RunNumber,run.CampusID CampusId,campus.CampusName,
                   run.PayrollMonth,result.StaffID StaffId,
                   CONCAT(person.FirstName,CASE WHEN person.LastName IS NULL THEN N'' ELSE N' '+person.LastName END) StaffName,
                   component.ComponentCode,component.ComponentName,component.ComponentType,component.Amount,component.SourceDescription
            FROM finance.PayrollRunStaffComponent component
            INNER JOIN finance.PayrollRunStaff result ON result.PayrollRunStaffID=component.PayrollRunStaffID
            INNER JOIN finance.PayrollRun run ON run.PayrollRunID=result.PayrollRunID
            INNER JOIN core.Campus campus ON campus.CampusID=run.CampusID
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN core.Staff staff ON staff.StaffID=result.StaffID
            INNER JOIN core.Person person ON person.PersonID=staff.PersonID
            WHERE (@CampusId IS NULL OR run.CampusID=@CampusId);

            SELECT request.ApprovalRequestID ApprovalRequestId,request.ApprovalPolicyID ApprovalPolicyId,policy.PolicyName,request.CampusID CampusId,campus.CampusName,
                   request.Amount,request.Status,request.CurrentSequenceNumber,currentStage.StageName CurrentStageName,
                   TRY_CONVERT(bigint,JSON_VALUE(request.PayloadJson,'$.PayrollRunId')) PayrollRunId,
                   payrollRun.RunNumber,payrollRun.PayrollMonth,
                   TRY_CONVERT(int,JSON_VALUE(request.PayloadJson,'$.EmployeeCount')) EmployeeCount,
                   COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),submitter.Username) SubmittedBy,
                   request.SubmittedAt,request.CompletedAt,COALESCE(stageCount.StageCount,0) StageCount,COALESCE(stageCount.CompletedStageCount,0) CompletedStageCount
            FROM finance.ApprovalRequest request
            INNER JOIN finance.ApprovalPolicy policy ON policy.ApprovalPolicyID=request.ApprovalPolicyID
            INNER JOIN core.Campus campus ON campus.CampusID=request.CampusID
            INNER JOIN security.UserCampusAccess access ON access.CampusID=request.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN security.AppUser submitter ON submitter.UserID=request.SubmittedByUserID LEFT JOIN core.Person person ON person.PersonID=submitter.PersonID
            LEFT JOIN finance.ApprovalRequestStage currentStage ON currentStage.ApprovalRequestID=request.ApprovalRequestID AND currentStage.SequenceNumber=request.CurrentSequenceNumber
            LEFT JOIN finance.PayrollRun payrollRun ON payrollRun.PayrollRunID=TRY_CONVERT(bigint,JSON_VALUE(request.PayloadJson,'$.PayrollRunId'))
            LEFT JOIN (SELECT ApprovalRequestID,COUNT(*) StageCount,SUM(CASE WHEN Status IN (N'Approved',N'Rejected',N'Returned') THEN 1 ELSE 0 END) CompletedStageCount FROM finance.ApprovalRequestStage GROUP BY ApprovalRequestID) stageCount ON stageCount.ApprovalRequestID=request.ApprovalRequestID
            WHERE request.WorkflowType=N'Payroll' AND (@CampusId IS NULL OR request.CampusID=@CampusId);

            SELECT decision.ApprovalDecisionID ApprovalDecisionId,stage.ApprovalRequestID ApprovalRequestId,stage.SequenceNumber,stage.StageName,decision.Decision,
                   COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) DecidedBy,permission.PermissionKey,decision.Remarks,decision.DecidedAt
            FROM finance.ApprovalDecision decision
            INNER JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestStageID=decision.ApprovalRequestStageID
            INNER JOIN finance.ApprovalRequest request ON request.ApprovalRequestID=stage.ApprovalRequestID AND request.WorkflowType=N'Payroll'
            INNER JOIN security.UserCampusAccess access ON access.CampusID=request.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN security.AppUser appUser ON appUser.UserID=decision.DecisionByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
            INNER JOIN security.Permission permission ON permission.PermissionID=decision.PermissionID
            WHERE (@CampusId IS NULL OR request.CampusID=@CampusId);

            SELECT policy.ApprovalPolicyID ApprovalPolicyId,policy.PolicyName,policy.CampusID CampusId,campus.CampusName,policy.MinAmount,policy.MaxAmount,policy.IsActive,
                   COUNT(stage.ApprovalStageID) StageCount
            FROM finance.ApprovalPolicy policy LEFT JOIN core.Campus campus ON campus.CampusID=policy.CampusID
            LEFT JOIN finance.ApprovalPolicyStage stage ON stage.ApprovalPolicyID=policy.ApprovalPolicyID
            WHERE policy.WorkflowType=N'Payroll' AND (policy.CampusID IS NULL OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.CampusID=policy.CampusID AND access.UserID=@UserId AND access.IsActive=1))
              AND (@CampusId IS NULL OR policy.CampusID=@CampusId OR policy.CampusID IS NULL)
            GROUP BY policy.ApprovalPolicyID,policy.PolicyName,policy.CampusID,campus.CampusName,policy.MinAmount,policy.MaxAmount,policy.IsActive;

            SELECT audit.PayrollAuditEventID PayrollAuditEventId,audit.PayrollRunID PayrollRunId,run.RunNumber,run.CampusID CampusId,campus.CampusName,
                   audit.ActionName,
                   COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),appUser.Username) PerformedBy,
                   audit.PerformedAt,audit.DetailsJson
            FROM finance.PayrollAuditEvent audit
            INNER JOIN finance.PayrollRun run ON run.PayrollRunID=audit.PayrollRunID
            INNER JOIN core.Campus campus ON campus.CampusID=run.CampusID
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            INNER JOIN security.AppUser appUser ON appUser.UserID=audit.PerformedByUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
            WHERE (@CampusId IS NULL OR run.CampusID=@CampusId);

            SELECT PayrollComponentID PayrollComponentId,ComponentCode,ComponentName,ComponentType,CalculationType,DefaultValue,ApplyByDefault,IsTaxable,IsActive
            FROM finance.PayrollComponent ORDER BY ComponentType,ComponentName;
            """, new { UserId = userId, CampusId = campusId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each read consumes the next result set, so this order must match the SELECT order in the
        // batch.
        var runs = (await results.ReadAsync<PayrollReportRunRowResponse>().ConfigureAwait(false)).ToArray();
        var staffResults = (await results.ReadAsync<PayrollReportStaffRowResponse>().ConfigureAwait(false)).ToArray();
        var components = (await results.ReadAsync<PayrollReportComponentRowResponse>().ConfigureAwait(false)).ToArray();
        var approvals = (await results.ReadAsync<PayrollReportApprovalRowResponse>().ConfigureAwait(false)).ToArray();
        var decisions = (await results.ReadAsync<PayrollReportDecisionRowResponse>().ConfigureAwait(false)).ToArray();
        var policies = (await results.ReadAsync<PayrollReportPolicyRowResponse>().ConfigureAwait(false)).ToArray();
        var audits = (await results.ReadAsync<PayrollReportAuditRowResponse>().ConfigureAwait(false)).ToArray();
        var catalog = (await results.ReadAsync<PayrollReportComponentCatalogRowResponse>().ConfigureAwait(false)).ToArray();
        // The eight arrays go to the response in the same order they were read.
        return new PayrollReportSnapshotResponse(runs, staffResults, components, approvals, decisions, policies, audits, catalog);
    }

    /// <summary>
    /// Loads one run with its staff results and each staff member's components. It takes an
    /// optional transaction so it can run inside a caller's transaction; GetRunAsync passes null.
    /// </summary>
    private static async Task<PayrollRunDetailResponse?> LoadDetailAsync(System.Data.IDbConnection connection, System.Data.IDbTransaction? transaction, long payrollRunId, long userId, CancellationToken cancellationToken)
    {
        // The user and IsActive conditions complete RunSelect's campusAccess join, so the query
        // yields one row or none.
        var run = await connection.QuerySingleOrDefaultAsync<PayrollRunRow>(new CommandDefinition(
            RunSelect + " WHERE run.PayrollRunID=@PayrollRunId AND campusAccess.UserID=@UserId AND campusAccess.IsActive=1;", new { PayrollRunId = payrollRunId, UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (run is null) return null;
        // StaffName joins first and last name with a space even when the last name is NULL, which
        // leaves a trailing space. Staff are ordered by that name.
        var staff = (await connection.QueryAsync<PayrollRunStaffRow>(new CommandDefinition(
            """
            SELECT result.PayrollRunStaffID,result.StaffID,staff.StaffCode,CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')) StaffName,
                   designation.DesignationName,result.BasicSalary,result.GrossAmount,result.DeductionAmount,result.NetAmount,result.ExceptionMessage
            FROM finance.PayrollRunStaff result INNER JOIN core.Staff staff ON staff.StaffID=result.StaffID
            INNER JOIN core.Person person ON person.PersonID=staff.PersonID INNER JOIN core.StaffDesignation designation ON designation.DesignationID=staff.DesignationID
            WHERE result.PayrollRunID=@PayrollRunId ORDER BY StaffName;
            """, new { PayrollRunId = payrollRunId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // Components for all staff rows are fetched in one query, with Dapper expanding the id
        // array into the IN list. When there are no staff rows the query is skipped and an empty
        // array is used.
        var components = staff.Length == 0 ? [] : (await connection.QueryAsync<PayrollComponentRow>(new CommandDefinition(
            """
            SELECT component.PayrollRunStaffID,component.ComponentCode,component.ComponentName,component.ComponentType,component.Amount,component.SourceDescription
            FROM finance.PayrollRunStaffComponent component WHERE component.PayrollRunStaffID IN @Ids ORDER BY component.ComponentType,component.ComponentName;
            """, new { Ids = staff.Select(row => row.PayrollRunStaffId).ToArray() }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // ToLookup yields an empty group for a staff id with no components, so every staff
        // response gets an array, possibly empty.
        var byStaff = components.ToLookup(row => row.PayrollRunStaffId);
        return new PayrollRunDetailResponse(MapRun(run), staff.Select(row => new PayrollRunStaffResponse(row.PayrollRunStaffId, row.StaffId, row.StaffCode,
            row.StaffName, row.DesignationName, row.BasicSalary, row.GrossAmount, row.DeductionAmount, row.NetAmount, row.ExceptionMessage,
            byStaff[row.PayrollRunStaffId].Select(component => new PayrollResultComponentResponse(component.ComponentCode, component.ComponentName, component.ComponentType, component.Amount, component.SourceDescription)).ToArray())).ToArray());
    }

    /// <summary>
    /// Reads the fields the write methods check and holds an update lock on the run row (UPDLOCK
    /// with HOLDLOCK) until the transaction ends, so it needs an open transaction. A run that does
    /// not exist and a run on a campus the user cannot access both throw the same
    /// InvalidOperationException.
    /// </summary>
    private static async Task<PayrollRunLockRow> LockRunAsync(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, long payrollRunId, long userId, CancellationToken cancellationToken)
    {
        return await connection.QuerySingleOrDefaultAsync<PayrollRunLockRow>(new CommandDefinition(
            """
            SELECT run.PayrollRunID,run.RunNumber,run.CampusID,run.PayrollMonth,run.Status,run.EmployeeCount,run.ExceptionCount,run.NetAmount
            FROM finance.PayrollRun run WITH(UPDLOCK,HOLDLOCK)
            INNER JOIN security.UserCampusAccess access ON access.CampusID=run.CampusID AND access.UserID=@UserId AND access.IsActive=1
            WHERE run.PayrollRunID=@PayrollRunId;
            """, new { PayrollRunId = payrollRunId, UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) ?? throw new InvalidOperationException("Payroll run was not found or is outside your campus access.");
    }

    /// <summary>
    /// Throws unless the user has at least one active access row for the campus. CreateRunAsync
    /// uses it because there is no run row to lock yet.
    /// </summary>
    private static async Task EnsureCampusAccessAsync(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, long userId, long campusId, CancellationToken cancellationToken)
    {
        if (await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "SELECT COUNT(*) FROM security.UserCampusAccess WHERE UserID=@UserId AND CampusID=@CampusId AND IsActive=1;", new { UserId = userId, CampusId = campusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) == 0)
            throw new InvalidOperationException("You do not have access to this campus.");
    }

    /// <summary>
    /// Writes one PayrollAuditEvent row inside the caller's transaction, so the entry commits or
    /// rolls back with the change it records. The details may be null.
    /// </summary>
    private static Task InsertAuditAsync(System.Data.IDbConnection connection, System.Data.IDbTransaction transaction, long runId, string action, long userId, string? details, CancellationToken cancellationToken)
        => connection.ExecuteAsync(new CommandDefinition("INSERT INTO finance.PayrollAuditEvent(PayrollRunID,ActionName,PerformedByUserID,DetailsJson) VALUES(@RunId,@Action,@UserId,@Details);", new { RunId = runId, Action = action, UserId = userId, Details = details }, transaction, cancellationToken: cancellationToken));

    /// <summary>
    /// Maps the database row to the response, turning PayrollMonth's DateTime into a DateOnly and
    /// dropping the time part.
    /// </summary>
    private static PayrollRunSummaryResponse MapRun(PayrollRunRow row) => new(row.PayrollRunId, row.RunNumber, row.CampusId, row.CampusName, DateOnly.FromDateTime(row.PayrollMonth),
        row.Status, row.EmployeeCount, row.ExceptionCount, row.GrossAmount, row.DeductionAmount, row.NetAmount, row.ApprovalRequestId, row.CreatedBy, row.CreatedAt,
        row.CalculatedAt, row.SubmittedAt, row.ApprovedAt, row.Notes);
    /// <summary>
    /// Trims the value and upper-cases only its first character, leaving the rest as given: "
    /// deduction" becomes "Deduction" and "FIXED" stays "FIXED". An empty or blank value has no
    /// first character, so the index throws.
    /// </summary>
    private static string Normalize(string value) => char.ToUpperInvariant(value.Trim()[0]) + value.Trim()[1..];
    /// <summary>
    /// Blank or whitespace-only text becomes NULL; anything else is stored trimmed.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    /// <summary>
    /// Row shape for the dashboard's sum query, filled by Dapper through its init properties.
    /// </summary>
    private sealed class PayrollTotalsRow { public int EmployeeCount { get; init; } public decimal GrossAmount { get; init; } public decimal DeductionAmount { get; init; } public decimal NetAmount { get; init; } }
    /// <summary>
    /// Row shape for RunSelect, which Dapper builds through the constructor whose parameters match
    /// the selected columns.
    /// </summary>
    private sealed record PayrollRunRow(long PayrollRunId, string RunNumber, long CampusId, string CampusName, DateTime PayrollMonth, string Status, int EmployeeCount,
        int ExceptionCount, decimal GrossAmount, decimal DeductionAmount, decimal NetAmount, long? ApprovalRequestId, string CreatedBy, DateTime CreatedAt, DateTime? CalculatedAt,
        DateTime? SubmittedAt, DateTime? ApprovedAt, string? Notes);
    /// <summary>
    /// The fields CalculateRunAsync and SubmitRunAsync check or reuse after locking the run.
    /// </summary>
    private sealed record PayrollRunLockRow(long PayrollRunId, string RunNumber, long CampusId, DateTime PayrollMonth, string Status, int EmployeeCount, int ExceptionCount, decimal NetAmount);
    /// <summary>
    /// One staff result of a run, as read by LoadDetailAsync.
    /// </summary>
    private sealed record PayrollRunStaffRow(long PayrollRunStaffId, long StaffId, string StaffCode, string StaffName, string DesignationName, decimal BasicSalary, decimal GrossAmount, decimal DeductionAmount, decimal NetAmount, string? ExceptionMessage);
    /// <summary>
    /// One component amount of a staff result; PayrollRunStaffId is the key for grouping by staff.
    /// </summary>
    private sealed record PayrollComponentRow(long PayrollRunStaffId, string ComponentCode, string ComponentName, string ComponentType, decimal Amount, string? SourceDescription);
    /// <summary>
    /// Holds only the matched policy id. It is also passed as the parameter object for the stage
    /// query.
    /// </summary>
    private sealed record PolicyMatchRow(long ApprovalPolicyId);
    /// <summary>
    /// One policy stage as copied into the approval request; ApprovalStageId locates the stage's
    /// permissions.
    /// </summary>
    private sealed record PolicyStageRow(long ApprovalStageId, int SequenceNumber, string StageName, string CompletionMode, int MinimumApprovals);
}
