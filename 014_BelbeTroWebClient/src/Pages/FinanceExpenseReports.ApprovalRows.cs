/*
 * Builds report table rows from the loaded snapshot, using the page's filter fields (status,
 * accountId, campusId, policyId, categoryId, threshold) and the MatchesApproval,
 * MatchesTransaction and InDate predicates. Each method aggregates with LINQ and wraps cells
 * through R, Text, Number, Money and Percent in a fixed column order. The report key picks the
 * grouping or the extra filter. Approval filters limit which decisions are shown, and transaction
 * filters limit most journal lines.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client.Pages;

public partial class FinanceExpenseReports : ComponentBase
{
    /// <summary>
    /// The key picks the grouping column, and any unrecognised key groups by status. A null stage
    /// is grouped as "Completed" and a null campus as "Global".
    /// </summary>
    private IReadOnlyCollection<ReportRow> ApprovalSummaryRows(string key)
    {
        var approvals = snapshot.Approvals.Where(MatchesApproval).ToArray();
        var groups = key switch
        {
            "policy-utilization" => approvals.GroupBy(row => row.PolicyName),
            "stage-progress" => approvals.GroupBy(row => row.CurrentStageName ?? "Completed"),
            "approval-campus" => approvals.GroupBy(row => row.CampusName ?? "Global"),
            _ => approvals.GroupBy(row => row.Status)
        };
        // Largest total amount first. Approved and Paid count as approved, Pending and NotStarted
        // as open; any other status appears only in the total count. Cells follow
        // ApprovalSummaryColumns.
        return groups.OrderByDescending(group => group.Sum(row => row.Amount)).Select(group => R(
            Text(group.Key),
            Number(group.Count()),
            Money(group.Sum(row => row.Amount)),
            Money(group.Average(row => row.Amount)),
            Number(group.Count(row => row.Status == "Pending" || row.Status == "NotStarted")),
            Number(group.Count(row => row.Status == "Approved" || row.Status == "Paid")),
            Number(group.Count(row => row.Status == "Rejected" || row.Status == "Returned")),
            Number(group.Average(ElapsedDays))
        )).ToArray();
    }

    private IReadOnlyCollection<ReportRow> DecisionRows(string key)
    {
        // Keying by ApprovalRequestId assumes one approval per request. The decision filter below
        // keeps only ids present here, so every later approvals[...] lookup finds its entry.
        var approvals = snapshot.Approvals.Where(MatchesApproval).ToDictionary(row => row.ApprovalRequestId);
        var decisions = snapshot.Decisions.Where(row => approvals.ContainsKey(row.ApprovalRequestId) && InDate(row.DecidedAt));
        // When set, status is matched against the decision value, case-insensitively, not against
        // the approval's status.
        if (!string.IsNullOrWhiteSpace(status)) decisions = decisions.Where(row => row.Decision.Equals(status, StringComparison.OrdinalIgnoreCase));
        if (key == "approver-activity")
        {
            // Each row is one approver, busiest first. The amount sums once per decision, so a
            // request decided twice counts twice: decisions on requests of 100, 100 and 50 sum to
            // 250. The last column is the approver's latest decision date.
            return decisions.GroupBy(row => row.DecidedBy).OrderByDescending(group => group.Count()).Select(group => R(
                Text(group.Key),
                Number(group.Count()),
                Number(group.Count(row => row.Decision == "Approved")),
                Number(group.Count(row => row.Decision == "Rejected")),
                Number(group.Count(row => row.Decision == "Returned")),
                Money(group.Sum(row => approvals[row.ApprovalRequestId].Amount)),
                Number(group.Select(row => row.PermissionKey).Distinct().Count()),
                Text(group.Max(row => row.DecidedAt).ToString("dd MMM yyyy"))
            )).ToArray();
        }
        // Any other key lists one row per decision, newest first, alongside the amount and vendor
        // of its request.
        return decisions.OrderByDescending(row => row.DecidedAt).Select(row =>
        {
            var approval = approvals[row.ApprovalRequestId];
            return R(
                Text(row.ApprovalRequestId.ToString()),
                Text(row.StageName),
                Text(row.Decision),
                Text(row.DecidedBy),
                Text(row.PermissionKey),
                Text(row.DecidedAt.ToString("dd MMM yyyy hh:mm tt")),
                Money(approval.Amount),
                Text(approval.VendorName ?? "Unspecified"),
                Text(row.Remarks ?? "-"));
        }).ToArray();
    }

    private IReadOnlyCollection<ReportRow> JournalRows(string key)
    {
        // Holds only the expense ids whose transactions pass the filters.
        var transactions = snapshot.Transactions.Where(MatchesTransaction).Select(row => row.ExpenseId).ToHashSet();
        // Lines with no ExpenseId bypass the transaction filter. An accountId or campusId of zero
        // or less turns off that filter. Equal dates are ordered by entry id.
        var lines = snapshot.JournalLines.Where(row => (row.ExpenseId == null || transactions.Contains(row.ExpenseId.Value))
                && (accountId <= 0 || row.AccountId == accountId)
                && (campusId <= 0 || row.CampusId == campusId)
                && InDate(row.JournalDate))
            .OrderByDescending(row => row.JournalDate).ThenBy(row => row.JournalEntryId);
        return lines.Select(row => R(
            Text(row.JournalNumber),
            Text(row.JournalDate.ToString("dd MMM yyyy")),
            Text(row.ExpenseId?.ToString() ?? "-"),
            Text(row.AccountCode),
            Text(row.AccountName),
            Text(row.AccountType),
            Money(row.DebitAmount),
            Money(row.CreditAmount),
            Text(row.Status),
            Text(row.CampusName ?? "Global"),
            Text(row.LineDescription ?? "-")
        )).ToArray();
    }

    private IReadOnlyCollection<ReportRow> JournalSummaryRows(string key)
    {
        var transactions = snapshot.Transactions.Where(MatchesTransaction).ToDictionary(row => row.ExpenseId);
        // Unlike JournalRows, this drops lines without an expense and does not filter by campus.
        // Lines are grouped per journal entry, and the expense is taken from the first line of
        // each group.
        var groups = snapshot.JournalLines.Where(row => row.ExpenseId.HasValue && transactions.ContainsKey(row.ExpenseId.Value)
                && (accountId <= 0 || row.AccountId == accountId) && InDate(row.JournalDate))
            .GroupBy(row => row.JournalEntryId)
            .Select(group => new
            {
                First = group.First(),
                Lines = group.Count(),
                Debit = group.Sum(row => row.DebitAmount),
                Credit = group.Sum(row => row.CreditAmount),
                Expense = transactions[group.First().ExpenseId!.Value]
            })
            .ToArray();
        // Uses a tolerance of 0.01. Debit 100.00 against credit 99.98 differs by 0.02 and is kept,
        // while a difference of exactly 0.01 is not.
        if (key == "unbalanced-journals") groups = groups.Where(row => Math.Abs(row.Debit - row.Credit) > .01m).ToArray();
        // The same threshold field means a line count here and a number of days in the posting-lag
        // filter.
        if (key == "multi-line-journals") groups = groups.Where(row => row.Lines >= threshold).ToArray();
        // Compares dates only. An expense dated 1 Mar and posted 4 Mar has a lag of 3 days, so it
        // is kept when threshold is 3 or less.
        if (key == "posting-lag") groups = groups.Where(row => (row.First.PostedOn.Date - row.Expense.ExpenseDate.Date).TotalDays >= (double)threshold).ToArray();
        if (key == "gl-impact")
        {
            // gl-impact ignores the transaction filter and the groups built above, and aggregates
            // lines per account. The percent is the account's debit share of all debits in the
            // snapshot, unfiltered: 250 out of 1000 gives 25. Math.Max stops a zero total from
            // being used as the divisor.
            return snapshot.JournalLines.Where(row => (accountId <= 0 || row.AccountId == accountId) && (campusId <= 0 || row.CampusId == campusId) && InDate(row.JournalDate))
                .GroupBy(row => new { row.AccountCode, row.AccountName, row.AccountType })
                .Select(group => R(
                    Text(group.Key.AccountCode), Text(group.Key.AccountName), Text(group.Key.AccountType),
                    Number(group.Select(row => row.JournalEntryId).Distinct().Count()),
                    Money(group.Sum(row => row.DebitAmount)), Money(group.Sum(row => row.CreditAmount)),
                    Money(group.Sum(row => row.DebitAmount - row.CreditAmount)),
                    Percent(group.Sum(row => row.DebitAmount) * 100 / Math.Max(1, snapshot.JournalLines.Sum(row => row.DebitAmount)))
                )).ToArray();
        }
        // The remaining keys give one row per journal entry, newest first, ending with the posting
        // lag in days.
        return groups.OrderByDescending(row => row.First.JournalDate).Select(row => R(
            Text(row.First.JournalNumber), Text(row.First.JournalDate.ToString("dd MMM yyyy")), Text($"EXP-{row.Expense.ExpenseId}"),
            Text(row.Expense.CategoryName), Money(row.Expense.Amount), Number(row.Lines),
            Money(row.Debit), Money(row.Credit), Money(row.Debit - row.Credit),
            Number((decimal)(row.First.PostedOn.Date - row.Expense.ExpenseDate.Date).TotalDays)
        )).ToArray();
    }

    private IReadOnlyCollection<ReportRow> PolicyRows(string key)
    {
        var approvals = snapshot.Approvals.Where(MatchesApproval).ToArray();
        // Policies are listed by MinAmount, each with the count and total of filtered approvals
        // that carry its id. A null MaxAmount shows as "No limit".
        return snapshot.Policies.Where(row => policyId <= 0 || row.ApprovalPolicyId == policyId).OrderBy(row => row.MinAmount).Select(row =>
        {
            var policyApprovals = approvals.Where(item => item.ApprovalPolicyId == row.ApprovalPolicyId).ToArray();
            return R(Text(row.PolicyName), Text(row.CampusName ?? "Global"), Money(row.MinAmount), Text(row.MaxAmount?.ToString("N2") ?? "No limit"),
                Number(row.StageCount), Text(row.IsActive ? "Active" : "Inactive"), Number(policyApprovals.Length), Money(policyApprovals.Sum(item => item.Amount)));
        }).ToArray();
    }

    private IReadOnlyCollection<ReportRow> CategoryRows()
    {
        return snapshot.Categories.Where(row => categoryId <= 0 || row.ExpenseCategoryId == categoryId)
            .OrderBy(row => row.CategoryName)
            .Select(row =>
            {
                // Each category rescans all transactions for those in that category that pass the
                // filters. A category is shown as "Ready" only when it has an ExpenseAccountId.
                var transactions = snapshot.Transactions.Where(item => item.ExpenseCategoryId == row.ExpenseCategoryId && MatchesTransaction(item)).ToArray();
                return R(Text(row.CategoryName), Text(row.AccountCode ?? "-"), Text(row.AccountName ?? "Not mapped"),
                    Text(row.IsActive ? "Active" : "Inactive"), Number(transactions.Length), Money(transactions.Sum(item => item.Amount)),
                    Text(row.ExpenseAccountId == null ? "Not ready" : "Ready"));
            })
            .ToArray();
    }
}
