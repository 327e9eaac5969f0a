/*
 * Holds the state of the accounting reports page: flags for first setup and a running report, a
 * parameter error, the chosen filter ids, the selected report definition with its result, and two
 * combined parameter sets.
 */
using BelbeTro.Shared;
using BelbeTro.Web.Client.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using System.Net.Http.Json;
using System.Text.Json;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/accounting/reports")]
public partial class AccountingReports : ComponentBase
{
    private bool initialized;
    private bool isRunning;
    private string? parameterError;
    /// <summary>
    /// These filter ids are plain longs, so they start at zero until a value is set.
    /// </summary>
    private long campusId;
    private long periodId;
    private long accountId;
    private long studentId;
    private long gradeLevelId;
    private long sectionId;
    private ReportDefinition? selectedReport;
    private ReportResult? result;

    /// <summary>
    /// Each scope ORs enum members into one value, so one constant covers a whole set of parameter
    /// kinds; Campus and DateRange appear in both sets.
    /// </summary>
    private const ParameterKind JournalScope =
        ParameterKind.Campus | ParameterKind.Period | ParameterKind.SourceType | ParameterKind.Status | ParameterKind.DateRange;
    private const ParameterKind LedgerScope =
        ParameterKind.Campus | ParameterKind.Student | ParameterKind.Grade | ParameterKind.Section | ParameterKind.EntryType | ParameterKind.DateRange;
}
