/*
 * Holds the state of a fee report page: two flag sets naming report parameters, the chosen report
 * and its result, a running flag, a parameter error and the selected record ids.
 */
using System.Net.Http;
using System.Net.Http.Json;

using global::Microsoft.AspNetCore.Components;
using global::Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

public partial class FeeReports : ComponentBase
{
    private const ParameterKind Scope = ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section;

    /// <summary>
    /// Shares Campus, Grade and Section with Scope but swaps Year for DateRange.
    /// </summary>
    private const ParameterKind PaymentScope = ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.DateRange;

    private bool initialized;
    private bool isRunning;
    private string? parameterError;
    private long academicYearId;
    private long campusId;
    private long gradeLevelId;
    private long sectionId;
    private long feeHeadId;
    private long batchId;
    private long studentId;
    private long familyId;
    private ReportDefinition? selectedReport;
    private ReportResult? result;
}
