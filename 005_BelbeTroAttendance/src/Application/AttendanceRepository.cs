/*
 * Reads and writes student attendance in SQL Server through Dapper. It lists the sections a user
 * may mark, builds dashboard and crosstab totals, loads and saves a section's daily register,
 * records single-student marks, and keeps the absence type list as one JSON setting row. Each read
 * that takes a user id and super-admin flag limits students to campuses where the user has an
 * active access row, unless the flag is set. Section marks hang off a session found by campus,
 * date, type "Section" and a "SECTION:{id}" remark, so the section read and save must build that
 * remark identically. Each write runs in its own transaction and commits only after every step
 * succeeds.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using BelbeTro.Attendance.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Attendance.Application;

/// <summary>
/// Holds only constants and the connection factory given to the base repository. The private
/// records at the end are the row shapes Dapper fills from query columns, matched by column name or
/// alias.
/// </summary>
public sealed class AttendanceRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IAttendanceRepository
{
    /// <summary>
    /// Key of the setting row holding the absence type list as JSON; the load and save helpers both
    /// address the row by this key, Global scope and a null campus.
    /// </summary>
    private const string AbsenceTypeSettingKey = "Attendance.AbsenceTypes";
    private const string GlobalScope = "Global";
    /// <summary>
    /// Stored as AttendanceType for sessions created by the section register; single-student marks
    /// use the literal 'Student' instead, so their sessions never match the section lookup.
    /// </summary>
    private const string SectionAttendanceType = "Section";
    /// <summary>
    /// Sorted first among crosstab columns; it matches the N'Present' default that the section read
    /// query shows for students with no row.
    /// </summary>
    private const string PresentStatus = "Present";
    /// <summary>
    /// Added to every loaded absence type list when missing, and always present among the crosstab
    /// columns.
    /// </summary>
    private const string AbsentStatus = "Absent";

    /// <summary>
    /// Yields one option per distinct campus, grade and section holding at least one
    /// non-deactivated student, so a section with no such students never appears. Grouping by ids
    /// and names collapses the many students per section into one row, sorted by campus, grade and
    /// section name.
    /// </summary>
    public async Task<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>> GetMarkingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<AttendanceSectionFilterOptionResponse>("""
SELECT s.CurrentCampusID AS CampusId,
             c.CampusName,
             s.CurrentGradeLevelID AS GradeLevelId,
             g.GradeName,
             s.CurrentSectionID AS SectionId,
             sec.SectionName
FROM core.Student s
INNER JOIN core.Campus c ON c.CampusID = s.CurrentCampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
INNER JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
WHERE s.IsDeactivated = 0
    AND s.CurrentCampusID IS NOT NULL
    AND s.CurrentGradeLevelID IS NOT NULL
    AND s.CurrentSectionID IS NOT NULL
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
GROUP BY s.CurrentCampusID, c.CampusName, s.CurrentGradeLevelID, g.GradeName, s.CurrentSectionID, sec.SectionName
ORDER BY c.CampusName, g.GradeName, sec.SectionName;
""",
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken).ConfigureAwait(false);

        return rows.ToArray();
    }

    /// <summary>
    /// Builds today, month-to-date and year-to-date totals in one query. The counts are
    /// student-days, not students: 20 students present on each of 10 marked days give Present 200
    /// for ThisMonth. ActiveStudents is the same head count for all three periods.
    /// </summary>
    public async Task<AttendanceDashboardSummaryResponse> GetDashboardSummaryAsync(DateOnly today, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // All three periods end on today, so the month and year totals include today's marks.
        var monthStart = new DateOnly(today.Year, today.Month, 1);
        var yearStart = new DateOnly(today.Year, 1, 1);

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // RowNo 1 keeps one status per student per date: the highest session id, then the highest
        // attendance id. A student marked twice in a day therefore counts once, by the latest
        // mark. Statuses are trimmed and upper-cased; exact PRESENT, a SICK prefix and a WORK
        // prefix get their own columns, and every other non-null status falls into
        // CasualOrOtherAbsent. The LEFT JOIN from Periods keeps a period with no marks as one null
        // row, whose CASE branches all give 0, so the sums come out 0 rather than null.
        var rows = (await connection.QueryAsync<AttendancePeriodSummaryRow>(new CommandDefinition("""
DECLARE @Today date = @TodayDate;
DECLARE @MonthStart date = @MonthStartDate;
DECLARE @YearStart date = @YearStartDate;

WITH ActiveStudents AS (
    SELECT s.StudentID
    FROM core.Student s
    WHERE s.IsDeactivated = 0
      AND ISNULL(s.Status, N'Active') = N'Active'
      AND (@IsSuperAdmin = 1 OR EXISTS (
            SELECT 1 FROM security.UserCampusAccess access
            WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
),
LatestStatusPerStudentDay AS (
    SELECT
        sa.StudentID,
        ats.AttendanceDate,
        sa.Status,
        ROW_NUMBER() OVER (
            PARTITION BY sa.StudentID, ats.AttendanceDate
            ORDER BY ats.AttendanceSessionID DESC, sa.StudentAttendanceID DESC
        ) AS RowNo
    FROM attendance.AttendanceSession ats
    INNER JOIN attendance.StudentAttendance sa ON sa.AttendanceSessionID = ats.AttendanceSessionID
    INNER JOIN ActiveStudents active ON active.StudentID = sa.StudentID
    WHERE ats.AttendanceDate >= @YearStart
      AND ats.AttendanceDate <= @Today
),
DailyStatus AS (
    SELECT StudentID, AttendanceDate, Status
    FROM LatestStatusPerStudentDay
    WHERE RowNo = 1
),
Periods AS (
    SELECT CAST(N'Today' AS nvarchar(20)) AS PeriodKey, @Today AS StartDate, @Today AS EndDate
    UNION ALL
    SELECT CAST(N'ThisMonth' AS nvarchar(20)) AS PeriodKey, @MonthStart AS StartDate, @Today AS EndDate
    UNION ALL
    SELECT CAST(N'CurrentYear' AS nvarchar(20)) AS PeriodKey, @YearStart AS StartDate, @Today AS EndDate
)
SELECT
    p.PeriodKey,
    p.StartDate,
    p.EndDate,
    (SELECT COUNT(1) FROM ActiveStudents) AS ActiveStudents,
    SUM(CASE WHEN UPPER(LTRIM(RTRIM(ds.Status))) = N'PRESENT' THEN 1 ELSE 0 END) AS Present,
    SUM(CASE WHEN UPPER(LTRIM(RTRIM(ds.Status))) LIKE N'SICK%' THEN 1 ELSE 0 END) AS SickLeave,
    SUM(CASE WHEN UPPER(LTRIM(RTRIM(ds.Status))) LIKE N'WORK%' THEN 1 ELSE 0 END) AS WorkLeave,
    SUM(CASE
        WHEN ds.StudentID IS NULL THEN 0
        WHEN UPPER(LTRIM(RTRIM(ds.Status))) = N'PRESENT' THEN 0
        WHEN UPPER(LTRIM(RTRIM(ds.Status))) LIKE N'SICK%' THEN 0
        WHEN UPPER(LTRIM(RTRIM(ds.Status))) LIKE N'WORK%' THEN 0
        ELSE 1
    END) AS CasualOrOtherAbsent
FROM Periods p
LEFT JOIN DailyStatus ds ON ds.AttendanceDate >= p.StartDate AND ds.AttendanceDate <= p.EndDate
GROUP BY p.PeriodKey, p.StartDate, p.EndDate
ORDER BY p.StartDate;
""",
            new
            {
                TodayDate = today.ToDateTime(TimeOnly.MinValue),
                MonthStartDate = monthStart.ToDateTime(TimeOnly.MinValue),
                YearStartDate = yearStart.ToDateTime(TimeOnly.MinValue),
                UserId = userId,
                IsSuperAdmin = isSuperAdmin
            },
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray().ToDictionary(row => row.PeriodKey, row => new AttendancePeriodSummaryResponse(row.PeriodKey, DateOnly.FromDateTime(row.StartDate), DateOnly.FromDateTime(row.EndDate), row.ActiveStudents, row.Present, row.SickLeave, row.WorkLeave, row.CasualOrOtherAbsent), StringComparer.OrdinalIgnoreCase);

        // Each period is looked up by key case-insensitively; a missing key is replaced by a zero
        // summary carrying the expected start and end dates.
        return new AttendanceDashboardSummaryResponse(
            rows.TryGetValue("Today", out var todaySummary) ? todaySummary : new AttendancePeriodSummaryResponse("Today", today, today, 0, 0, 0, 0, 0),
            rows.TryGetValue("ThisMonth", out var monthSummary) ? monthSummary : new AttendancePeriodSummaryResponse("ThisMonth", monthStart, today, 0, 0, 0, 0, 0),
            rows.TryGetValue("CurrentYear", out var yearSummary) ? yearSummary : new AttendancePeriodSummaryResponse("CurrentYear", yearStart, today, 0, 0, 0, 0, 0));
    }

    /// <summary>
    /// A campusId of 0 covers every campus the user can see. StatusTotals groups latest per-day
    /// statuses by each student's current section, not the section at marking time. The LEFT JOIN
    /// returns one row per section with active students even when nobody was marked, carrying a
    /// null Status and a count of 0.
    /// </summary>
    public async Task<AttendanceCrosstabResponse> GetCrosstabAsync(long campusId, DateOnly startDate, DateOnly endDate, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var records = (await QueryAsync<AttendanceCrosstabRecord>("""
WITH ActiveSections AS (
    SELECT
        s.CurrentCampusID AS CampusId,
        c.CampusName,
        s.CurrentGradeLevelID AS GradeLevelId,
        g.GradeName,
        s.CurrentSectionID AS SectionId,
        sec.SectionName,
        COUNT_BIG(1) AS ActiveStudents
    FROM core.Student s
    INNER JOIN core.Campus c ON c.CampusID = s.CurrentCampusID
    INNER JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
    INNER JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
    WHERE s.IsDeactivated = 0
      AND ISNULL(s.Status, N'Active') = N'Active'
      AND (@CampusId = 0 OR s.CurrentCampusID = @CampusId)
      AND s.CurrentCampusID IS NOT NULL
      AND s.CurrentGradeLevelID IS NOT NULL
      AND s.CurrentSectionID IS NOT NULL
      AND (@IsSuperAdmin = 1 OR EXISTS (
            SELECT 1 FROM security.UserCampusAccess access
            WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
    GROUP BY s.CurrentCampusID, c.CampusName, s.CurrentGradeLevelID, g.GradeName, s.CurrentSectionID, sec.SectionName
),
LatestStatusPerStudentDay AS (
    SELECT
        s.CurrentCampusID AS CampusId,
        s.CurrentGradeLevelID AS GradeLevelId,
        s.CurrentSectionID AS SectionId,
        sa.StudentID,
        ats.AttendanceDate,
        LTRIM(RTRIM(sa.Status)) AS Status,
        ROW_NUMBER() OVER (
            PARTITION BY sa.StudentID, ats.AttendanceDate
            ORDER BY ats.AttendanceSessionID DESC, sa.StudentAttendanceID DESC
        ) AS RowNo
    FROM attendance.AttendanceSession ats
    INNER JOIN attendance.StudentAttendance sa ON sa.AttendanceSessionID = ats.AttendanceSessionID
    INNER JOIN core.Student s ON s.StudentID = sa.StudentID
    WHERE ats.AttendanceDate >= @StartDate
      AND ats.AttendanceDate <= @EndDate
      AND s.IsDeactivated = 0
      AND ISNULL(s.Status, N'Active') = N'Active'
      AND (@CampusId = 0 OR s.CurrentCampusID = @CampusId)
      AND (@IsSuperAdmin = 1 OR EXISTS (
            SELECT 1 FROM security.UserCampusAccess access
            WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
),
StatusTotals AS (
    SELECT CampusId, GradeLevelId, SectionId, Status, COUNT(1) AS StatusCount
    FROM LatestStatusPerStudentDay
    WHERE RowNo = 1
    GROUP BY CampusId, GradeLevelId, SectionId, Status
)
SELECT
    active.CampusId,
    active.CampusName,
    active.GradeLevelId,
    active.GradeName,
    active.SectionId,
    active.SectionName,
    CONVERT(int, active.ActiveStudents) AS ActiveStudents,
    totals.Status,
    ISNULL(totals.StatusCount, 0) AS StatusCount
FROM ActiveSections active
LEFT JOIN StatusTotals totals
    ON totals.CampusId = active.CampusId
   AND totals.GradeLevelId = active.GradeLevelId
   AND totals.SectionId = active.SectionId
ORDER BY active.CampusName, active.GradeName, active.SectionName, totals.Status;
""",
            new
            {
                CampusId = campusId,
                StartDate = startDate.ToDateTime(TimeOnly.MinValue),
                EndDate = endDate.ToDateTime(TimeOnly.MinValue),
                UserId = userId,
                IsSuperAdmin = isSuperAdmin
            },
            cancellationToken).ConfigureAwait(false)).ToArray();

        // Active configured types become columns even when no record in the range uses them, so
        // the column set does not shrink with the data.
        var configuredStatusTypes = (await GetAbsenceTypesAsync(cancellationToken).ConfigureAwait(false))
            .Where(type => type.IsActive)
            .Select(type => type.AbsenceTypeName);

        // Distinct keeps the first spelling seen, so the constants and configured names win over
        // data values differing only in case. Present comes first and the rest sort
        // case-insensitively. Example: configured Absent, Sick, Casual plus a recorded "late"
        // yields Present, Absent, Casual, late, Sick. A recorded status of an inactive type still
        // gets a column.
        var statusColumns = new[] { PresentStatus, AbsentStatus }
            .Concat(configuredStatusTypes)
            .Concat(records.Where(record => !string.IsNullOrWhiteSpace(record.Status)).Select(record => record.Status))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(status => status.Equals(PresentStatus, StringComparison.OrdinalIgnoreCase) ? 0 : 1)
            .ThenBy(status => status, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        // ActiveStudents is in the key, but it is a single value per section, so each section
        // forms exactly one group.
        var rows = records
            .GroupBy(record => new { record.CampusId, record.CampusName, record.GradeLevelId, record.GradeName, record.SectionId, record.SectionName, record.ActiveStudents })
            .Select(group =>
            {
                // The null-status row of an unmarked section is skipped, leaving empty counts.
                // Statuses differing only by case are summed into one entry, whatever the database
                // collation grouped.
                var counts = group
                    .Where(record => !string.IsNullOrWhiteSpace(record.Status))
                    .GroupBy(record => record.Status, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(statusGroup => statusGroup.Key, statusGroup => statusGroup.Sum(record => record.StatusCount), StringComparer.OrdinalIgnoreCase);

                // The total is the sum over all statuses, every one of which also has a column.
                // GetValueOrDefault puts 0 in columns the section never used.
                return new AttendanceCrosstabRowResponse(
                    group.Key.CampusId,
                    group.Key.CampusName,
                    group.Key.GradeLevelId,
                    group.Key.GradeName,
                    group.Key.SectionId,
                    group.Key.SectionName,
                    group.Key.ActiveStudents,
                    counts.Values.Sum(),
                    statusColumns.Select(status => new AttendanceCrosstabStatusResponse(status, counts.GetValueOrDefault(status))).ToArray());
            })
            .ToArray();

        return new AttendanceCrosstabResponse(startDate, endDate, statusColumns, rows);
    }

    /// <summary>
    /// Read-only, so the load runs without a transaction.
    /// </summary>
    public async Task<IReadOnlyCollection<AbsenceTypeResponse>> GetAbsenceTypesAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return await LoadAbsenceTypesAsync(connection, transaction: null, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Works as an upsert by name: the trimmed name is compared case-insensitively with stored
    /// names. The load, change and MERGE all run in one transaction, and the whole list is written
    /// back.
    /// </summary>
    public async Task<AbsenceTypeResponse> CreateAbsenceTypeAsync(CreateAbsenceTypeRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        var absenceTypes = (await LoadAbsenceTypesAsync(connection, transaction, cancellationToken).ConfigureAwait(false)).ToList();
        var existing = absenceTypes.FirstOrDefault(type => type.AbsenceTypeName.Equals(request.AbsenceTypeName.Trim(), StringComparison.OrdinalIgnoreCase));
        if (existing is not null)
        {
            // Only the matching item's IsActive changes; its id and stored spelling stay as they
            // were.
            var updated = absenceTypes.Select(type => type.AbsenceTypeId == existing.AbsenceTypeId
                ? existing with { IsActive = request.IsActive }
                : type).ToArray();
            await SaveAbsenceTypesAsync(connection, transaction, updated, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return existing with { IsActive = request.IsActive };
        }

        // A new type takes the highest id plus one: with ids 1 to 5 stored, it gets 6. Its name is
        // stored trimmed.
        var created = new AbsenceTypeResponse(absenceTypes.Count == 0 ? 1 : absenceTypes.Max(type => type.AbsenceTypeId) + 1, request.AbsenceTypeName.Trim(), request.IsActive);
        absenceTypes.Add(created);
        // The saved list includes Absent even when the load only appended it in memory, so the
        // first save persists it.
        await SaveAbsenceTypesAsync(connection, transaction, absenceTypes, cancellationToken).ConfigureAwait(false);
        transaction.Commit();
        return created;
    }

    /// <summary>
    /// Lists every non-deactivated student currently in the section and visible to the user. Each
    /// student's status comes from the latest matching section session, or Present when there is no
    /// session or no row in it. Grade is not part of the session match. Non-numeric or empty roll
    /// numbers convert to null and sort first. Numeric ones follow by value, so "2" comes before
    /// "10", with ties broken by text, then id.
    /// </summary>
    public async Task<SectionAttendanceResponse> GetSectionAttendanceAsync(long campusId, long gradeLevelId, long sectionId, DateOnly attendanceDate, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var rows = (await connection.QueryAsync<SectionAttendanceStudentRow>(new CommandDefinition("""
DECLARE @SessionRemarks nvarchar(50) = CONCAT(N'SECTION:', @SectionId);
DECLARE @AttendanceDateOnly date = @AttendanceDate;

WITH TargetSession AS (
    SELECT TOP (1) AttendanceSessionID
    FROM attendance.AttendanceSession
    WHERE CampusID = @CampusId
      AND AttendanceDate = @AttendanceDateOnly
      AND AttendanceType = @AttendanceType
      AND Remarks = @SessionRemarks
    ORDER BY AttendanceSessionID DESC
)
SELECT s.StudentID AS StudentId,
       s.StudentCode,
       CONCAT(ISNULL(p.FirstName, N''), CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StudentName,
       s.RollNumberCurrent AS RollNumber,
       ISNULL(sa.Status, N'Present') AS Status,
       sec.SectionName
FROM core.Student s
INNER JOIN core.Person p ON p.PersonID = s.PersonID
INNER JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
LEFT JOIN attendance.StudentAttendance sa ON sa.StudentID = s.StudentID
    AND sa.AttendanceSessionID = (SELECT AttendanceSessionID FROM TargetSession)
WHERE s.CurrentCampusID = @CampusId
  AND s.CurrentGradeLevelID = @GradeLevelId
  AND s.CurrentSectionID = @SectionId
  AND s.IsDeactivated = 0
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = s.CurrentCampusID AND access.IsActive = 1))
ORDER BY TRY_CONVERT(int, NULLIF(s.RollNumberCurrent, N'')), s.RollNumberCurrent, s.StudentID;
""",
            new
            {
                CampusId = campusId,
                GradeLevelId = gradeLevelId,
                SectionId = sectionId,
                AttendanceDate = attendanceDate.ToDateTime(TimeOnly.MinValue),
                AttendanceType = SectionAttendanceType,
                UserId = userId,
                IsSuperAdmin = isSuperAdmin
            },
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

        // With no students returned, the name falls back to the id, e.g. "Section 7".
        var sectionName = rows.FirstOrDefault()?.SectionName ?? $"Section {sectionId}";
        var students = rows.Select(row => new SectionAttendanceStudentResponse(row.StudentId, row.StudentCode, row.StudentName, row.RollNumber, row.Status)).ToArray();

        return new SectionAttendanceResponse(campusId, gradeLevelId, sectionId, sectionName, attendanceDate, students);
    }

    /// <summary>
    /// Validates the students, finds or creates the day's section session, deletes the submitted
    /// students' existing rows, then inserts one row each. Students left out of the request keep
    /// their earlier rows in that session.
    /// </summary>
    public async Task<SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(SaveSectionAttendanceRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        var submittedStudentIds = request.Students.Select(student => student.StudentId).Distinct().ToArray();
        // Checked inside the transaction: any submitted id that is not active and currently in
        // exactly this campus, grade and section rejects the whole request before anything is
        // written.
        var validStudentIds = (await connection.QueryAsync<long>(new CommandDefinition("""
SELECT StudentID
FROM core.Student
WHERE StudentID IN @StudentIds
  AND CurrentCampusID = @CampusId
  AND CurrentGradeLevelID = @GradeLevelId
  AND CurrentSectionID = @SectionId
  AND IsDeactivated = 0;
""",
            new
            {
                StudentIds = submittedStudentIds,
                CampusId = request.CampusId,
                GradeLevelId = request.GradeLevelId,
                SectionId = request.SectionId
            },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToHashSet();
        var invalidStudentIds = submittedStudentIds.Where(studentId => !validStudentIds.Contains(studentId)).ToArray();
        if (invalidStudentIds.Length > 0)
        {
            throw new ArgumentException($"Invalid or stale student selection for this section: {string.Join(", ", invalidStudentIds)}.", nameof(request));
        }

        var attendanceDate = request.AttendanceDate.ToDateTime(TimeOnly.MinValue);
        // Must match the CONCAT(N'SECTION:', @SectionId) in GetSectionAttendanceAsync, or saved
        // marks would not be found when the register is read.
        var sessionRemarks = $"SECTION:{request.SectionId}";
        // The latest matching session is reused, so repeated saves for the same section and day
        // write into one session instead of adding sessions.
        var sessionId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
SELECT TOP (1) AttendanceSessionID
FROM attendance.AttendanceSession
WHERE CampusID = @CampusId
  AND AttendanceDate = @AttendanceDate
  AND AttendanceType = @AttendanceType
  AND Remarks = @Remarks
ORDER BY AttendanceSessionID DESC;
""",
            new { CampusId = request.CampusId, AttendanceDate = attendanceDate, AttendanceType = SectionAttendanceType, Remarks = sessionRemarks },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // A session is inserted only when none was found; OUTPUT returns its new id.
        sessionId ??= await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO attendance.AttendanceSession (CampusID, AttendanceDate, AttendanceType, Remarks)
OUTPUT INSERTED.AttendanceSessionID
VALUES (@CampusId, @AttendanceDate, @AttendanceType, @Remarks);
""",
            new { CampusId = request.CampusId, AttendanceDate = attendanceDate, AttendanceType = SectionAttendanceType, Remarks = sessionRemarks },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Deleting before inserting turns the save into a replace for the submitted students.
        await connection.ExecuteAsync(new CommandDefinition("""
DELETE FROM attendance.StudentAttendance
WHERE AttendanceSessionID = @AttendanceSessionId
  AND StudentID IN @StudentIds;
""",
            new { AttendanceSessionId = sessionId.Value, StudentIds = request.Students.Select(student => student.StudentId).Distinct().ToArray() },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Duplicate entries collapse to the last one: student 42 sent as Absent and then Present
        // is stored only as Present.
        foreach (var student in request.Students.GroupBy(student => student.StudentId).Select(group => group.Last()))
        {
            // The status is stored trimmed, and a blank source method is stored as "Manual".
            await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO attendance.StudentAttendance (AttendanceSessionID, StudentID, Status, SourceMethod)
VALUES (@AttendanceSessionId, @StudentId, @Status, @SourceMethod);
""",
                new
                {
                    AttendanceSessionId = sessionId.Value,
                    student.StudentId,
                    Status = student.Status.Trim(),
                    SourceMethod = string.IsNullOrWhiteSpace(request.SourceMethod) ? "Manual" : request.SourceMethod.Trim()
                },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        // Nothing is committed until every insert succeeds; an exception before this point leaves
        // the transaction uncommitted, and disposing it rolls the work back.
        transaction.Commit();
        // The reported count is the number of request entries, counted before duplicates were
        // collapsed.
        return new SaveSectionAttendanceResponse(request.SectionId, request.AttendanceDate, request.Students.Count, $"Attendance saved for {request.Students.Count} student(s).");
    }

    /// <summary>
    /// Each call inserts a new 'Student' session whose remark is the source method, then inserts
    /// one attendance row in it. A campus given in the request is used without a lookup. Otherwise
    /// the campus comes from the student row, and an unknown student throws before any insert.
    /// </summary>
    public async Task<AttendanceResultResponse> MarkStudentAttendanceAsync(MarkAttendanceRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        var student = request.CampusId.HasValue
            ? new StudentContext(request.StudentId, request.CampusId.Value, request.SectionId)
            : await connection.QuerySingleOrDefaultAsync<StudentContext>(new CommandDefinition("""
SELECT StudentID, CurrentCampusID AS CampusId, CurrentSectionID AS SectionId
FROM core.Student
WHERE StudentID = @StudentId;
""",
                        new { request.StudentId },
                        transaction,
                        cancellationToken: cancellationToken)).ConfigureAwait(false)
                    ?? throw new InvalidOperationException($"Student {request.StudentId} was not found.");

        // Earlier marks for the same day stay stored; the dashboard and crosstab count the one
        // from the highest session id as that day's status.
        var sessionId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO attendance.AttendanceSession (CampusID, AttendanceDate, AttendanceType, Remarks)
OUTPUT INSERTED.AttendanceSessionID
VALUES (@CampusId, @AttendanceDate, N'Student', @Remarks);
""",
            new { student.CampusId, AttendanceDate = request.AttendanceDate.ToDateTime(TimeOnly.MinValue), Remarks = request.SourceMethod },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The status and source method are stored exactly as given, without the trimming or
        // default that the section save applies.
        await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO attendance.StudentAttendance (AttendanceSessionID, StudentID, Status, SourceMethod)
VALUES (@AttendanceSessionId, @StudentId, @Status, @SourceMethod);
""",
            new { AttendanceSessionId = sessionId, request.StudentId, request.Status, request.SourceMethod },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        transaction.Commit();
        return new AttendanceResultResponse(request.StudentId, request.AttendanceDate, request.Status, $"Attendance recorded in session {sessionId}.");
    }

    /// <summary>
    /// Reads the newest matching setting row by SettingID. A missing or blank value, or JSON that
    /// deserializes to null, falls back to the defaults. Deserialization uses default options, so
    /// property names must match Id, Name and IsActive exactly, as SaveAbsenceTypesAsync writes
    /// them. The result is sorted by name with the default string comparer.
    /// </summary>
    private async Task<IReadOnlyCollection<AbsenceTypeResponse>> LoadAbsenceTypesAsync(System.Data.IDbConnection connection, IDbTransaction? transaction, CancellationToken cancellationToken)
    {
        var json = await connection.QuerySingleOrDefaultAsync<string?>(new CommandDefinition("""
SELECT TOP (1) SettingValue
FROM admin.SystemSetting
WHERE SettingKey = @SettingKey
  AND Scope = @Scope
  AND CampusID IS NULL
ORDER BY SettingID DESC;
""",
            new { SettingKey = AbsenceTypeSettingKey, Scope = GlobalScope },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        var stored = string.IsNullOrWhiteSpace(json)
            ? DefaultAbsenceTypes()
            : JsonSerializer.Deserialize<List<AbsenceTypeSettingItem>>(json) ?? DefaultAbsenceTypes();

        // Absent is guaranteed in the list: stored Sick (1) and Casual (3) without Absent gain
        // Absent with id 4, active.
        if (!stored.Any(item => item.Name.Equals(AbsentStatus, StringComparison.OrdinalIgnoreCase)))
        {
            stored.Add(new AbsenceTypeSettingItem(stored.Count == 0 ? 1 : stored.Max(item => item.Id) + 1, AbsentStatus, true));
        }

        return stored.Select(item => new AbsenceTypeResponse(item.Id, item.Name, item.IsActive)).OrderBy(item => item.AbsenceTypeName).ToArray();
    }

    /// <summary>
    /// Writes the whole list as one JSON value, marked Json and not encrypted. MERGE updates the
    /// row matching key, Global scope and a null campus, or inserts one when none exists. The
    /// caller's transaction is required, so the save commits or rolls back with the caller's other
    /// steps.
    /// </summary>
    private async Task SaveAbsenceTypesAsync(System.Data.IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<AbsenceTypeResponse> absenceTypes, CancellationToken cancellationToken)
    {
        var values = JsonSerializer.Serialize(absenceTypes.Select(type => new AbsenceTypeSettingItem(type.AbsenceTypeId, type.AbsenceTypeName, type.IsActive)).ToArray());
        await connection.ExecuteAsync(new CommandDefinition("""
MERGE admin.SystemSetting AS target
USING (SELECT @SettingKey AS SettingKey, @Scope AS Scope) AS source
ON target.SettingKey = source.SettingKey AND target.Scope = source.Scope AND target.CampusID IS NULL
WHEN MATCHED THEN
    UPDATE SET SettingValue = @SettingValue, ValueType = N'Json', IsEncrypted = 0
WHEN NOT MATCHED THEN
    INSERT (SettingKey, SettingValue, ValueType, Scope, CampusID, IsEncrypted)
    VALUES (@SettingKey, @SettingValue, N'Json', @Scope, NULL, 0);
""",
            new { SettingKey = AbsenceTypeSettingKey, Scope = GlobalScope, SettingValue = values },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Defaults carry ids 1 to 5, all active. A new list is built on each call, so the load can
    /// append to it safely.
    /// </summary>
    private static List<AbsenceTypeSettingItem> DefaultAbsenceTypes() => new()
    {
        new AbsenceTypeSettingItem(1, AbsentStatus, true),
        new AbsenceTypeSettingItem(2, "Sick", true),
        new AbsenceTypeSettingItem(3, "Casual", true),
        new AbsenceTypeSettingItem(4, "Work", true),
        new AbsenceTypeSettingItem(5, "Other", true)
    };

    /// <summary>
    /// Filled either from the request or from the student lookup, whose StudentID column Dapper
    /// maps to the StudentID parameter.
    /// </summary>
    private sealed record StudentContext(long StudentID, long CampusId, long? SectionId);
    private sealed record SectionAttendanceStudentRow(long StudentId, string StudentCode, string StudentName, string RollNumber, string Status, string SectionName);
    /// <summary>
    /// The dates arrive as DateTime and are turned back into DateOnly when the dashboard response
    /// is built.
    /// </summary>
    private sealed record AttendancePeriodSummaryRow(string PeriodKey, DateTime StartDate, DateTime EndDate, int ActiveStudents, int Present, int SickLeave, int WorkLeave, int CasualOrOtherAbsent);
    /// <summary>
    /// Status is null and StatusCount 0 for a section with no marks in the range.
    /// </summary>
    private sealed record AttendanceCrosstabRecord(long CampusId, string CampusName, long GradeLevelId, string GradeName, long SectionId, string SectionName, int ActiveStudents, string Status, int StatusCount);
    /// <summary>
    /// Shape of each element in the stored JSON array.
    /// </summary>
    private sealed record AbsenceTypeSettingItem(long Id, string Name, bool IsActive);
}
