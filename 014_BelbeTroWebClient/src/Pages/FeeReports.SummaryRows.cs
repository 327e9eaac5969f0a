/*
 * Builds the table rows for the fee payment, concession, fee structure, ledger and family reports
 * from the loaded snapshot collections. Each method filters by the page's current selections and
 * projects every record or group into a row through R and the Text, Number, Money and Percent cell
 * helpers. An ID of zero or less means no filter for that field. The summary methods apply fewer
 * of these filters than the detail methods.
 */
namespace BelbeTro.Web.Client.Pages;

public partial class FeeReports
{
    private IReadOnlyCollection<ReportRow> PaymentSummaryRows(string key)
    {
        var rows = snapshot.Payments.Where(MatchesPayment).ToArray();
        // Payments with a null ReceivedBy are pooled under "Unassigned". The last column is the
        // allocated share of the group's own total, so 750 allocated of 1000 paid gives 75.
        // Math.Max keeps the divisor at 1 or more, so a group that paid nothing gives 0 rather
        // than dividing by zero.
        if (key == "collector-summary") return rows.GroupBy(r => r.ReceivedBy ?? "Unassigned").OrderByDescending(g => g.Sum(r => r.TotalPaid)).Select(g => R(Text(g.Key), Number(g.Count()), Number(g.Select(r => r.StudentId).Distinct().Count()), Money(g.Sum(r => r.TotalPaid)), Money(g.Sum(r => r.AllocatedAmount)), Money(g.Sum(r => r.UnallocatedAmount)), Percent(g.Sum(r => r.AllocatedAmount) * 100 / Math.Max(1, g.Sum(r => r.TotalPaid))))).ToArray();
        // Both keys give the same rows: one per calendar day of PaidOn with the time dropped,
        // oldest first. The last column counts the distinct payment modes used that day.
        if (key == "daily-collection" || key == "collection-trend") return rows.GroupBy(r => DateOnly.FromDateTime(r.PaidOn)).OrderBy(g => g.Key).Select(g => R(Text(g.Key.ToString("dd MMM yyyy")), Number(g.Count()), Number(g.Select(r => r.StudentId).Distinct().Count()), Money(g.Sum(r => r.TotalPaid)), Money(g.Sum(r => r.AllocatedAmount)), Money(g.Sum(r => r.UnallocatedAmount)), Number(g.Select(r => r.PaymentMode).Distinct().Count()))).ToArray();
        // Any other key groups by payment mode. The share here is against all filtered payments,
        // so a mode taking 250 of 1000 gives 25.
        return rows.GroupBy(r => r.PaymentMode).OrderByDescending(g => g.Sum(r => r.TotalPaid)).Select(g => R(Text(g.Key), Number(g.Count()), Number(g.Select(r => r.StudentId).Distinct().Count()), Money(g.Sum(r => r.TotalPaid)), Money(g.Sum(r => r.AllocatedAmount)), Money(g.Sum(r => r.UnallocatedAmount)), Percent(g.Sum(r => r.TotalPaid) * 100 / Math.Max(1, rows.Sum(r => r.TotalPaid))))).ToArray();
    }
    /// <summary>
    /// A null FeeHeadName shows as "All fee heads", and a missing approver shows as "-".
    /// </summary>
    private IReadOnlyCollection<ReportRow> ConcessionRows() => snapshot.Concessions.Where(r => (academicYearId<=0||r.AcademicYearId==academicYearId)&&(campusId<=0||r.CampusId==campusId)&&(gradeLevelId<=0||r.GradeLevelId==gradeLevelId)&&(sectionId<=0||r.SectionId==sectionId)&&(feeHeadId<=0||r.FeeHeadId==feeHeadId)).OrderBy(r=>r.StudentName).Select(r=>R(Text(r.StudentCode),Text(r.StudentName),Text(r.GradeName),Text(r.FeeHeadName??"All fee heads"),Text(r.ConcessionType),Text(r.ValueType),Money(r.Value),Text(r.ApprovedBy??"-"),Text(r.IsActive?"Active":"Inactive"))).ToArray();
    private IReadOnlyCollection<ReportRow> ConcessionSummaryRows()
    {
        // Unlike ConcessionRows, this ignores the grade and section selections.
        var rows=snapshot.Concessions.Where(r=>(academicYearId<=0||r.AcademicYearId==academicYearId)&&(campusId<=0||r.CampusId==campusId)&&(feeHeadId<=0||r.FeeHeadId==feeHeadId)).ToArray();
        // The share is integer division, so 1 of 3 concessions gives 33. No sort is applied, so
        // groups keep the order in which their keys first appear.
        return rows.GroupBy(r=>new{r.ConcessionType,r.ValueType}).Select(g=>R(Text(g.Key.ConcessionType),Text(g.Key.ValueType),Number(g.Count()),Number(g.Select(r=>r.StudentId).Distinct().Count()),Money(g.Sum(r=>r.Value)),Number(g.Count(r=>r.IsActive)),Percent(g.Count()*100/Math.Max(1,rows.Length)))).ToArray();
    }
    /// <summary>
    /// A null EffectiveTo is shown as "Open", meaning the structure has no end date.
    /// </summary>
    private IReadOnlyCollection<ReportRow> StructureRows()=>snapshot.Structures.Where(r=>(academicYearId<=0||r.AcademicYearId==academicYearId)&&(campusId<=0||r.CampusId==campusId)&&(gradeLevelId<=0||r.GradeLevelId==gradeLevelId)&&(sectionId<=0||r.SectionId==sectionId)&&(feeHeadId<=0||r.FeeHeadId==feeHeadId)).OrderBy(r=>r.GradeName).ThenBy(r=>r.FeeHeadName).Select(r=>R(Text(r.FeeHeadCode),Text(r.FeeHeadName),Text(r.Category),Text(r.CampusName),Text(r.GradeName),Text(r.SectionName??"All sections"),Text(r.Frequency),Money(r.Amount),Text(r.EffectiveFrom.ToString("dd MMM yyyy")),Text(r.EffectiveTo?.ToString("dd MMM yyyy")??"Open"),Text(r.IsActive?"Active":"Inactive"))).ToArray();
    /// <summary>
    /// "frequency-analysis" groups by Frequency, and any other key groups by Category. Average is
    /// safe because a group is never empty. The grade and section selections are not applied here.
    /// </summary>
    private IReadOnlyCollection<ReportRow> StructureSummaryRows(string key)=>snapshot.Structures.Where(r=>(academicYearId<=0||r.AcademicYearId==academicYearId)&&(campusId<=0||r.CampusId==campusId)&&(feeHeadId<=0||r.FeeHeadId==feeHeadId)).GroupBy(r=>key=="frequency-analysis"?r.Frequency:r.Category).Select(g=>R(Text(g.Key),Number(g.Count()),Number(g.Select(r=>r.FeeHeadId).Distinct().Count()),Number(g.Select(r=>r.GradeLevelId).Distinct().Count()),Money(g.Sum(r=>r.Amount)),Money(g.Average(r=>r.Amount)),Number(g.Count(r=>r.IsActive)))).ToArray();
    /// <summary>
    /// The date bounds apply only when the report uses a date range, and both ends are inclusive on
    /// the date part. The last column is each entry's own debit minus credit, not a running
    /// balance.
    /// </summary>
    private IReadOnlyCollection<ReportRow> LedgerRows()=>snapshot.Ledger.Where(r=>(campusId<=0||r.CampusId==campusId)&&(gradeLevelId<=0||r.GradeLevelId==gradeLevelId)&&(sectionId<=0||r.SectionId==sectionId)&&(studentId<=0||r.StudentId==studentId)&&(!Uses(ParameterKind.DateRange)||(DateOnly.FromDateTime(r.EntryDate)>=fromDate&&DateOnly.FromDateTime(r.EntryDate)<=toDate))).OrderBy(r=>r.StudentName).ThenBy(r=>r.EntryDate).Select(r=>R(Text(r.StudentCode),Text(r.StudentName),Text(r.EntryDate.ToString("dd MMM yyyy")),Text(r.EntryType),Text(r.ReferenceNumber??"-"),Text(r.Description),Money(r.DebitAmount),Money(r.CreditAmount),Money(r.DebitAmount-r.CreditAmount))).ToArray();
    /// <summary>
    /// Only the campus and grade selections apply, so the section, student and date choices do not
    /// narrow this summary.
    /// </summary>
    private IReadOnlyCollection<ReportRow> LedgerSummaryRows()=>snapshot.Ledger.Where(r=>(campusId<=0||r.CampusId==campusId)&&(gradeLevelId<=0||r.GradeLevelId==gradeLevelId)).ToArray().GroupBy(r=>r.EntryType).Select(g=>R(Text(g.Key),Number(g.Count()),Number(g.Select(r=>r.StudentId).Distinct().Count()),Money(g.Sum(r=>r.DebitAmount)),Money(g.Sum(r=>r.CreditAmount)),Money(g.Sum(r=>r.DebitAmount-r.CreditAmount)))).ToArray();
    /// <summary>
    /// Only the family selection filters here, and the families with the largest outstanding amount
    /// are listed first.
    /// </summary>
    private IReadOnlyCollection<ReportRow> FamilyRows()=>snapshot.Families.Where(r=>familyId<=0||r.FamilyAccountId==familyId).OrderByDescending(r=>r.OutstandingAmount).Select(r=>R(Text(r.FamilyCode),Text(r.PrimaryParentName),Number(r.StudentCount),Money(r.CreditLimit),Money(r.OpeningBalance),Money(r.TotalInvoiced),Money(r.TotalPaid),Money(r.OutstandingAmount),Money(r.CurrentBalance),Text(r.IsActive?"Active":"Inactive"))).ToArray();
}
