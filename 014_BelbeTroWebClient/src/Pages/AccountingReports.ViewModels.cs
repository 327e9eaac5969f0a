/*
 * Declares the page's report value types: a flag set of parameter kinds and immutable records,
 * where a result bundles rows of cells with the shown parameters, run time and a source note, plus
 * id-name options.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Web.Client.Pages;

public partial class AccountingReports
{
    // ---- view model types -------------------------------------------------

    /// <summary>
    /// Each member is its own bit so a report's accepted parameters combine with |.
    /// </summary>
    [Flags]
    private enum ParameterKind
    {
        /// <summary>
        /// None holds no bit, so ANDing any set with it yields zero; for example Campus | Period is
        /// 3, and 3 &amp; Account is 0.
        /// </summary>
        None = 0,
        Campus = 1,
        Period = 2,
        Account = 4,
        AccountType = 8,
        SourceType = 16,
        Status = 32,
        Student = 64,
        Grade = 128,
        Section = 256,
        EntryType = 512,
        EntityType = 1024,
        Action = 2048,
        PostingStatus = 4096,
        DateRange = 8192,
        Threshold = 16384
    }

    /// <summary>
    /// One report in the catalog.
    /// </summary>
    private sealed partial record ReportDefinition;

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
