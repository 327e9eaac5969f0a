/*
 * Turns timetable entries into the rows of several summary tables, each grouped one way: per
 * teacher, per teacher and day, per designation, per room, per subject, and per section and
 * subject. Each method groups the entries, sorts the groups, and builds one ReportRow per group. A
 * row's cells come from the shared Text, Number and Percent helpers, and its hours are the sum of
 * DurationHours. All methods except SectionSubjectRows drop groups with fewer entries than the
 * instance field threshold, and each row also carries its group's entry count.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;

namespace BelbeTro.Web.Client.Pages;

public partial class TimetableReports : ComponentBase
{
    /// <summary>
    /// Groups by staff id together with name, code and designation, so two unnamed teachers with
    /// different ids stay separate even though both show as "Unassigned". Entries without a subject
    /// or section are left out of the distinct counts. For example, subjects A, A, B and null give
    /// 2.
    /// </summary>
    private IReadOnlyCollection<ReportRow> TeacherSummaryRows(IEnumerable<TimetableReportRowResponse> rows) =>
        rows.GroupBy(row => new { row.StaffId, Name = row.StaffName ?? "Unassigned", row.StaffCode, row.DesignationName })
            .OrderByDescending(group => group.Count())
            .Where(group => group.Count() >= threshold)
            .Select(group => new ReportRow(
            [
                Text(group.Key.StaffCode ?? "-"),
                Text(group.Key.Name),
                Text(group.Key.DesignationName ?? "-"),
                Number(group.Select(row => row.SubjectId).Where(id => id.HasValue).Distinct().Count()),
                Number(group.Select(row => row.SectionId).Where(id => id.HasValue).Distinct().Count()),
                Number(group.Select(row => row.DayOfWeek).Distinct().Count()),
                Number(group.Count()),
                Number(group.Sum(DurationHours))
            ], group.Count())).ToArray();

    /// <summary>
    /// Gives one row per teacher per day, sorted by name and then weekday. The min and max period
    /// numbers show the first and last period taught that day. Unlike the teacher summary, a
    /// missing subject id counts here as one more distinct subject.
    /// </summary>
    private IReadOnlyCollection<ReportRow> TeacherDayRows(IEnumerable<TimetableReportRowResponse> rows) =>
        rows.GroupBy(row => new { row.StaffId, Name = row.StaffName ?? "Unassigned", row.DayOfWeek })
            .OrderBy(group => group.Key.Name).ThenBy(group => group.Key.DayOfWeek)
            .Where(group => group.Count() >= threshold)
            .Select(group => new ReportRow(
            [
                Text(group.Key.Name),
                Text(DayName(group.Key.DayOfWeek)),
                Number(group.Count()),
                Number(group.Min(row => row.PeriodNumber)),
                Number(group.Max(row => row.PeriodNumber)),
                Number(group.Select(row => row.SubjectId).Distinct().Count()),
                Number(group.Sum(DurationHours))
            ], group.Count())).ToArray();

    /// <summary>
    /// Puts all entries with no designation name into a single "No designation" group. A null
    /// staff, subject or section id each count as one distinct value.
    /// </summary>
    private IReadOnlyCollection<ReportRow> DesignationRows(IEnumerable<TimetableReportRowResponse> rows) =>
        rows.GroupBy(row => row.DesignationName ?? "No designation")
            .OrderByDescending(group => group.Count())
            .Where(group => group.Count() >= threshold)
            .Select(group => new ReportRow(
            [
                Text(group.Key),
                Number(group.Select(row => row.StaffId).Distinct().Count()),
                Number(group.Select(row => row.SubjectId).Distinct().Count()),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Count()), Number(group.Sum(DurationHours))
            ], group.Count())).ToArray();

    private IReadOnlyCollection<ReportRow> RoomSummaryRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        // Materialised because the entries are read again for the slot count and the grouping.
        var data = rows.ToArray();
        // Counts the observed timetable slots as distinct weekdays times distinct period numbers;
        // Math.Max keeps the divisor at least 1 on empty input. For example, 5 days × 8 periods
        // gives 40 slots, so a room with 30 entries shows 75%.
        int maximum = Math.Max(1, data.Select(row => row.DayOfWeek).Distinct().Count() * 
            data.Select(row => row.PeriodNumber).Distinct().Count());
        return data.GroupBy(row => row.RoomName ?? "Unassigned")
            .OrderByDescending(group => group.Count())
            .Where(group => group.Count() >= threshold)
            .Select(group => new ReportRow(
            [
                Text(group.Key),
                Number(group.Select(row => row.DayOfWeek).Distinct().Count()),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Select(row => row.SubjectId).Distinct().Count()),
                Number(group.Count()), Number(group.Sum(DurationHours)),
                Percent(group.Count() * 100m / maximum)
            ], group.Count())).ToArray();
    }

    private IReadOnlyCollection<ReportRow> SubjectSummaryRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        var data = rows.ToArray();
        // Each subject's share is taken against all entries, counted before the threshold filter.
        // For example, 12 of 48 entries gives 25%.
        int total = Math.Max(1, data.Length);
        // IsPractical is part of the key, so the practical and theory entries of one subject
        // become separate rows.
        return data.GroupBy(row => new { Name = row.SubjectName ?? "Unassigned", row.SubjectCode, row.IsPractical })
            .OrderByDescending(group => group.Count())
            .Where(group => group.Count() >= threshold)
            .Select(group => new ReportRow(
            [
                Text(group.Key.SubjectCode ?? "-"),
                Text(group.Key.Name),
                Text(group.Key.IsPractical ? "Practical" : "Theory"),
                Number(group.Select(row => row.GradeLevelId).Distinct().Count()),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Select(row => row.StaffId).Distinct().Count()),
                Number(group.Count()), Number(group.Sum(DurationHours)),
                Percent(group.Count() * 100m / total)
            ], group.Count())).ToArray();
    }

    /// <summary>
    /// Static, with no threshold, so every grade, section and subject combination that occurs gets
    /// a row.
    /// </summary>
    private static IReadOnlyCollection<ReportRow> SectionSubjectRows(IEnumerable<TimetableReportRowResponse> rows) =>
        rows.GroupBy(row => new { row.GradeName, row.SectionName, row.SubjectName })
            .OrderBy(group => group.Key.GradeName).ThenBy(group => group.Key.SectionName)
            .ThenBy(group => group.Key.SubjectName)
            .Select(group => new ReportRow(
            [
                Text(group.Key.GradeName), Text(group.Key.SectionName ?? "All sections"),
                Text(group.Key.SubjectName ?? "Unassigned"), Number(group.Select(row =>
                    row.StaffId).Distinct().Count()),
                Number(group.Select(row => row.DayOfWeek).Distinct().Count()),
                Number(group.Count()), Number(group.Sum(DurationHours))
            ], group.Count())).ToArray();
}
