/*
 * Reads and writes weekly timetables, their period slots and each campus's working days with
 * Dapper over SQL Server. Creating a timetable or generating its slots first checks the working
 * days and builds evenly spaced periods, then inserts one empty slot for each missing day and
 * period pair inside one transaction. Creating or updating a single slot runs a conflict query
 * first and throws TimetableConflictException on a clash. The queries that embed CampusAccess also
 * pass UserId and IsSuperAdmin alongside their own parameters. A campus with no stored working
 * days falls back to Monday to Friday, and saving replaces the whole stored set.
 */
using System.Data;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// Timetables, their weekly slots, the flat report rows and each campus's working days. Days are
/// numbered 1 (Monday) to 7 (Sunday).
/// </summary>
public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    /// <summary>
    /// Returned by ReadWorkingDaysAsync when a campus has no rows in core.CampusWorkingDay.
    /// </summary>
    private static readonly int[] DefaultWorkingDays = [1, 2, 3, 4, 5];

    /// <summary>
    /// Shape of the first result set in GetTimetableAsync; SectionName is null for a grade-wide
    /// timetable because the section is LEFT JOINed.
    /// </summary>
    private sealed record TimetableHeaderRow(long TimetableId, string TimetableName, string? CampusName, string? GradeName, string? SectionName, bool IsPublished);

    /// <summary>
    /// Holds one stored (day, period) pair so InsertMissingSlotsAsync can skip pairs the timetable
    /// already has.
    /// </summary>
    private sealed record ExistingSlotRow(int DayOfWeek, int PeriodNumber);

    /// <summary>
    /// Never throws: a value outside 1 to 7 falls through to "Day " plus the number, so 9 gives
    /// "Day 9".
    /// </summary>
    internal static string DayName(int dayOfWeek) => dayOfWeek switch
    {
        1 => "Monday",
        2 => "Tuesday",
        3 => "Wednesday",
        4 => "Thursday",
        5 => "Friday",
        6 => "Saturday",
        7 => "Sunday",
        _ => "Day " + dayOfWeek
    };

    /// <summary>
    /// The periods of one day, back to back from the first start. A day that would run past
    /// midnight is refused.
    /// </summary>
    internal static IReadOnlyList<(int PeriodNumber, TimeSpan StartTime, TimeSpan EndTime)> BuildPeriods(TimeOnly firstPeriodStart, int periodCount, int periodDurationMinutes)
    {
        // With these bounds the longest day is 12 periods of 120 minutes, exactly 24 hours, so the
        // midnight check below is what limits late starts.
        if (periodCount is < 1 or > 12 || periodDurationMinutes is < 30 or > 120)
        {
            throw new ArgumentException("Use 1 to 12 periods of 30 to 120 minutes.");
        }
        var start = firstPeriodStart.ToTimeSpan();
        // Example: 08:00 with 8 periods of 45 minutes adds 360 minutes and ends at 14:00, which is
        // accepted. 20:00 with 6 periods of 60 minutes would end at 26:00 and is refused. Ending
        // exactly at midnight equals one day and passes.
        if (start + TimeSpan.FromMinutes(periodCount * periodDurationMinutes) > TimeSpan.FromDays(1))
        {
            throw new ArgumentException("The periods must end by midnight.");
        }
        // Period n runs from start + (n-1)·d to start + n·d, numbered from 1. With 08:00 and 45
        // minutes, period 3 is 09:30 to 10:15, and each period ends where the next begins.
        return Enumerable.Range(1, periodCount)
            .Select(number => (number,
                start + TimeSpan.FromMinutes((number - 1) * periodDurationMinutes),
                start + TimeSpan.FromMinutes(number * periodDurationMinutes)))
            .ToArray();
    }

    private static int[] ValidWorkingDays(IReadOnlyCollection<int>? workingDays)
    {
        // Null, empty, or any value outside 1 to 7 is rejected before anything touches the
        // database.
        if (workingDays is null || workingDays.Count == 0 || workingDays.Any(day => day is < 1 or > 7))
        {
            throw new ArgumentException("Select at least one working day from Monday to Sunday.");
        }
        // Duplicates are dropped and the days sorted, so [5, 1, 5, 3] becomes [1, 3, 5], and that
        // is the order in which slots are inserted.
        return workingDays.Distinct().Order().ToArray();
    }

    public async Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // A section's own timetable wins over the grade-wide one, and the newest wins after that.
        var sql = $"""
DECLARE @TimetableID bigint = (
    SELECT TOP (1) t.TimetableID FROM academic.Timetable t
    WHERE t.CampusID = @CampusId AND t.GradeLevelID = @GradeLevelId AND (t.SectionID IS NULL OR t.SectionID = @SectionId)
      AND {CampusAccess("t.CampusID")}
    ORDER BY CASE WHEN t.SectionID = @SectionId THEN 0 ELSE 1 END, t.TimetableID DESC);

SELECT t.TimetableID AS TimetableId, t.TimetableName, c.CampusName, g.GradeName, sec.SectionName, t.IsPublished
FROM academic.Timetable t
INNER JOIN core.Campus c ON c.CampusID = t.CampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = t.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = t.SectionID
WHERE t.TimetableID = @TimetableID;

SELECT slot.TimetableSlotID AS SlotId, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, slot.StartTime, slot.EndTime,
       slot.SubjectID AS SubjectId, sub.SubjectName, slot.StaffID AS StaffId,
       CASE WHEN p.PersonID IS NULL THEN NULL ELSE CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) END AS StaffName,
       slot.RoomName
FROM academic.TimetableSlot slot
LEFT JOIN academic.Subject sub ON sub.SubjectID = slot.SubjectID
LEFT JOIN core.Staff st ON st.StaffID = slot.StaffID
LEFT JOIN core.Person p ON p.PersonID = st.PersonID
WHERE slot.TimetableID = @TimetableID
ORDER BY slot.DayOfWeek, slot.PeriodNumber;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both result sets come from one round trip and must be read in the order they are
        // selected: header first, then slots.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(sql,
            new { CampusId = campusId, GradeLevelId = gradeLevelId, SectionId = sectionId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The header SELECT filters on a single TimetableID, so at most one row comes back, and
        // zero rows gives null.
        var header = await grid.ReadSingleOrDefaultAsync<TimetableHeaderRow>().ConfigureAwait(false);
        // The slots are already ordered by day and then by period in SQL, and they are read even
        // when the header is null.
        var slots = (await grid.ReadAsync<TimetableSlotResponse>().ConfigureAwait(false)).ToArray();
        return header is null
            ? null!
            : new TimetableResponse(header.TimetableId, header.TimetableName, header.CampusName, header.GradeName, header.SectionName, header.IsPublished, slots);
    }

    /// <summary>
    /// Returns one flat row per slot across every matching timetable. A null campusId or
    /// academicYearId turns that filter off. A timetable without slots yields no rows, because the
    /// query starts from TimetableSlot and inner-joins Timetable. IsPractical falls back to 0 when
    /// the slot has no subject.
    /// </summary>
    public async Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(long? campusId, long? academicYearId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var sql = $"""
SELECT t.TimetableID AS TimetableId, t.TimetableName, t.IsPublished, t.GradeLevelID AS GradeLevelId, g.GradeName,
       t.SectionID AS SectionId, sec.SectionName, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, slot.StartTime, slot.EndTime,
       slot.SubjectID AS SubjectId, sub.SubjectCode, sub.SubjectName, ISNULL(sub.IsPractical, 0) AS IsPractical,
       slot.StaffID AS StaffId, st.StaffCode,
       CASE WHEN p.PersonID IS NULL THEN NULL ELSE CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) END AS StaffName,
       d.DesignationName, slot.RoomName
FROM academic.TimetableSlot slot
INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = t.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = t.SectionID
LEFT JOIN academic.Subject sub ON sub.SubjectID = slot.SubjectID
LEFT JOIN core.Staff st ON st.StaffID = slot.StaffID
LEFT JOIN core.Person p ON p.PersonID = st.PersonID
LEFT JOIN core.StaffDesignation d ON d.DesignationID = st.DesignationID
WHERE (@CampusId IS NULL OR t.CampusID = @CampusId)
  AND (@AcademicYearId IS NULL OR t.AcademicYearID = @AcademicYearId)
  AND {CampusAccess("t.CampusID")}
ORDER BY g.SortOrder, sec.SectionName, slot.DayOfWeek, slot.PeriodNumber;
""";
        return await QueryAsync<TimetableReportRowResponse>(sql,
            new { CampusId = campusId, AcademicYearId = academicYearId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Creates the timetable and, in the same transaction, an empty slot for every working day and
    /// period.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateTimetableAsync(CreateTimetableRequest request, CancellationToken cancellationToken)
    {
        // Only ids above zero and a non-blank name pass. The name is trimmed when it is stored.
        if (request.AcademicYearId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || string.IsNullOrWhiteSpace(request.TimetableName))
        {
            throw new ArgumentException("Academic year, campus, grade, and timetable name are required.");
        }
        // Both validations run before a connection is opened, so bad input never starts a
        // transaction.
        var workingDays = ValidWorkingDays(request.WorkingDays);
        var periods = BuildPeriods(request.FirstPeriodStart, request.PeriodCount, request.PeriodDurationMinutes);

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The timetable row and its slots commit together. A failure while inserting slots also
        // rolls back the new timetable row.
        using var transaction = connection.BeginTransaction();
        try
        {
            // OUTPUT INSERTED.TimetableID returns the new key from the same statement that inserts
            // the row.
            var timetableId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.Timetable (AcademicYearID, CampusID, GradeLevelID, SectionID, TimetableName, IsPublished)
OUTPUT INSERTED.TimetableID
VALUES (@AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @TimetableName, @IsPublished);
""", new { request.AcademicYearId, request.CampusId, request.GradeLevelId, request.SectionId, TimetableName = request.TimetableName.Trim(), request.IsPublished },
                transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // A new timetable has no slots yet, so every pair is inserted. Five working days with
            // 8 periods gives 40 empty slots.
            await InsertMissingSlotsAsync(connection, transaction, timetableId, workingDays, periods, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return new AcademicEntityCreatedResponse(timetableId, "Timetable");
        }
        catch
        {
            // Rollback comes before the rethrow, and the bare throw keeps the original exception
            // and its stack.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Adds only the day and period pairs the timetable lacks and returns how many it added.
    /// Existing slots are left untouched, including any with a subject or teacher assigned.
    /// </summary>
    public async Task<int> GenerateTimetableSlotsAsync(long timetableId, GenerateTimetableSlotsRequest request, CancellationToken cancellationToken)
    {
        var workingDays = ValidWorkingDays(request.WorkingDays);
        var periods = BuildPeriods(request.FirstPeriodStart, request.PeriodCount, request.PeriodDurationMinutes);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            // The existence check runs inside the transaction. An unknown id throws
            // ArgumentException, which the catch rolls back and rethrows.
            var exists = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
                "SELECT COUNT(*) FROM academic.Timetable WHERE TimetableID = @TimetableId;",
                new { TimetableId = timetableId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (exists == 0)
            {
                throw new ArgumentException("The timetable was not found.");
            }
            var generated = await InsertMissingSlotsAsync(connection, transaction, timetableId, workingDays, periods, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return generated;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Inserts an empty slot for each day and period the timetable does not have yet, and returns
    /// how many were added.
    /// </summary>
    private static async Task<int> InsertMissingSlotsAsync(
        IDbConnection connection,
        IDbTransaction transaction,
        long timetableId,
        IReadOnlyCollection<int> workingDays,
        IReadOnlyList<(int PeriodNumber, TimeSpan StartTime, TimeSpan EndTime)> periods,
        CancellationToken cancellationToken)
    {
        // The stored pairs are read inside the caller's transaction. DayOfWeek is cast to int to
        // match ExistingSlotRow.
        var existing = (await connection.QueryAsync<ExistingSlotRow>(new CommandDefinition(
            "SELECT CAST(DayOfWeek AS int) AS DayOfWeek, PeriodNumber FROM academic.TimetableSlot WHERE TimetableID = @TimetableId;",
            new { TimetableId = timetableId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false))
            .Select(row => (row.DayOfWeek, row.PeriodNumber))
            .ToHashSet();
        var generated = 0;
        foreach (var day in workingDays)
        {
            // Example: Monday already has periods 1 to 3 and the request asks for 6 periods, so
            // only Monday periods 4, 5 and 6 are inserted. Matching is on the pair alone, so an
            // existing period keeps its own times even if they differ from the new ones.
            foreach (var period in periods.Where(period => !existing.Contains((day, period.PeriodNumber))))
            {
                // One INSERT runs per slot. ExecuteAsync returns the rows affected, 1 each time,
                // and the sum is the count returned.
                generated += await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO academic.TimetableSlot (TimetableID, DayOfWeek, PeriodNumber, StartTime, EndTime)
VALUES (@TimetableId, @DayOfWeek, @PeriodNumber, @StartTime, @EndTime);
""", new { TimetableId = timetableId, DayOfWeek = day, period.PeriodNumber, period.StartTime, period.EndTime },
                    transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
        }
        return generated;
    }

    /// <summary>
    /// Equal start and end times are rejected as well, since a slot must have some length.
    /// </summary>
    private static void ValidateSlot(int dayOfWeek, int periodNumber, TimeOnly startTime, TimeOnly endTime)
    {
        if (dayOfWeek is < 1 or > 7 || periodNumber <= 0)
        {
            throw new ArgumentException("Day and period are required.");
        }
        if (endTime <= startTime)
        {
            throw new ArgumentException("The slot must end after it starts.");
        }
    }

    /// <summary>
    /// Conflicts: the timetable already has this day and period, or the teacher teaches another
    /// overlapping slot that day in any timetable of the same academic year.
    /// </summary>
    private const string SlotConflictSql = """
SELECT TOP (1) CASE
    WHEN EXISTS (SELECT 1 FROM academic.TimetableSlot s WHERE s.TimetableID = @TimetableId AND s.DayOfWeek = @DayOfWeek
        AND s.PeriodNumber = @PeriodNumber AND s.TimetableSlotID <> @SlotId)
        THEN N'This timetable already has a slot for that day and period.'
    WHEN @StaffId IS NOT NULL AND EXISTS (SELECT 1 FROM academic.TimetableSlot s
        INNER JOIN academic.Timetable other ON other.TimetableID = s.TimetableID
        INNER JOIN academic.Timetable own ON own.TimetableID = @TimetableId AND own.AcademicYearID = other.AcademicYearID
        WHERE s.StaffID = @StaffId AND s.DayOfWeek = @DayOfWeek AND s.TimetableSlotID <> @SlotId
          AND s.StartTime < @EndTime AND s.EndTime > @StartTime)
        THEN N'The teacher already has a class at this time.'
    END;
""";

    /// <summary>
    /// ExecuteScalar reads the first column of the first row. When no CASE branch matches the
    /// result is NULL, which means no conflict. The first WHEN wins, so a duplicate day and period
    /// is reported ahead of a teacher clash. The overlap test is strict, so a slot ending at 09:00
    /// and one starting at 09:00 do not clash. The parameters object must carry every name the SQL
    /// uses.
    /// </summary>
    private static async Task ThrowOnSlotConflictAsync(IDbConnection connection, object parameters, CancellationToken cancellationToken)
    {
        var conflict = await connection.ExecuteScalarAsync<string?>(new CommandDefinition(SlotConflictSql, parameters, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (conflict is not null)
        {
            throw new TimetableConflictException(conflict);
        }
    }

    public async Task<AcademicEntityCreatedResponse> CreateTimetableSlotAsync(CreateTimetableSlotRequest request, CancellationToken cancellationToken)
    {
        if (request.TimetableId <= 0)
        {
            throw new ArgumentException("Timetable is required.");
        }
        ValidateSlot(request.DayOfWeek, request.PeriodNumber, request.StartTime, request.EndTime);
        // This one object feeds both the conflict query and the insert. SlotId 0 is passed because
        // the conflict SQL requires it. A blank room name is stored as null, and any other name is
        // trimmed.
        var parameters = new
        {
            SlotId = 0L,
            request.TimetableId,
            request.DayOfWeek,
            request.PeriodNumber,
            StartTime = request.StartTime.ToTimeSpan(),
            EndTime = request.EndTime.ToTimeSpan(),
            request.SubjectId,
            request.StaffId,
            RoomName = string.IsNullOrWhiteSpace(request.RoomName) ? null : request.RoomName.Trim()
        };
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The conflict check runs before the insert on the same connection, as a separate command
        // with no transaction.
        await ThrowOnSlotConflictAsync(connection, parameters, cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.TimetableSlot (TimetableID, DayOfWeek, PeriodNumber, StartTime, EndTime, SubjectID, StaffID, RoomName)
OUTPUT INSERTED.TimetableSlotID
VALUES (@TimetableId, @DayOfWeek, @PeriodNumber, @StartTime, @EndTime, @SubjectId, @StaffId, @RoomName);
""", parameters, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "TimetableSlot");
    }

    /// <summary>
    /// The slot's timetable is looked up from the slot itself, so the request cannot move the slot
    /// to another timetable. Passing the real SlotId makes the conflict query ignore this slot, so
    /// keeping the same day and period is not a self-conflict.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> UpdateTimetableSlotAsync(long slotId, UpdateTimetableSlotRequest request, CancellationToken cancellationToken)
    {
        ValidateSlot(request.DayOfWeek, request.PeriodNumber, request.StartTime, request.EndTime);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // ExecuteScalar into long? gives null when no row matches, and the ?? turns that into
        // InvalidOperationException.
        var timetableId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(
            "SELECT TimetableID FROM academic.TimetableSlot WHERE TimetableSlotID = @SlotId;",
            new { SlotId = slotId }, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The timetable slot was not found.");
        var parameters = new
        {
            SlotId = slotId,
            TimetableId = timetableId,
            request.DayOfWeek,
            request.PeriodNumber,
            StartTime = request.StartTime.ToTimeSpan(),
            EndTime = request.EndTime.ToTimeSpan(),
            request.SubjectId,
            request.StaffId,
            RoomName = string.IsNullOrWhiteSpace(request.RoomName) ? null : request.RoomName.Trim()
        };
        await ThrowOnSlotConflictAsync(connection, parameters, cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(new CommandDefinition("""
UPDATE academic.TimetableSlot
SET DayOfWeek = @DayOfWeek, PeriodNumber = @PeriodNumber, StartTime = @StartTime, EndTime = @EndTime,
    SubjectID = @SubjectId, StaffID = @StaffId, RoomName = @RoomName
WHERE TimetableSlotID = @SlotId;
""", parameters, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Reuses the created-response type and returns the existing slot id.
        return new AcademicEntityCreatedResponse(slotId, "TimetableSlot");
    }

    private sealed record CampusRow(long CampusId, string CampusName);

    /// <summary>
    /// Returns the campus only when it exists and passes CampusAccess, otherwise null. Both
    /// working-day methods use this null as their access gate.
    /// </summary>
    private async Task<CampusRow?> GetAccessibleCampusAsync(IDbConnection connection, long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        return await connection.QuerySingleOrDefaultAsync<CampusRow>(new CommandDefinition(
            $"SELECT c.CampusID AS CampusId, c.CampusName FROM core.Campus c WHERE c.CampusID = @CampusId AND {CampusAccess("c.CampusID")};",
            new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// The optional transaction lets the read take part in a caller's transaction. The days come
    /// back ordered ascending.
    /// </summary>
    private static async Task<int[]> ReadWorkingDaysAsync(IDbConnection connection, long campusId, CancellationToken cancellationToken, IDbTransaction? transaction = null)
    {
        var days = (await connection.QueryAsync<int>(new CommandDefinition(
            "SELECT CAST(DayOfWeek AS int) FROM core.CampusWorkingDay WHERE CampusID = @CampusId ORDER BY DayOfWeek;",
            new { CampusId = campusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // A campus that never saved its week works Monday to Friday.
        return days.Length == 0 ? DefaultWorkingDays : days;
    }

    /// <summary>
    /// Returns null, behind null!, when the campus is missing or not accessible to the user.
    /// </summary>
    public async Task<CampusWorkingDaysResponse> GetCampusWorkingDaysAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var campus = await GetAccessibleCampusAsync(connection, campusId, userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        if (campus is null)
        {
            return null!;
        }
        return new CampusWorkingDaysResponse(campus.CampusId, campus.CampusName, await ReadWorkingDaysAsync(connection, campusId, cancellationToken).ConfigureAwait(false));
    }

    /// <summary>
    /// Checks the days first and returns false when the campus is missing or not accessible. It
    /// then deletes and reinserts inside one transaction, so the stored week is replaced as a whole
    /// and never left half-written.
    /// </summary>
    public async Task<bool> SaveCampusWorkingDaysAsync(SaveCampusWorkingDaysRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var workingDays = ValidWorkingDays(request.WorkingDays);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        if (await GetAccessibleCampusAsync(connection, request.CampusId, userId, isSuperAdmin, cancellationToken).ConfigureAwait(false) is null)
        {
            return false;
        }
        using var transaction = connection.BeginTransaction();
        try
        {
            await connection.ExecuteAsync(new CommandDefinition(
                "DELETE FROM core.CampusWorkingDay WHERE CampusID = @CampusId;",
                new { request.CampusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Dapper runs the INSERT once for each element of the sequence, giving one row per
            // working day.
            await connection.ExecuteAsync(new CommandDefinition(
                "INSERT INTO core.CampusWorkingDay (CampusID, DayOfWeek) VALUES (@CampusId, @DayOfWeek);",
                workingDays.Select(day => new { request.CampusId, DayOfWeek = day }), transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            transaction.Commit();
            return true;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }
}
