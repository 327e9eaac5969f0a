using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client.Pages;

public partial class AccountingReports
{
    // ---- view model types -------------------------------------------------

    /// <summary>
    /// One report in the catalog.
    /// </summary>
    private sealed partial record ReportDefinition;

    /// <summary>
    /// Pairs a run's rows with the inputs, run time and source note behind them.
    /// </summary>
    private sealed record ReportResult(
        ReportDefinition Definition,
        IReadOnlyCollection<ReportRow> Rows,
        IReadOnlyCollection<ReportParameter> Parameters,
        DateTime RunAt,
        string SourceNote);

    private sealed record ReportRow(IReadOnlyCollection<ReportCell> Cells);

    /// <summary>
    /// Value is kept as text; IsNumeric marks numbers separately.
    /// </summary>
    private sealed record ReportCell(string Value, bool IsNumeric);

    private sealed record ReportParameter(string Label, string Value);

    private sealed record LovOption(long Id, string Name);
}
