/*
 * Builds the row sets for the fee reports from the invoice, invoice-line and payment lists held in
 * snapshot. Each method first keeps only the entries that pass its Matches filter, then uses the
 * report key to choose a grouping or an extra filter. The rows it returns are wrapped in R and
 * Text, Number, Money or Percent cells.
 */
namespace BelbeTro.Web.Client.Pages;

public partial class FeeReports
{
    private IReadOnlyCollection<ReportRow> InvoiceSummaryRows(string key)
    {
        var rows = snapshot.Invoices.Where(MatchesInvoice).ToArray();
        // Only invoices with a balance above zero are banded. The share's divisor is the balance
        // summed over every matched invoice, not only the banded ones.
        if (key == "aging-summary")
        {
            // Math.Max(1, …) keeps the divisor at one or more when balances total zero. A band
            // holding 250 out of a total balance of 1000 shows 25.
            return rows
                .Where(row => row.BalanceAmount > 0)
                .GroupBy(row => AgingBand(DateOnly.FromDateTime(row.DueDate)))
                .OrderBy(group => group.Key.Order)
                .Select(group => R(Text(group.Key.Label), Number(group.Count()), Number(group.Select(row => row.StudentId).Distinct().Count()), Money(group.Sum(row => row.TotalAmount)), Money(group.Sum(row => row.PaidAmount)), Money(group.Sum(row => row.BalanceAmount)), Percent(group.Sum(row => row.BalanceAmount) * 100 / Math.Max(1, rows.Sum(row => row.BalanceAmount)))))
                .ToArray();
        }

        if (key == "status-summary")
        {
            // The percent is the collected ratio within each status: 300 paid on 1200 billed gives
            // 25. Groups stay in the order their statuses first appear.
            return rows.GroupBy(row => row.Status).Select(group => R(Text(group.Key), Number(group.Count()), Number(group.Select(row => row.StudentId).Distinct().Count()), Money(group.Sum(row => row.TotalAmount)), Money(group.Sum(row => row.PaidAmount)), Money(group.Sum(row => row.BalanceAmount)), Percent(group.Sum(row => row.PaidAmount) * 100 / Math.Max(1, group.Sum(row => row.TotalAmount))))).ToArray();
        }

        if (key == "monthly-billing")
        {
            // Each month is labelled by its first day in "MMM yyyy" form, so the label follows the
            // current culture.
            return rows.GroupBy(row => new { row.InvoiceDate.Year, row.InvoiceDate.Month }).OrderBy(group => group.Key.Year).ThenBy(group => group.Key.Month)
                .Select(group => R(Text(new DateOnly(group.Key.Year, group.Key.Month, 1).ToString("MMM yyyy")), Number(group.Count()), Number(group.Select(row => row.StudentId).Distinct().Count()), Money(group.Sum(row => row.TotalAmount)), Money(group.Sum(row => row.DiscountAmount)), Money(group.Sum(row => row.PaidAmount)), Money(group.Sum(row => row.BalanceAmount))))
                .ToArray();
        }

        // Any other key falls through to the grade and section breakdown. Ordering is by grade
        // only, and a null section is shown as "All sections".
        return rows.GroupBy(row => new { row.GradeName, row.SectionName }).OrderBy(group => group.Key.GradeName)
            .Select(group => R(Text(group.Key.GradeName), Text(group.Key.SectionName ?? "All sections"), Number(group.Select(row => row.StudentId).Distinct().Count()), Number(group.Count()), Money(group.Sum(row => row.TotalAmount)), Money(group.Sum(row => row.PaidAmount)), Money(group.Sum(row => row.BalanceAmount)), Percent(group.Sum(row => row.PaidAmount) * 100 / Math.Max(1, group.Sum(row => row.TotalAmount)))))
            .ToArray();
    }

    private IReadOnlyCollection<ReportRow> LineSummaryRows(string key)
    {
        var rows = snapshot.Lines.Where(MatchesLine).ToArray();
        // The "category-analysis" key groups lines by Category, and every other key groups them by
        // FeeHeadName. Gross is quantity times unit amount, and the share is each group's net over
        // the net of all matched lines.
        return rows.GroupBy(row => key == "category-analysis" ? row.Category : row.FeeHeadName).OrderBy(group => group.Key)
            .Select(group => R(Text(group.Key), Number(group.Select(row => row.InvoiceId).Distinct().Count()), Number(group.Count()), Money(group.Sum(row => row.Quantity * row.UnitAmount)), Money(group.Sum(row => row.DiscountAmount)), Money(group.Sum(row => row.NetAmount)), Percent(group.Sum(row => row.NetAmount) * 100 / Math.Max(1, rows.Sum(row => row.NetAmount)))))
            .ToArray();
    }

    private IReadOnlyCollection<ReportRow> PaymentRows(string key)
    {
        IEnumerable<FeeReportPaymentRowResponse> rows = snapshot.Payments.Where(MatchesPayment);
        // A key matching none of these filters lists every matched payment.
        if (key == "unallocated")
        {
            rows = rows.Where(row => row.UnallocatedAmount > 0);
        }

        if (key == "reversed")
        {
            // A payment counts as reversed if it has a reversal date or its status contains
            // "Revers" in any letter case.
            rows = rows.Where(row => row.ReversedOn.HasValue || row.PaymentStatus.Contains("Revers", StringComparison.OrdinalIgnoreCase));
        }

        if (key == "large-payments")
        {
            // The comparison is inclusive, so a payment exactly at threshold is listed.
            rows = rows.Where(row => row.TotalPaid >= threshold);
        }

        // Rows run newest first, and a missing reference or receiver is shown as "-".
        return rows.OrderByDescending(row => row.PaidOn).Select(row => R(
                Text(row.ReceiptNumber),
                Text(row.StudentCode),
                Text(row.StudentName),
                Text(row.PaidOn.ToString("dd MMM yyyy hh:mm tt")),
                Text(row.PaymentMode),
                Text(row.ReferenceNumber ?? "-"),
                Money(row.TotalPaid),
                Money(row.AllocatedAmount),
                Money(row.UnallocatedAmount),
                Text(row.PaymentStatus),
                Text(row.ReceivedBy ?? "-")))
            .ToArray();
    }
}
