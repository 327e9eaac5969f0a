namespace BelbeTro.Reporting.Contracts;

/// <summary>
/// Headline counts and money totals in the order of the summary query's seven SELECTs.
/// AttendanceRecords counts student attendance rows on every date.
/// </summary>
public sealed record ReportingSummaryResponse(
    int Students,
    int Parents,
    int Staff,
    decimal OutstandingFees,
    decimal PaidFees,
    decimal Expenses,
    int AttendanceRecords);
