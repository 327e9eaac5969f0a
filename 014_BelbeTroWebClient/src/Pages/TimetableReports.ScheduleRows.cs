/*
 * Turns flat timetable allocation rows into the rows of several schedule reports: summaries by
 * period, day, grade and publication state, and checks for clashes, overlaps, room changes, room
 * turnovers and back-to-back teaching. Each builder groups the input by a key, orders the groups
 * and emits one ReportRow per group or per detected pair. Every cell is made by the shared Text,
 * Number, Percent and Status helpers, with times and days formatted through FormatTime and
 * DayName. The value after the cell list is the group size for summaries and 1 for each pair row.
 * Only ConsecutiveRows is an instance method, because it reads the threshold field.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class TimetableReports : ComponentBase
{
    private static IReadOnlyCollection<ReportRow> PeriodSummaryRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        // The input is materialized once because it is enumerated several times below.
        var data = rows.ToArray();
        // Capacity per period is distinct timetables times distinct days, floored at 1 so empty
        // input cannot divide by zero; with 3 timetables and 5 days it is 15, so a period holding
        // 12 allocations shows 80%.
        var possiblePerPeriod = Math.Max(1, data.Select(row => row.TimetableId).Distinct().Count() * data.Select(row => row.DayOfWeek).Distinct().Count());
        return data.GroupBy(row => row.PeriodNumber)
            .OrderBy(group => group.Key)
            .Select(group => new ReportRow([
                Number(group.Key),
                Text(FormatTime(group.Min(row => row.StartTime)) + " - " + FormatTime(group.Max(row => row.EndTime))),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Select(row => row.StaffId).Distinct().Count()),
                Number(group.Count()),
                Percent(group.Count() * 100M / possiblePerPeriod)], group.Count()))
            .ToArray();
    }

    private static IReadOnlyCollection<ReportRow> DaySummaryRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        var data = rows.ToArray();
        // Capacity per day is distinct timetables times distinct period numbers; with 2 timetables
        // and 8 periods it is 16, so 12 allocations on a day show 75%.
        var maximum = Math.Max(1, data.Select(row => row.TimetableId).Distinct().Count() * data.Select(row => row.PeriodNumber).Distinct().Count());
        return data.GroupBy(row => row.DayOfWeek)
            .OrderBy(group => group.Key)
            .Select(group => new ReportRow([
                Text(DayName(group.Key)),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Select(row => row.StaffId).Distinct().Count()),
                Number(group.Select(row => row.SubjectId).Distinct().Count()),
                Number(group.Count()),
                Number(group.Sum(DurationHours)),
                Percent(group.Count() * 100M / maximum)], group.Count()))
            .ToArray();
    }

    /// <summary>
    /// The last column is allocations per timetable for the grade, for example 40 rows over 2
    /// timetables gives 20; the decimal 1M keeps the division decimal rather than integer.
    /// </summary>
    private static IReadOnlyCollection<ReportRow> GradeSummaryRows(IEnumerable<TimetableReportRowResponse> rows)
        => rows.GroupBy(row => row.GradeName)
            .OrderBy(group => group.Key)
            .Select(group => new ReportRow([
                Text(group.Key),
                Number(group.Select(row => row.SectionId).Distinct().Count()),
                Number(group.Select(row => row.TimetableId).Distinct().Count()),
                Number(group.Select(row => row.SubjectId).Distinct().Count()),
                Number(group.Select(row => row.StaffId).Distinct().Count()),
                Number(group.Count()),
                Number(group.Sum(DurationHours)),
                Number(group.Count() / Math.Max(1M, group.Select(row => row.TimetableId).Distinct().Count()))], group.Count()))
            .ToArray();

    /// <summary>
    /// Descending order on the boolean key lists Published before Draft.
    /// </summary>
    private static IReadOnlyCollection<ReportRow> PublicationRows(IEnumerable<TimetableReportRowResponse> rows)
        => rows.GroupBy(row => row.IsPublished)
            .OrderByDescending(group => group.Key)
            .Select(group => new ReportRow([Status(group.Key ? "Published" : "Draft"), Number(group.Count())], group.Count()))
            .ToArray();

    private static IReadOnlyCollection<ReportRow> ExactConflictRows(IEnumerable<TimetableReportRowResponse> rows, ConflictTarget target)
    {
        // The key joins the target's identity with day and period, so a group holds every
        // allocation of one teacher, room or section in one slot; the default arm covers Section
        // and any other target value.
        IEnumerable<IGrouping<string, TimetableReportRowResponse>> groups = target switch
        {
            ConflictTarget.Teacher => rows.Where(row => row.StaffId is not null).GroupBy(row => $"{row.StaffId}:{row.DayOfWeek}:{row.PeriodNumber}"),
            ConflictTarget.Room => rows.Where(row => !string.IsNullOrWhiteSpace(row.RoomName)).GroupBy(row => $"{row.RoomName}:{row.DayOfWeek}:{row.PeriodNumber}"),
            _ => rows.Where(row => row.SectionId is not null).GroupBy(row => $"{row.SectionId}:{row.DayOfWeek}:{row.PeriodNumber}")
        };

        // A slot counts as a conflict only when its allocations come from more than one distinct
        // timetable, so duplicates inside one timetable are not reported.
        return groups.Where(group => group.Select(row => row.TimetableId).Distinct().Count() > 1)
            .OrderBy(group => group.First().DayOfWeek)
            .ThenBy(group => group.First().PeriodNumber)
            .Select(allocations =>
            {
                var first = allocations.First();
                // Timetable names are de-duplicated ignoring case for display, although room
                // grouping above compares names exactly.
                var timetableNames = allocations.Select(row => row.TimetableName).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
                return new ReportRow([
                    Text(target == ConflictTarget.Section ? first.GradeName + "-" + first.SectionName : target == ConflictTarget.Room ? first.RoomName ?? timetableNames.First() : first.StaffName ?? first.RoomName ?? timetableNames.First()),
                    Text(DayName(first.DayOfWeek)),
                    Text("Periods " + string.Join(", ", allocations.Select(row => row.PeriodNumber).Order())),
                    Number(allocations.Count()),
                    Text(string.Join(", ", timetableNames))], allocations.Count());
            })
            .ToArray();
    }

    private static IReadOnlyCollection<ReportRow> TimeOverlapRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        List<ReportRow> result = [];
        // Allocations are grouped per teacher and day, leaving out rows without a staff id.
        foreach (var staffGroup in rows.Where(row => row.StaffId is not null).GroupBy(row => new { row.StaffId, row.StaffName, row.DayOfWeek }))
        {
            var teachings = staffGroup.OrderBy(row => row.StartTime).ToArray();
            for (var left = 0; left < teachings.Length; left++) for (var right = left + 1; right < teachings.Length; right++)
            {
                // Because rows are sorted by start, once a later row starts at or after the left
                // row ends, no further row can overlap it, so the inner loop stops; for example
                // 9:00–9:45 against 9:30–10:15 continues, while 9:45–10:30 breaks.
                if (teachings[right].StartTime >= teachings[left].EndTime) break;
                // Overlaps within the same timetable are skipped; only clashes across timetables
                // are reported.
                if (teachings[left].TimetableId == teachings[right].TimetableId) continue;
                result.Add(new ReportRow([Text(staffGroup.Key.StaffName ?? "Unassigned"), Text(DayName(staffGroup.Key.DayOfWeek)), Text($"P{teachings[left].PeriodNumber}: {FormatTime(teachings[left].StartTime)}-{FormatTime(teachings[left].EndTime)}"), Text(teachings[left].GradeName + "-" + teachings[left].SectionName), Text($"P{teachings[right].PeriodNumber}: {FormatTime(teachings[right].StartTime)}-{FormatTime(teachings[right].EndTime)}"), Text(teachings[right].GradeName + "-" + teachings[right].SectionName)], 1M));
            }
        }
        return result;
    }

    private static IReadOnlyCollection<ReportRow> TeacherMovementRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        List<ReportRow> result = [];
        foreach (var staffGroup in rows.Where(row => row.StaffId is not null).GroupBy(row => new { row.StaffId, row.StaffName, row.DayOfWeek }))
        {
            var day = staffGroup.OrderBy(row => row.PeriodNumber).ToArray();
            for (var index = 1; index < day.Length; index++)
            {
                var previous = day[index - 1];
                var current = day[index];
                // A move is any pair of neighbouring periods in different rooms, gaps included, so
                // period 2 then period 5 counts; two rows with null rooms compare as equal and
                // produce no row.
                if (previous.PeriodNumber != current.PeriodNumber && !string.Equals(previous.RoomName, current.RoomName, StringComparison.OrdinalIgnoreCase))
                    result.Add(new ReportRow([Text(staffGroup.Key.StaffName ?? "Unassigned"), Text(DayName(staffGroup.Key.DayOfWeek)), Number(previous.PeriodNumber), Text(previous.RoomName ?? "Unassigned"), Text(previous.GradeName + "-" + previous.SectionName), Number(current.PeriodNumber), Text(current.RoomName ?? "Unassigned"), Text(current.GradeName + "-" + current.SectionName)], 1M));
            }
        }
        return result;
    }

    private static IReadOnlyCollection<ReportRow> RoomTransitionRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        List<ReportRow> result = [];
        foreach (var roomGroup in rows.Where(row => !string.IsNullOrWhiteSpace(row.RoomName)).GroupBy(row => new { row.RoomName, row.DayOfWeek }))
        {
            // Every neighbouring pair in the same room and day yields a row, ordered by start
            // time.
            var day = roomGroup.OrderBy(row => row.StartTime).ToArray();
            for (var index = 1; index < day.Length; index++)
            {
                var previous = day[index - 1];
                var current = day[index];
                // The final column is the turnover gap in minutes, so an end at 10:00 and a start
                // at 10:10 gives 10, while overlapping bookings give a negative number.
                result.Add(new ReportRow([Text(roomGroup.Key.RoomName!), Text(DayName(roomGroup.Key.DayOfWeek)), Number(previous.PeriodNumber), Text(previous.GradeName + "-" + previous.SectionName), Number(current.PeriodNumber), Text(current.GradeName + "-" + current.SectionName), Number((decimal)(current.StartTime - previous.EndTime).TotalMinutes)], 1M));
            }
        }
        return result;
    }

    private IReadOnlyCollection<ReportRow> ConsecutiveRows(IEnumerable<TimetableReportRowResponse> rows)
    {
        List<ReportRow> result = [];
        foreach (var staffGroup in rows.Where(row => row.StaffId is not null).GroupBy(row => new { row.StaffId, row.StaffName, row.DayOfWeek }))
        {
            var day = staffGroup.OrderBy(row => row.PeriodNumber).ToArray();
            for (var index = 1; index < day.Length; index++)
            {
                var previous = day[index - 1];
                var current = day[index];
                // Only strictly adjacent periods such as 3 then 4 qualify; a repeated period or a
                // gap skips the pair.
                if (current.PeriodNumber != previous.PeriodNumber + 1) continue;
                // The span runs from the earlier start to the later end, so 9:00 to 10:30 gives
                // 1.5 hours.
                result.Add(new ReportRow([Text(staffGroup.Key.StaffName ?? "Unassigned"), Text(DayName(staffGroup.Key.DayOfWeek)), Number(previous.PeriodNumber), Number(current.PeriodNumber), Text(previous.GradeName + "-" + previous.SectionName), Text(current.GradeName + "-" + current.SectionName), Number((decimal)(current.EndTime - previous.StartTime).TotalHours)], 1M));
            }
        }
        // Rows with a Total below 1 are dropped, then output is capped at threshold times 100,
        // truncated to an integer and never fewer than 100; a threshold of 2.5 allows 250 rows.
        return result.Where(row => row.Total >= 1M).Take((int)Math.Max(100M, threshold * 100M)).ToArray();
    }
}
