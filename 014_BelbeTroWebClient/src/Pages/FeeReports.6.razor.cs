using System.Text.Encodings.Web;
using BelbeTro.Web.Client.Extensions;
using BelbeTro.Web.Client.Shared;
using BelbeTro.Web.Client.Models.Common;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

[Route("/fees/reports")]
public partial class FeeReports : ComponentBase
{

    private sealed record ReportDefinition
    {
        public required string Key { get; init; }
        public required string Name { get; init; }
        public required string Category { get; init; }
        public required string Description { get; init; }
        public required string Hint { get; init; }
        public required string Icon { get; init; }
        public required ReportMode Mode { get; init; }
        public required IReadOnlyCollection<string> Columns { get; init; }
        /// <summary>
        /// Not required, so an initializer that omits it leaves the default value. DefaultThreshold
        /// likewise falls back to 0.
        /// </summary>
        public ParameterKind Parameters { get; init; }
        public decimal DefaultThreshold { get; init; }

        /// <summary>
        /// Written by hand because the record has no primary constructor. Positional deconstruction
        /// follows this out-parameter order, so reordering it silently swaps same-typed values such
        /// as Name and Category.
        /// </summary>
        public void Deconstruct(out string Key, out string Name, out string Category, out string Description, out string Hint, out string Icon, out ReportMode Mode, out IReadOnlyCollection<string> Columns, out ParameterKind Parameters, out decimal DefaultThreshold)
        {
            Key = this.Key;
            Name = this.Name;
            Category = this.Category;
            Description = this.Description;
            Hint = this.Hint;
            Icon = this.Icon;
            Mode = this.Mode;
            Columns = this.Columns;
            Parameters = this.Parameters;
            DefaultThreshold = this.DefaultThreshold;
        }
    }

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

    private sealed record ReportCell(string Value, bool IsNumeric);

    private sealed record ReportParameter(string Label, string Value);

    private sealed record LovOption(long Id, string Name);
}
