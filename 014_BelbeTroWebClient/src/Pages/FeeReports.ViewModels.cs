/*
 * Declares the immutable records FeeReports uses to hold one report run, with its rows of cells,
 * the label-value parameters reported with it, and id-name options.
 */
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class FeeReports : ComponentBase
{

    /// <summary>
    /// Record equality compares Rows and Parameters by reference, so results with identical cells
    /// still differ.
    /// </summary>
    private sealed record ReportResult(
        ReportDefinition Definition,
        IReadOnlyCollection<ReportRow> Rows,
        IReadOnlyCollection<ReportParameter> Parameters,
        DateTime RunAt,
        string SourceNote);

    private sealed record ReportRow(IReadOnlyCollection<ReportCell> Cells);

    /// <summary>
    /// Value always stays text. IsNumeric is a separate flag stored beside it.
    /// </summary>
    private sealed record ReportCell(string Value, bool IsNumeric);

    private sealed record ReportParameter(string Label, string Value);

    /// <summary>
    /// Pairs a long Id with the Name shown for it.
    /// </summary>
    private sealed record LovOption(long Id, string Name);
}
