/*
 * Bundles six finance application services as get-only properties, so one injected dependency
 * reaches fees, accounting, approvals, workflow, payroll and posting profiles.
 */
using BelbeTro.Finance.Application;

namespace BelbeTro.Api.Services;

/// <summary>
/// Fees-and-money surface.
/// </summary>
public interface IFinanceClient
{
    IFinanceService Fees { get; }
    IAccountingService Accounting { get; }
    IFinanceApprovalService Approvals { get; }
    IFinanceWorkflowService Workflow { get; }
    IPayrollService Payroll { get; }
    IPostingProfileService PostingProfiles { get; }
}
