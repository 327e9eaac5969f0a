/*
 * Each test takes one valid request for a finance operation and shows that it gets past
 * validation. It then sends variants that each break one rule and checks the exact
 * InvalidOperationException message. All services share one static UnreachableDatabase, so passing
 * validation shows up as DatabaseReached rather than as a query running. Reaches and Refused wrap
 * xUnit's ThrowsAsync, which needs the exact exception type. Request fixtures are static records
 * changed per case with with-expressions, so each variant differs from the valid one only in the
 * field it names.
 */
using System.Data.Common;
using BelbeTro.Finance.Application;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Finance.Tests;

/// <summary>
/// Services and repositories joined as the program registers them. The connection factory throws
/// DatabaseReached, so a request that passes validation ends there, and a refused one never gets
/// that far.
/// </summary>
public sealed class FinanceValidationTests
{
    /// <summary>
    /// A private exception type, so no exception thrown by the code under test can be mistaken for
    /// reaching the factory.
    /// </summary>
    private sealed class DatabaseReached : Exception;

    private sealed class UnreachableDatabase : IBelbeTroDbConnectionFactory
    {
        public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken) => throw new DatabaseReached();
    }

    /// <summary>
    /// The factory holds no state, so every service and test can share this one instance.
    /// </summary>
    private static readonly UnreachableDatabase Database = new();
    private static readonly IFinanceApprovalService Approvals = new FinanceApprovalService(new FinanceApprovalRepository(Database));
    private static readonly IFinanceWorkflowService Workflow = new FinanceWorkflowService(new FinanceWorkflowRepository(Database));
    private static readonly IPayrollService Payroll = new PayrollService(new PayrollRepository(Database));
    private static readonly IPostingProfileService Profiles = new PostingProfileService(new PostingProfileRepository(Database));
    /// <summary>
    /// AccountingRepository is used directly as IAccountingService, so its checks live in the
    /// repository and run before it asks the factory for a connection.
    /// </summary>
    private static readonly IAccountingService Accounting = new AccountingRepository(Database);

    private static Task Reaches(Func<Task> call) => Assert.ThrowsAsync<DatabaseReached>(call);

    /// <summary>
    /// ThrowsAsync also fails on a subclass of InvalidOperationException, and the message must
    /// match in full, not as a substring.
    /// </summary>
    private static async Task Refused(string message, Func<Task> call)
        => Assert.Equal(message, (await Assert.ThrowsAsync<InvalidOperationException>(call)).Message);

    /// <summary>
    /// Sequence 1, with a minimum of 2 approvals over two permission keys written in different
    /// letter case; it is valid as it stands and is the base for the stage variants below.
    /// </summary>
    private static readonly SaveApprovalPolicyStageRequest Stage = new(1, "Campus", "Minimum", 2, ["Finance.Approval.Campus", "finance.approval.central"]);
    /// <summary>
    /// Amount range 0 to 5000 with a lower-case workflow type; the MinAmount 6000 case below puts
    /// the minimum above the maximum.
    /// </summary>
    private static readonly SaveApprovalPolicyRequest Policy = new("Expenses", "expense", null, 0, 5000, true, [Stage]);

    [Fact]
    public async Task ApprovalPolicies_ValidPolicyReachesTheDatabase_BadOnesAreRefused()
    {
        await Reaches(() => Approvals.CreatePolicyAsync(Policy, 1, default));
        // Updating with policy id 0 is refused even though the content is the valid Policy.
        await Refused("Approval policy is required.", () => Approvals.UpdatePolicyAsync(0, Policy, 1, default));
        await Refused("Workflow type is invalid.", () => Approvals.CreatePolicyAsync(Policy with { WorkflowType = "Leave" }, 1, default));
        await Refused("Approval amount range is invalid.", () => Approvals.CreatePolicyAsync(Policy with { MinAmount = 6000 }, 1, default));
        // Both stages have sequence 1 and the second also has an empty name; the expected message
        // shows that the duplicate sequence is what gets reported.
        await Refused("Approval stage sequence numbers must be unique.", () => Approvals.CreatePolicyAsync(Policy with { Stages = [Stage, Stage with { StageName = "" }] }, 1, default));
        // The validator does not accept Finance.Access as an approval-stage permission, and its
        // message names the key.
        await Refused("Permission cannot approve finance workflows: Finance.Access.", () => Approvals.CreatePolicyAsync(Policy with { Stages = [Stage with { RequiredPermissionKeys = ["Finance.Access"] }] }, 1, default));
        // Three required approvals against two permission keys exceeds the stage's count.
        await Refused("Minimum approvals must be within the number of stage permissions.", () => Approvals.CreatePolicyAsync(Policy with { Stages = [Stage with { MinimumApprovals = 3 }] }, 1, default));
    }

    private static readonly SubmitExpenseApprovalRequest Expense = new(new DateOnly(2026, 1, 5), 3, 1, "Vendor", 120m, "Cash", "R-1", "Chalk", null);

    [Fact]
    public async Task ExpenseSubmission_ValidClaimReachesTheDatabase_BadOnesAreRefused()
    {
        await Reaches(() => Workflow.SubmitExpenseAsync(Expense, 1, default));
        await Refused("Campus is required.", () => Workflow.SubmitExpenseAsync(Expense with { CampusId = 0 }, 1, default));
        // An amount of 0 is refused, so the check is strictly greater than zero; on the next line
        // a whitespace-only payment mode counts as missing.
        await Refused("Expense amount must be greater than zero.", () => Workflow.SubmitExpenseAsync(Expense with { Amount = 0 }, 1, default));
        await Refused("Payment mode is required.", () => Workflow.SubmitExpenseAsync(Expense with { PaymentMode = " " }, 1, default));
    }

    [Fact]
    public async Task Decisions_ApproverReachesTheDatabase_BadDecisionsAndNonApproversAreRefused()
    {
        // A lower-case decision with empty remarks passes, so decisions are matched regardless of
        // case and an approval needs no remarks.
        await Reaches(() => Workflow.DecideAsync(4, new ApprovalDecisionRequest("approved", ""), 1, ["Finance.Approval.Campus"], default));
        await Refused("Decision must be Approved, Rejected, or Returned.", () => Workflow.DecideAsync(4, new ApprovalDecisionRequest("Maybe", "x"), 1, ["Finance.Approval.Campus"], default));
        // Whitespace-only remarks count as missing for a return.
        await Refused("Remarks are required when rejecting or returning a request.", () => Workflow.DecideAsync(4, new ApprovalDecisionRequest("Returned", " "), 1, ["Finance.Approval.Campus"], default));
        // A caller holding only Finance.Access is refused without any database access, because
        // none of its keys is an approval permission.
        await Refused("You do not hold an approval permission.", () => Workflow.DecideAsync(4, new ApprovalDecisionRequest("Approved", ""), 1, ["Finance.Access"], default));
    }

    /// <summary>
    /// PercentOfBasic with a default of 100 sits exactly on the limit: 100 passes, while the 100.5
    /// case below is refused.
    /// </summary>
    private static readonly SavePayrollComponentRequest Component = new("HRA", "House rent", "earning", "PercentOfBasic", 100, true, true, true);

    [Fact]
    public async Task PayComponents_ValidComponentReachesTheDatabase_BadOnesAreRefused()
    {
        await Reaches(() => Payroll.SaveComponentAsync(null, Component, 1, default));
        await Refused("Component type must be Earning or Deduction.", () => Payroll.SaveComponentAsync(null, Component with { ComponentType = "Bonus" }, 1, default));
        await Refused("Default value cannot be negative.", () => Payroll.SaveComponentAsync(null, Component with { DefaultValue = -1 }, 1, default));
        await Refused("A percentage component cannot exceed 100 percent.", () => Payroll.SaveComponentAsync(null, Component with { DefaultValue = 100.5m }, 1, default));
    }

    [Fact]
    public async Task PayrollRuns_FirstOfNextMonthReachesTheDatabase_MidMonthAndLaterMonthsAreRefused()
    {
        // First of next month in UTC: on 17 March, AddMonths gives 17 April, and AddDays(1 - 17)
        // moves back 16 days to 1 April.
        var nextMonth = DateOnly.FromDateTime(DateTime.UtcNow).AddMonths(1);
        nextMonth = nextMonth.AddDays(1 - nextMonth.Day);
        await Reaches(() => Payroll.CreateRunAsync(new CreatePayrollRunRequest(1, nextMonth, null), 1, default));
        // The 2nd of that month fails the first-day rule, and the first of the month after it is
        // two months ahead.
        await Refused("Payroll month must be the first day of a month.", () => Payroll.CreateRunAsync(new CreatePayrollRunRequest(1, nextMonth.AddDays(1), null), 1, default));
        await Refused("Payroll cannot be created more than one month in advance.", () => Payroll.CreateRunAsync(new CreatePayrollRunRequest(1, nextMonth.AddMonths(1), null), 1, default));
    }

    [Fact]
    public async Task PostingProfiles_CampusProfileReachesTheDatabase_BadKeysAndGlobalWithoutSuperAdminAreRefused()
    {
        // Campus 2 and account 10. Every call below replaces the key, and the fourth SaveAsync
        // argument is the flag that separates the two global cases at the end.
        var profile = new SavePostingProfileRequest(" feepayment.cash ", 2, 10, true);
        await Reaches(() => Profiles.SaveAsync(null, profile with { ProfileKey = "FeePayment.Cash" }, 1, false, default));
        // An unknown key is still refused with the flag set, so the key check does not depend on
        // the flag.
        await Refused("Posting profile key is not supported.", () => Profiles.SaveAsync(null, profile with { ProfileKey = "Fee.Other" }, 1, true, default));
        await Refused("Posting account is required.", () => Profiles.SaveAsync(null, profile with { ProfileKey = "FeeBadDebt.Expense", AccountId = 0 }, 1, true, default));
        // CampusId null makes the profile global; the same call on the next line gets through only
        // because the flag is true.
        await Refused("Only SuperAdmin can change global posting profiles.", () => Profiles.SaveAsync(5, profile with { ProfileKey = "FeeInvoice.Revenue", CampusId = null }, 1, false, default));
        await Reaches(() => Profiles.SaveAsync(5, profile with { ProfileKey = "FeeInvoice.Revenue", CampusId = null }, 1, true, default));
    }

    /// <summary>
    /// A lower-case account type and an upper-case normal balance both get through, so both are
    /// compared regardless of case.
    /// </summary>
    private static readonly SaveChartOfAccountRequest Account = new("1200", "Receivable", "asset", "DEBIT", null, true, false, true);

    [Fact]
    public async Task ChartOfAccounts_ValidAccountReachesTheDatabase_BadOnesAreRefused()
    {
        await Reaches(() => Accounting.CreateChartOfAccountAsync(Account, default));
        // A whitespace-only name counts as missing on update.
        await Refused("Account code and name are required.", () => Accounting.UpdateChartOfAccountAsync(3, Account with { AccountName = " " }, default));
        await Refused("Account type is invalid.", () => Accounting.CreateChartOfAccountAsync(Account with { AccountType = "Income" }, default));
        await Refused("Normal balance must be Debit or Credit.", () => Accounting.CreateChartOfAccountAsync(Account with { NormalBalance = "Both" }, default));
    }

    [Fact]
    public async Task AccountingPeriods_ValidChangesReachTheDatabase_BadOnesAreRefused()
    {
        var january = new CreateAccountingPeriodRequest("Jan 2026", new DateOnly(2026, 1, 1), new DateOnly(2026, 1, 31));
        await Reaches(() => Accounting.CreateAccountingPeriodAsync(january, 1, default));
        // Mixed-case Closed with no reason gets through; a reason is required only when reopening,
        // as the last case shows.
        await Reaches(() => Accounting.SetAccountingPeriodStatusAsync(1, new SetAccountingPeriodStatusRequest("cLoSeD", ""), 1, default));
        // 81 characters is one past the 80-character limit.
        await Refused("Period name cannot exceed 80 characters.", () => Accounting.CreateAccountingPeriodAsync(january with { PeriodName = new string('x', 81) }, 1, default));
        await Refused("Period end date cannot be earlier than its start date.", () => Accounting.CreateAccountingPeriodAsync(january with { EndDate = new DateOnly(2025, 12, 31) }, 1, default));
        await Refused("Period status must be Open, Closed, or Locked.", () => Accounting.SetAccountingPeriodStatusAsync(1, new SetAccountingPeriodStatusRequest("Archived", "x"), 1, default));
        await Refused("A reason is required when reopening a period.", () => Accounting.SetAccountingPeriodStatusAsync(1, new SetAccountingPeriodStatusRequest("open", " "), 1, default));
    }

    [Fact]
    public async Task JournalReversalAndTrialBalance_ValidRequestsReachTheDatabase_BadOnesAreRefused()
    {
        // A 400-character reason is accepted and a 401-character one is refused, so 400 is the
        // inclusive maximum.
        await Reaches(() => Accounting.ReverseJournalEntryAsync(9, new ReverseJournalEntryRequest(new string('r', 400)), default));
        await Refused("A reversal reason is required.", () => Accounting.ReverseJournalEntryAsync(9, new ReverseJournalEntryRequest("  "), default));
        await Refused("The reversal reason cannot exceed 400 characters.", () => Accounting.ReverseJournalEntryAsync(9, new ReverseJournalEntryRequest(new string('r', 401)), default));
        // A single-day trial balance, with start equal to end, is allowed; only an end before the
        // start is refused.
        await Reaches(() => Accounting.GetTrialBalanceAsync(new DateOnly(2026, 1, 1), new DateOnly(2026, 1, 1), default));
        await Refused("Trial balance end date cannot be earlier than start date.", () => Accounting.GetTrialBalanceAsync(new DateOnly(2026, 1, 2), new DateOnly(2026, 1, 1), default));
    }
}
