/*
 * Defines two private enums for the expense reports page: thirteen report modes numbered 0 to 12,
 * and a flag set of parameter kinds that can be combined.
 */
using System;
using Microsoft.AspNetCore.Components;
namespace BelbeTro.Web.Client.Pages
{
    public partial class FinanceExpenseReports : Microsoft.AspNetCore.Components.ComponentBase
    {
        private enum ReportMode
        {
            Transaction = 0,
            Summary = 1,
            Approval = 2,
            ApprovalSummary = 3,
            Decision = 4,
            Journal = 5,
            JournalSummary = 6,
            Policy = 7,
            Category = 8,
            Audit = 9,
            Duplicate = 10,
            Quality = 11,
            Trend = 12
        }

        /// <summary>
        /// Each member is a distinct power of two, so kinds combine with bitwise OR, e.g. Campus |
        /// DateRange is 1 + 256 = 257.
        /// </summary>
        [System.FlagsAttribute]
        private enum ParameterKind
        {
            /// <summary>
            /// Zero means no parameter kinds are set.
            /// </summary>
            None = 0,
            Campus = 1,
            Category = 2,
            Vendor = 4,
            PaymentMode = 8,
            Status = 16,
            Policy = 32,
            Account = 64,
            Action = 128,
            DateRange = 256,
            Threshold = 512
        }
    }
}
