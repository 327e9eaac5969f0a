/*
 * Nested immutable records model an expense report: a definition of how to run and show it, and a
 * result holding rows of cells, the parameter values used and the run time.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class FinanceExpenseReports : ComponentBase
{
    private sealed partial record ReportDefinition
    {
        /// <summary>
        /// Init-only accessors let each field be set only while the definition is being built,
        /// after which it stays fixed.
        /// </summary>
        public string Description { get => description; init => description = value; }

        public string Hint { get => hint; init => hint = value; }

        public string Icon { get => icon; init => icon = value; }

        public ReportMode Mode { get => mode; init => mode = value; }

        public IReadOnlyCollection<string> Columns { get => columns; init => columns = value; }

        public ParameterKind Parameters { get => parameters; init => parameters = value; }

        public decimal DefaultThreshold { get => defaultThreshold; init => defaultThreshold = value; }
    }

    private sealed record ReportResult(
        ReportDefinition Definition,
        IReadOnlyCollection<ReportRow> Rows,
        IReadOnlyCollection<ReportParameter> Parameters,
        DateTime RunAt,
        string SourceNote);

    private sealed record ReportRow(IReadOnlyCollection<ReportCell> Cells);

    /// <summary>
    /// IsNumeric travels with each Value string, so a cell's kind need not be parsed from its text.
    /// </summary>
    private sealed record ReportCell(string Value, bool IsNumeric);

    private sealed record ReportParameter(string Label, string Value);

    /// <summary>
    /// Pairs a numeric Id with a display Name for one option.
    /// </summary>
    private sealed record LovOption(long Id, string Name);
}
