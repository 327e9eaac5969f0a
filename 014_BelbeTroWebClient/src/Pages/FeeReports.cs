/*
 * Declares two private enums nested in the partial FeeReports page class: combinable report
 * parameter kinds and report modes.
 */
namespace BelbeTro.Web.Client.Pages
{
    public partial class FeeReports
    {
        /// <summary>
        /// Each member is a distinct power of two, so kinds combine with bitwise OR; Year | Grade |
        /// Status is 1 + 4 + 32 = 37, and None sets no bit.
        /// </summary>
        [System.Flags]
        private enum ParameterKind
        {
            None = 0,
            Year = 1,
            Campus = 2,
            Grade = 4,
            Section = 8,
            FeeHead = 16,
            Status = 32,
            PaymentMode = 64,
            Batch = 128,
            Student = 256,
            Family = 512,
            DateRange = 1024,
            Threshold = 2048
        }

        /// <summary>
        /// With no explicit values, members number from 0 in declared order: InvoiceDetail is 0,
        /// Batch is 12.
        /// </summary>
        private enum ReportMode
        {
            InvoiceDetail,
            InvoiceSummary,
            LineSummary,
            PaymentDetail,
            PaymentSummary,
            ConcessionDetail,
            ConcessionSummary,
            StructureDetail,
            StructureSummary,
            LedgerDetail,
            LedgerSummary,
            Family,
            Batch
        }
    }
}
