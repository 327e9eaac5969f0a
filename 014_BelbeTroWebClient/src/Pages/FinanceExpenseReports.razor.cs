/*
 * Holds the state of the expense reports page at its route: the selected report, the campus,
 * category, policy and account ids, the run flags and the last result.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/expenses/reports")]
public partial class FinanceExpenseReports : ComponentBase
{
    private bool initialized;
    private bool isRunning;
    private string? parameterError;
    private long campusId;
    private long categoryId;
    private long policyId;
    private long accountId;
    /// <summary>
    /// Starts on the first entry of Reports, so Reports must hold at least one entry or
    /// construction fails.
    /// </summary>
    private ReportDefinition selectedReport = Reports[0];
    private ReportResult? result;

    private const ParameterKind TransactionScope = ParameterKind.Campus | ParameterKind.Category | ParameterKind.Vendor | ParameterKind.PaymentMode | ParameterKind.DateRange;
    /// <summary>
    /// Holds the same flags as TransactionScope plus Status and Policy.
    /// </summary>
    private const ParameterKind ApprovalScope = ParameterKind.Campus | ParameterKind.Category | ParameterKind.Vendor | ParameterKind.PaymentMode | ParameterKind.Status | ParameterKind.Policy | ParameterKind.DateRange;
}
