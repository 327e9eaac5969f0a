/*
 * Groups six finance services behind one IFinanceClient. The constructor stores each injected
 * instance unchanged and read-only properties return them, so callers reach fees, accounting,
 * approvals, workflow, payroll and posting profiles through a single dependency.
 */
using BelbeTro.Finance.Application;

namespace BelbeTro.Api.Services;

public sealed class InProcessFinanceClient : IFinanceClient
{
    public InProcessFinanceClient(
        IFinanceService fees,
        IAccountingService accounting,
        IFinanceApprovalService approvals,
        IFinanceWorkflowService workflow,
        IPayrollService payroll,
        IPostingProfileService postingProfiles)
    {
        Fees = fees;
        Accounting = accounting;
        Approvals = approvals;
        Workflow = workflow;
        Payroll = payroll;
        PostingProfiles = postingProfiles;
    }

    public IFinanceService Fees { get; }

    public IAccountingService Accounting { get; }

    public IFinanceApprovalService Approvals { get; }

    public IFinanceWorkflowService Workflow { get; }

    public IPayrollService Payroll { get; }

    public IPostingProfileService PostingProfiles { get; }
}
