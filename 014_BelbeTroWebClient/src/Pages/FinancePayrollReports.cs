/*
 * A Blazor page component served at "/finance/payroll/reports". It holds fields for a selected
 * report definition, campus and policy ids, a running flag, a parameter error message and a report
 * result. It also defines four fixed combinations of parameter kinds.
 */
namespace BelbeTro.Web.Client.Pages;

[Microsoft.AspNetCore.Components.Route("/finance/payroll/reports")]
public partial class FinancePayrollReports : Microsoft.AspNetCore.Components.ComponentBase
{
    private bool initialized;
    private bool isRunning;
    private string parameterError;
    private long campusId;
    private long policyId;
    private FinancePayrollReports.ReportDefinition selectedReport;
    private FinancePayrollReports.ReportResult result;

    /// <summary>
    /// ParameterKind values are OR-ed together, so each scope is a set of kinds, and every one of
    /// the four scopes includes Campus and DateRange.
    /// </summary>
    private const FinancePayrollReports.ParameterKind RunScope =
        FinancePayrollReports.ParameterKind.Campus |
        FinancePayrollReports.ParameterKind.Status |
        FinancePayrollReports.ParameterKind.DateRange;

    /// <summary>
    /// Equals RunScope with Designation added.
    /// </summary>
    private const FinancePayrollReports.ParameterKind StaffScope =
        FinancePayrollReports.ParameterKind.Campus |
        FinancePayrollReports.ParameterKind.Designation |
        FinancePayrollReports.ParameterKind.Status |
        FinancePayrollReports.ParameterKind.DateRange;

    /// <summary>
    /// Unlike the other three scopes, this one has Component and lacks Status.
    /// </summary>
    private const FinancePayrollReports.ParameterKind ComponentScope =
        FinancePayrollReports.ParameterKind.Campus |
        FinancePayrollReports.ParameterKind.Component |
        FinancePayrollReports.ParameterKind.DateRange;

    /// <summary>
    /// Equals RunScope with Policy added.
    /// </summary>
    private const FinancePayrollReports.ParameterKind ApprovalScope =
        FinancePayrollReports.ParameterKind.Campus |
        FinancePayrollReports.ParameterKind.Status |
        FinancePayrollReports.ParameterKind.Policy |
        FinancePayrollReports.ParameterKind.DateRange;
}
