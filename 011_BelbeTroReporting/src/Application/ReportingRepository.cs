/*
 * Builds the reporting and dashboard read models straight from SQL, one Dapper multi-result batch
 * per method. Each method opens a connection from the base class, sends one batch with the user id
 * (and, for the summary and management views, a super-admin flag), then reads the result sets
 * strictly in the order the batch emits them and assembles a response record. Campus-scoped
 * figures follow one rule throughout: a super admin sees every row, anyone else sees only rows
 * whose campus has an active UserCampusAccess entry for the user. The student and teacher
 * dashboards resolve the caller's own class inside the SQL and return null when the user has no
 * matching person record.
 */
using Dapper;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.Reporting.Contracts;

namespace BelbeTro.Reporting.Application;

/// <summary>
/// The connection factory from the primary constructor goes only to the base class, which supplies
/// OpenConnectionAsync to every method below.
/// </summary>
public sealed class ReportingRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IReportingRepository
{
    /// <summary>
    /// Sends seven single-value statements and maps them by position, so the SQL statements and the
    /// seven ReadSingleAsync calls must stay in the same order and agree in type: counts as int,
    /// money as decimal. Unlike the management dashboard, these counts apply no IsActive or
    /// IsDeactivated filter, and the attendance count covers every date.
    /// </summary>
    public async Task<ReportingSummaryResponse> GetSummaryAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // The connection is disposed when the method returns, after the grid that reads from it
        // has been disposed.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Every statement returns exactly one row, because COUNT and SUM without GROUP BY always
        // do. COALESCE turns the NULL that SUM returns over no invoices or expenses into 0, so
        // ReadSingleAsync<decimal> never receives a NULL. A parent is counted when at least one
        // active ParentStudent link points to a student whose current campus the user can access.
        const string sql = """
SELECT COUNT(*) FROM core.Student s
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=s.CurrentCampusID AND a.IsActive=1);
SELECT COUNT(*) FROM core.Parent pr
WHERE @IsSuperAdmin = 1 OR EXISTS (
  SELECT 1 FROM core.ParentStudent ps
  INNER JOIN core.Student s ON s.StudentID=ps.StudentID
  INNER JOIN security.UserCampusAccess a ON a.UserID=@UserId AND a.CampusID=s.CurrentCampusID AND a.IsActive=1
  WHERE ps.ParentID=pr.ParentID AND ps.IsActive=1);
SELECT COUNT(*) FROM core.Staff st
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=st.CampusID AND a.IsActive=1);
SELECT COALESCE(SUM(fi.BalanceAmount), 0) FROM finance.FeeInvoice fi
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=fi.CampusID AND a.IsActive=1);
SELECT COALESCE(SUM(fi.PaidAmount), 0) FROM finance.FeeInvoice fi
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=fi.CampusID AND a.IsActive=1);
SELECT COALESCE(SUM(ex.Amount), 0) FROM finance.ExpenseTransaction ex
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=ex.CampusID AND a.IsActive=1);
SELECT COUNT(*) FROM attendance.StudentAttendance sa
INNER JOIN attendance.AttendanceSession sess ON sess.AttendanceSessionID=sa.AttendanceSessionID
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=sess.CampusID AND a.IsActive=1);
""";
        // The bool is sent as a SQL bit, so "@IsSuperAdmin = 1" holds only for super admins.
        // NoCache keeps Dapper from storing this query in its internal query cache.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(
            sql,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken,
            flags: CommandFlags.NoCache)).ConfigureAwait(false);

        // Arguments are read in result-set order: students, parents, staff, outstanding balance,
        // paid amount, expenses, attendance rows. Reordering either the SQL or these reads
        // silently shifts values between fields of the same type.
        return new ReportingSummaryResponse(
            await grid.ReadSingleAsync<int>().ConfigureAwait(false),
            await grid.ReadSingleAsync<int>().ConfigureAwait(false),
            await grid.ReadSingleAsync<int>().ConfigureAwait(false),
            await grid.ReadSingleAsync<decimal>().ConfigureAwait(false),
            await grid.ReadSingleAsync<decimal>().ConfigureAwait(false),
            await grid.ReadSingleAsync<decimal>().ConfigureAwait(false),
            await grid.ReadSingleAsync<int>().ConfigureAwait(false));
    }


    /// <summary>
    /// Returns two single-row blocks (setup counts and totals) followed by three label/value
    /// breakdowns. All of them come from one round trip and use the same campus-access rule as
    /// GetSummaryAsync.
    /// </summary>
    public async Task<ManagementDashboardResponse> GetManagementDashboardAsync(
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // Disposed only after the grid below, whose using declaration comes later, so every read
        // finishes on an open connection.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // In the setup row, only campuses, sections and warehouses are filtered by campus access;
        // academic years, grade levels, subjects, categories and suppliers are global counts.
        // Admissions are scoped by the requested campus. Attendance covers only sessions dated
        // today by the UTC date. The grade breakdown groups by SortOrder as well as GradeName, so
        // it can be ordered by SortOrder, and two grades sharing a name but not a sort order
        // appear as separate slices.
        const string sql = """
SELECT
    (SELECT COUNT(*) FROM core.Campus c WHERE c.IsActive = 1 AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=c.CampusID AND a.IsActive=1))) AS Campuses,
    (SELECT COUNT(*) FROM core.AcademicYear) AS AcademicYears,
    (SELECT COUNT(*) FROM core.GradeLevel WHERE IsActive = 1) AS GradeLevels,
    (SELECT COUNT(*) FROM core.Section sec WHERE sec.IsActive = 1 AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=sec.CampusID AND a.IsActive=1))) AS Sections,
    (SELECT COUNT(*) FROM academic.Subject WHERE IsActive = 1) AS Subjects,
    (SELECT COUNT(*) FROM inventory.Category WHERE IsActive = 1) AS Categories,
    (SELECT COUNT(*) FROM inventory.Supplier WHERE IsActive = 1) AS Suppliers,
    (SELECT COUNT(*) FROM inventory.Warehouse w WHERE w.IsActive = 1 AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=w.CampusID AND a.IsActive=1))) AS Warehouses;

SELECT
    (SELECT COUNT(*) FROM core.Student s WHERE s.IsDeactivated = 0 AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=s.CurrentCampusID AND a.IsActive=1))) AS Students,
    (SELECT COUNT(*) FROM core.Parent pr WHERE pr.IsActive = 1 AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM core.ParentStudent ps INNER JOIN core.Student s ON s.StudentID=ps.StudentID
        INNER JOIN security.UserCampusAccess a ON a.UserID=@UserId AND a.CampusID=s.CurrentCampusID AND a.IsActive=1
        WHERE ps.ParentID=pr.ParentID AND ps.IsActive=1))) AS Parents,
    (SELECT COUNT(*) FROM core.Staff st WHERE st.IsActive = 1 AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=st.CampusID AND a.IsActive=1))) AS Staff,
    (SELECT COALESCE(SUM(fi.BalanceAmount), 0) FROM finance.FeeInvoice fi WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=fi.CampusID AND a.IsActive=1)) AS OutstandingFees,
    (SELECT COALESCE(SUM(fi.PaidAmount), 0) FROM finance.FeeInvoice fi WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=fi.CampusID AND a.IsActive=1)) AS PaidFees,
    (SELECT COALESCE(SUM(ex.Amount), 0) FROM finance.ExpenseTransaction ex WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=ex.CampusID AND a.IsActive=1)) AS Expenses;

SELECT AdmissionStatus AS Label, COUNT(*) AS Value
FROM core.AdmissionRequest ar
WHERE @IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=ar.DesiredCampusID AND a.IsActive=1)
GROUP BY AdmissionStatus
ORDER BY COUNT(*) DESC;

SELECT studentAttendance.Status AS Label, COUNT(*) AS Value
FROM attendance.StudentAttendance studentAttendance
INNER JOIN attendance.AttendanceSession attendanceSession
    ON attendanceSession.AttendanceSessionID = studentAttendance.AttendanceSessionID
WHERE attendanceSession.AttendanceDate = CAST(SYSUTCDATETIME() AS date)
  AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=attendanceSession.CampusID AND a.IsActive=1))
GROUP BY studentAttendance.Status
ORDER BY COUNT(*) DESC;

SELECT grade.GradeName AS Label, COUNT(*) AS Value
FROM core.StudentEnrollment enrollment
INNER JOIN core.GradeLevel grade ON grade.GradeLevelID = enrollment.GradeLevelID
WHERE enrollment.Status = N'Active'
  AND (@IsSuperAdmin = 1 OR EXISTS (SELECT 1 FROM security.UserCampusAccess a WHERE a.UserID=@UserId AND a.CampusID=enrollment.CampusID AND a.IsActive=1))
GROUP BY grade.GradeName, grade.SortOrder
ORDER BY grade.SortOrder;
""";
        // Same parameters as the summary. The batch yields exactly five result sets, read in order
        // below.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(
            sql,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken,
            flags: CommandFlags.NoCache)).ConfigureAwait(false);
        // The column aliases of the first SELECT (Campuses through Warehouses) must match the
        // response record's constructor parameters, because Dapper fills the record through that
        // constructor.
        var setup = await grid.ReadSingleAsync<ManagementSetupSummaryResponse>().ConfigureAwait(false);
        // ManagementTotalsRow exists only to receive the second row. Its values are spread into
        // the response rather than nested in it.
        var totals = await grid.ReadSingleAsync<ManagementTotalsRow>().ConfigureAwait(false);
        // Admission slices come ordered by count, largest first. An empty table gives an empty
        // array, not null.
        var admissions = (await grid.ReadAsync<ManagementMetricSliceResponse>().ConfigureAwait(false)).ToArray();
        // When no attendance has been recorded for today's UTC date, this array is empty.
        var attendance = (await grid.ReadAsync<ManagementMetricSliceResponse>().ConfigureAwait(false)).ToArray();
        // Only enrollments with Status 'Active' are counted, listed in the grade's SortOrder.
        var byGrade = (await grid.ReadAsync<ManagementMetricSliceResponse>().ConfigureAwait(false)).ToArray();

        // Positional construction: the argument order must follow the ManagementDashboardResponse
        // parameter list.
        return new ManagementDashboardResponse(
            setup,
            totals.Students,
            totals.Parents,
            totals.Staff,
            totals.OutstandingFees,
            totals.PaidFees,
            totals.Expenses,
            admissions,
            attendance,
            byGrade);
    }

    /// <summary>
    /// Private shape for the totals row. Its parameter names match the SQL aliases Students,
    /// Parents, Staff, OutstandingFees, PaidFees and Expenses.
    /// </summary>
    private sealed record ManagementTotalsRow(
        int Students,
        int Parents,
        int Staff,
        decimal OutstandingFees,
        decimal PaidFees,
        decimal Expenses);

    /// <summary>
    /// Resolves the caller's student record first. If the user has no non-deactivated student
    /// linked through PersonID, the header query finds nothing and the method returns null without
    /// reading the later result sets.
    /// </summary>
    public async Task<StudentDashboardResponse?> GetStudentDashboardAsync(long userId, CancellationToken cancellationToken)
    {
        // One connection carries the whole batch; the T-SQL variables declared in it exist only
        // for this batch.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The assignment SELECT produces no result set, so the header is the first set read. The
        // ranking CTE ranks every report card before the outer WHERE picks this student, so
        // positions are measured against classmates. For example, percentages 92, 88, 88 and 80
        // give dense ranks 1, 2, 2 and 3; filtering inside the CTE would leave the student ranked
        // 1 every time. OUTER APPLY with TOP(1) ordered by MinPercent DESC picks the highest grade
        // band containing the percentage when bands share a boundary. An assessment with no
        // OnlineAssessmentStudent rows is open to the whole class; otherwise only to the listed
        // students. The timetable query prefers a timetable specific to the student's section over
        // a grade-wide one, and the newest on ties. With none published, @TimetableId stays NULL
        // and no slots return.
        const string sql = """
DECLARE @StudentId bigint,@CampusId bigint,@GradeId bigint,@SectionId bigint;
SELECT @StudentId=student.StudentID,@CampusId=student.CurrentCampusID,@GradeId=student.CurrentGradeLevelID,@SectionId=student.CurrentSectionID
FROM security.AppUser appUser JOIN core.Student student ON student.PersonID=appUser.PersonID AND student.IsDeactivated=0
WHERE appUser.UserID=@UserId;

SELECT student.StudentID StudentId,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',person.LastName))) StudentName,student.StudentCode,
             student.RollNumberCurrent RollNumber,campus.CampusName,grade.GradeName,section.SectionName,
             CAST(COALESCE((SELECT SUM(entry.DebitAmount-entry.CreditAmount) FROM finance.StudentLedgerEntry entry WHERE entry.StudentID=student.StudentID),0) AS decimal(18,2)) FeeBalance,
             (SELECT COUNT(*) FROM content.NoticeboardPost notice
                WHERE notice.IsPublished=1 AND (notice.PublishStart IS NULL OR notice.PublishStart<=SYSUTCDATETIME()) AND (notice.PublishEnd IS NULL OR notice.PublishEnd>=SYSUTCDATETIME())
                    AND (notice.CampusID IS NULL OR notice.CampusID=student.CurrentCampusID) AND (notice.GradeLevelID IS NULL OR notice.GradeLevelID=student.CurrentGradeLevelID)
                    AND (notice.SectionID IS NULL OR notice.SectionID=student.CurrentSectionID)
                    AND (notice.RecipientGroupID IS NULL OR EXISTS(SELECT 1 FROM communication.RecipientGroupMember member WHERE member.RecipientGroupID=notice.RecipientGroupID AND member.StudentID=student.StudentID))
                    AND NOT EXISTS(SELECT 1 FROM content.NoticeboardPostView viewRow WHERE viewRow.NoticeID=notice.NoticeID AND viewRow.UserID=@UserId)) UnreadNotices,
             CAST((SELECT AVG(CAST(scale.GradePoint AS decimal(9,2))) FROM academic.ReportCard card
                         JOIN academic.ExamTerm term ON term.ExamTermID=card.ExamTermID
                         OUTER APPLY(SELECT TOP(1) gradeScale.GradePoint FROM academic.ExamGradeScale gradeScale WHERE gradeScale.GradeSchemeID=term.GradeSchemeID AND card.Percentage BETWEEN gradeScale.MinPercent AND gradeScale.MaxPercent ORDER BY gradeScale.MinPercent DESC) scale
                         WHERE card.StudentID=student.StudentID AND scale.GradePoint IS NOT NULL) AS decimal(5,2)) CumulativeGpa
FROM core.Student student JOIN core.Person person ON person.PersonID=student.PersonID
JOIN core.Campus campus ON campus.CampusID=student.CurrentCampusID JOIN core.GradeLevel grade ON grade.GradeLevelID=student.CurrentGradeLevelID
LEFT JOIN core.Section section ON section.SectionID=student.CurrentSectionID WHERE student.StudentID=@StudentId;

;WITH RankedCards AS (
 SELECT card.StudentID,term.TermName,term.StartDate,card.Percentage,card.GradeName Grade,ISNULL(card.AttendancePercent,0) AttendancePercentage,
                CAST(DENSE_RANK() OVER(PARTITION BY card.ExamTermID,card.CampusID,card.GradeLevelID ORDER BY card.Percentage DESC) AS int) ClassPosition,
                CAST(DENSE_RANK() OVER(PARTITION BY card.ExamTermID,card.CampusID,card.GradeLevelID,card.SectionID ORDER BY card.Percentage DESC) AS int) SectionPosition,
                CAST(scale.GradePoint AS decimal(5,2)) GradePoint
 FROM academic.ReportCard card JOIN academic.ExamTerm term ON term.ExamTermID=card.ExamTermID
 OUTER APPLY(SELECT TOP(1) gradeScale.GradePoint FROM academic.ExamGradeScale gradeScale WHERE gradeScale.GradeSchemeID=term.GradeSchemeID AND card.Percentage BETWEEN gradeScale.MinPercent AND gradeScale.MaxPercent ORDER BY gradeScale.MinPercent DESC) scale
)
SELECT TOP(5) TermName,Percentage,Grade,GradePoint,ClassPosition,SectionPosition,AttendancePercentage FROM RankedCards WHERE StudentID=@StudentId ORDER BY StartDate DESC;

SELECT TOP(6) homework.HomeworkID AssignmentId,homework.Title,subject.SubjectName,homework.DueDate,CAST(IIF(homework.AssetID IS NULL,0,1) AS bit) HasDocument
FROM academic.HomeworkAssignment homework LEFT JOIN academic.Subject subject ON subject.SubjectID=homework.SubjectID
WHERE homework.IsPublished=1 AND homework.CampusID=@CampusId AND homework.GradeLevelID=@GradeId AND (homework.SectionID IS NULL OR homework.SectionID=@SectionId)
    AND (homework.RecipientGroupID IS NULL OR EXISTS(SELECT 1 FROM communication.RecipientGroupMember member WHERE member.RecipientGroupID=homework.RecipientGroupID AND member.StudentID=@StudentId))
    AND (homework.DueDate IS NULL OR homework.DueDate>=CONVERT(date,SYSUTCDATETIME()))
ORDER BY CASE WHEN homework.DueDate IS NULL THEN 1 ELSE 0 END,homework.DueDate,homework.HomeworkID DESC;

SELECT TOP(6) assessment.OnlineAssessmentID AssessmentId,assessment.Title,subject.SubjectName,assessment.AvailableUntil,
             (SELECT COUNT(*) FROM academic.OnlineAssessmentQuestion question WHERE question.OnlineAssessmentID=assessment.OnlineAssessmentID AND question.IsActive=1) QuestionCount,
             CAST(COALESCE((SELECT SUM(question.Marks) FROM academic.OnlineAssessmentQuestion question WHERE question.OnlineAssessmentID=assessment.OnlineAssessmentID AND question.IsActive=1),0) AS decimal(9,2)) MaximumMarks
FROM academic.OnlineAssessment assessment JOIN academic.Subject subject ON subject.SubjectID=assessment.SubjectID
WHERE assessment.Status=N'Published' AND assessment.CampusID=@CampusId AND assessment.GradeLevelID=@GradeId AND (assessment.SectionID IS NULL OR assessment.SectionID=@SectionId)
 AND (assessment.AvailableFrom IS NULL OR assessment.AvailableFrom<=SYSUTCDATETIME()) AND (assessment.AvailableUntil IS NULL OR assessment.AvailableUntil>=SYSUTCDATETIME())
 AND (NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent selected WHERE selected.OnlineAssessmentID=assessment.OnlineAssessmentID) OR EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent selected WHERE selected.OnlineAssessmentID=assessment.OnlineAssessmentID AND selected.StudentID=@StudentId))
ORDER BY CASE WHEN assessment.AvailableUntil IS NULL THEN 1 ELSE 0 END,assessment.AvailableUntil;

;WITH Events AS (
 SELECT N'Exam' EventType,exam.ExamName Title,CAST(exam.ExamDate AS datetime2) EventDate,CONCAT(subject.SubjectName,N' · ',CONVERT(nvarchar(5),exam.StartTime,108)) Detail,N'/exams' ActionUrl
 FROM academic.Exam exam LEFT JOIN academic.Subject subject ON subject.SubjectID=exam.SubjectID
 WHERE exam.CampusID=@CampusId AND exam.GradeLevelID=@GradeId AND (exam.SectionID IS NULL OR exam.SectionID=@SectionId) AND exam.ExamDate>=CONVERT(date,SYSUTCDATETIME()) AND exam.IsPublished=1
 UNION ALL
 SELECT N'Notice',notice.Title,COALESCE(notice.PublishStart,SYSUTCDATETIME()),LEFT(notice.Body,180),notice.ActionUrl
 FROM content.NoticeboardPost notice WHERE notice.IsPublished=1 AND notice.PublishStart>SYSUTCDATETIME()
    AND (notice.CampusID IS NULL OR notice.CampusID=@CampusId) AND (notice.GradeLevelID IS NULL OR notice.GradeLevelID=@GradeId) AND (notice.SectionID IS NULL OR notice.SectionID=@SectionId)
    AND (notice.RecipientGroupID IS NULL OR EXISTS(SELECT 1 FROM communication.RecipientGroupMember member WHERE member.RecipientGroupID=notice.RecipientGroupID AND member.StudentID=@StudentId))
)
SELECT TOP(6) EventType,Title,EventDate,Detail,ActionUrl FROM Events ORDER BY EventDate;

DECLARE @TimetableId bigint=(SELECT TOP(1) TimetableID FROM academic.Timetable WHERE CampusID=@CampusId AND GradeLevelID=@GradeId AND (SectionID=@SectionId OR SectionID IS NULL) AND IsPublished=1 ORDER BY CASE WHEN SectionID=@SectionId THEN 0 ELSE 1 END,TimetableID DESC);
SELECT CAST(slot.DayOfWeek AS int) DayOfWeek,slot.PeriodNumber,slot.StartTime,slot.EndTime,subject.SubjectName,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',person.LastName))) TeacherName,slot.RoomName
FROM academic.TimetableSlot slot LEFT JOIN academic.Subject subject ON subject.SubjectID=slot.SubjectID LEFT JOIN core.Staff staff ON staff.StaffID=slot.StaffID LEFT JOIN core.Person person ON person.PersonID=staff.PersonID
WHERE slot.TimetableID=@TimetableId ORDER BY slot.DayOfWeek,slot.PeriodNumber;
""";
        // Only UserId is passed; campus, grade, section and student ids are derived inside the
        // batch.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(sql,new{UserId=userId},cancellationToken:cancellationToken,flags:CommandFlags.NoCache)).ConfigureAwait(false);
        // ReadSingleOrDefaultAsync yields null for zero rows, the case where @StudentId stayed
        // NULL. It also yields null when the student's campus or grade row is missing, because
        // both are inner joins. FeeBalance is debits minus credits, so debits of 500 and credits
        // of 300 give 200. CumulativeGpa is NULL when no report card maps to a grade point.
        var student = await grid.ReadSingleOrDefaultAsync<StudentDashboardHeaderRow>().ConfigureAwait(false);
        // Returning here disposes the grid and connection with the remaining result sets unread,
        // which is why the header must stay the first result set.
        if (student is null) return null;
        // At most five term results, latest term start date first.
        var results = (await grid.ReadAsync<StudentDashboardResultResponse>().ConfigureAwait(false)).ToArray();
        var assignments = (await grid.ReadAsync<StudentDashboardAssignmentResponse>().ConfigureAwait(false)).ToArray();
        var assessments = (await grid.ReadAsync<StudentDashboardAssessmentResponse>().ConfigureAwait(false)).ToArray();
        var events = (await grid.ReadAsync<StudentDashboardEventResponse>().ConfigureAwait(false)).ToArray();
        var timetable = (await grid.ReadAsync<StudentDashboardTimetableResponse>().ConfigureAwait(false)).ToArray();
        // results.FirstOrDefault() is the most recent term, or null when the student has no report
        // cards. The full array is also passed on. The argument order must match the
        // StudentDashboardResponse constructor.
        return new StudentDashboardResponse(student.StudentId,student.StudentName,student.StudentCode,student.RollNumber,student.CampusName,student.GradeName,student.SectionName,student.FeeBalance,student.UnreadNotices,student.CumulativeGpa,results.FirstOrDefault(),results,assignments,assessments,events,timetable);
    }

    /// <summary>
    /// Receives the header row by constructor. CumulativeGpa is nullable because AVG over no rows
    /// returns NULL, while FeeBalance is COALESCEd to 0 in SQL.
    /// </summary>
    private sealed record StudentDashboardHeaderRow(long StudentId,string StudentName,string StudentCode,string RollNumber,string CampusName,string GradeName,string SectionName,decimal FeeBalance,int UnreadNotices,decimal? CumulativeGpa);

    /// <summary>
    /// Builds the homeroom teacher view. The caller must be an active staff member; otherwise the
    /// header query returns no row and the method returns null. A staff member without a current
    /// homeroom assignment still gets a header, but every class-scoped figure comes back as zero or
    /// empty.
    /// </summary>
    public async Task<TeacherDashboardResponse?> GetTeacherDashboardAsync(long userId, CancellationToken cancellationToken)
    {
        // The connection stays open until every result set below has been read.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // @Today is the UTC date and drives every today check. A NULL ToDate counts as open-ended.
        // Among current homeroom assignments, one in the current academic year wins, then the
        // highest AssignmentID. Today's attendance session is found by its Remarks text, so
        // section 14 matches 'SECTION:14'. With no session, the present, late and absent counts
        // are 0 and AttendanceRecorded is false. Any status other than Present or Late counts as
        // absent. An invoice's remainder is Total minus Discount minus Paid, for example 1000 −
        // 100 − 600 = 300. Only positive remainders count, so an overpaid invoice never offsets
        // another. The period filter counts days from an anchor literal that falls on a Sunday,
        // giving 0 on Sundays through 6 on Saturdays whatever the DATEFIRST setting. The outer
        // "+7)%7" keeps the result non-negative for dates before the anchor. Late students sort
        // numerically by roll number where it converts, and non-numeric roll numbers come first as
        // NULLs: '10', '2' and 'A1' sort as A1, 2, 10.
        const string sql = """
DECLARE @Today date=CONVERT(date,SYSUTCDATETIME()),@StaffId bigint,@CampusId bigint,@GradeId bigint,@SectionId bigint;
SELECT @StaffId=staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID AND staff.IsActive=1 WHERE appUser.UserID=@UserId;
SELECT TOP(1) @CampusId=assignment.CampusID,@GradeId=assignment.GradeLevelID,@SectionId=assignment.SectionID
FROM academic.ClassTeacherAssignment assignment INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID=assignment.AcademicYearID
WHERE assignment.StaffID=@StaffId AND assignment.IsHomeroomTeacher=1 AND @Today BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231')
ORDER BY academicYear.IsCurrent DESC,assignment.AssignmentID DESC;

DECLARE @AttendanceSessionId bigint=(SELECT TOP(1) session.AttendanceSessionID FROM attendance.AttendanceSession session
 WHERE session.CampusID=@CampusId AND session.AttendanceDate=@Today AND session.Remarks=CONCAT(N'SECTION:',@SectionId) ORDER BY session.AttendanceSessionID DESC);

SELECT staff.StaffID StaffId,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) TeacherName,staff.StaffCode,
 campus.CampusName,grade.GradeName,section.SectionName,
 (SELECT COUNT(*) FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=@CampusId AND student.CurrentGradeLevelID=@GradeId AND student.CurrentSectionID=@SectionId) ActiveStudents,
 (SELECT COUNT(*) FROM attendance.StudentAttendance row WHERE row.AttendanceSessionID=@AttendanceSessionId AND row.Status=N'Present') PresentToday,
 (SELECT COUNT(*) FROM attendance.StudentAttendance row WHERE row.AttendanceSessionID=@AttendanceSessionId AND row.Status=N'Late') LateToday,
 (SELECT COUNT(*) FROM attendance.StudentAttendance row WHERE row.AttendanceSessionID=@AttendanceSessionId AND row.Status NOT IN(N'Present',N'Late')) AbsentToday,
 CAST(IIF(@AttendanceSessionId IS NULL,0,1) AS bit) AttendanceRecorded,
 (SELECT COUNT(*) FROM communication.ParentTeacherMessage message INNER JOIN communication.ParentTeacherThread thread ON thread.ThreadID=message.ThreadID WHERE thread.TeacherStaffID=@StaffId AND message.SenderUserID<>@UserId AND message.SentAt>=DATEADD(hour,-24,SYSUTCDATETIME())) ParentMessagesLast24Hours,
 (SELECT COUNT(*) FROM academic.Exam exam INNER JOIN academic.ExamTerm term ON term.ExamTermID=exam.ExamTermID WHERE exam.IsPublished=1 AND exam.ExamDate<=@Today
     AND EXISTS(SELECT 1 FROM academic.SubjectTeacherAssignment assignment WHERE assignment.StaffID=@StaffId AND assignment.AcademicYearID=term.AcademicYearID AND assignment.CampusID=exam.CampusID AND assignment.GradeLevelID=exam.GradeLevelID AND (assignment.SectionID IS NULL OR assignment.SectionID=exam.SectionID) AND assignment.SubjectID=exam.SubjectID AND @Today BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231'))
     AND EXISTS(SELECT 1 FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=exam.CampusID AND student.CurrentGradeLevelID=exam.GradeLevelID AND (exam.SectionID IS NULL OR student.CurrentSectionID=exam.SectionID) AND NOT EXISTS(SELECT 1 FROM academic.ExamMark mark WHERE mark.ExamID=exam.ExamID AND mark.StudentID=student.StudentID AND mark.SubjectID=exam.SubjectID AND mark.TotalMarks IS NOT NULL))) PapersToMark,
 (SELECT COUNT(DISTINCT invoice.StudentID) FROM finance.FeeInvoice invoice WHERE invoice.CampusID=@CampusId AND invoice.GradeLevelID=@GradeId AND invoice.SectionID=@SectionId AND invoice.TotalAmount-invoice.DiscountAmount-invoice.PaidAmount>0) FeeDefaulters,
 CAST(COALESCE((SELECT SUM(invoice.TotalAmount-invoice.DiscountAmount-invoice.PaidAmount) FROM finance.FeeInvoice invoice WHERE invoice.CampusID=@CampusId AND invoice.GradeLevelID=@GradeId AND invoice.SectionID=@SectionId AND invoice.TotalAmount-invoice.DiscountAmount-invoice.PaidAmount>0),0) AS decimal(18,2)) OutstandingFees
FROM core.Staff staff INNER JOIN core.Person person ON person.PersonID=staff.PersonID
LEFT JOIN core.Campus campus ON campus.CampusID=COALESCE(@CampusId,staff.CampusID) LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=@GradeId LEFT JOIN core.Section section ON section.SectionID=@SectionId
WHERE staff.StaffID=@StaffId;

SELECT TOP(6) thread.ThreadID ThreadId,LTRIM(RTRIM(CONCAT(studentPerson.FirstName,N' ',ISNULL(studentPerson.LastName,N'')))) StudentName,
 subject.SubjectName,LTRIM(RTRIM(CONCAT(parentPerson.FirstName,N' ',ISNULL(parentPerson.LastName,N'')))) ParentName,message.MessageBody,message.SentAt
FROM communication.ParentTeacherMessage message INNER JOIN communication.ParentTeacherThread thread ON thread.ThreadID=message.ThreadID
INNER JOIN core.Student student ON student.StudentID=thread.StudentID INNER JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID
INNER JOIN core.Parent parent ON parent.ParentID=thread.ParentID INNER JOIN core.Person parentPerson ON parentPerson.PersonID=parent.PersonID INNER JOIN academic.Subject subject ON subject.SubjectID=thread.SubjectID
WHERE thread.TeacherStaffID=@StaffId AND message.SenderUserID<>@UserId ORDER BY message.SentAt DESC,message.MessageID DESC;

SELECT TOP(6) exam.ExamID ExamId,exam.ExamName,subject.SubjectName,grade.GradeName,section.SectionName,exam.ExamDate,
 (SELECT COUNT(*) FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=exam.CampusID AND student.CurrentGradeLevelID=exam.GradeLevelID AND (exam.SectionID IS NULL OR student.CurrentSectionID=exam.SectionID)
    AND NOT EXISTS(SELECT 1 FROM academic.ExamMark mark WHERE mark.ExamID=exam.ExamID AND mark.StudentID=student.StudentID AND mark.SubjectID=exam.SubjectID AND mark.TotalMarks IS NOT NULL)) PendingStudents,exam.Status
FROM academic.Exam exam INNER JOIN academic.ExamTerm term ON term.ExamTermID=exam.ExamTermID INNER JOIN academic.Subject subject ON subject.SubjectID=exam.SubjectID
INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=exam.GradeLevelID LEFT JOIN core.Section section ON section.SectionID=exam.SectionID
WHERE exam.IsPublished=1 AND exam.ExamDate<=@Today AND EXISTS(SELECT 1 FROM academic.SubjectTeacherAssignment assignment WHERE assignment.StaffID=@StaffId AND assignment.AcademicYearID=term.AcademicYearID AND assignment.CampusID=exam.CampusID AND assignment.GradeLevelID=exam.GradeLevelID AND (assignment.SectionID IS NULL OR assignment.SectionID=exam.SectionID) AND assignment.SubjectID=exam.SubjectID AND @Today BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231'))
AND EXISTS(SELECT 1 FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=exam.CampusID AND student.CurrentGradeLevelID=exam.GradeLevelID AND (exam.SectionID IS NULL OR student.CurrentSectionID=exam.SectionID) AND NOT EXISTS(SELECT 1 FROM academic.ExamMark mark WHERE mark.ExamID=exam.ExamID AND mark.StudentID=student.StudentID AND mark.SubjectID=exam.SubjectID AND mark.TotalMarks IS NOT NULL))
ORDER BY exam.ExamDate,exam.ExamID;

SELECT slot.PeriodNumber,slot.StartTime,slot.EndTime,ISNULL(subject.SubjectName,N'Class period') SubjectName,grade.GradeName,section.SectionName,slot.RoomName
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable timetable ON timetable.TimetableID=slot.TimetableID AND timetable.IsPublished=1
LEFT JOIN academic.Subject subject ON subject.SubjectID=slot.SubjectID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=timetable.GradeLevelID LEFT JOIN core.Section section ON section.SectionID=timetable.SectionID
WHERE slot.StaffID=@StaffId AND slot.DayOfWeek=((DATEDIFF(day,'19000107',@Today)%7)+7)%7 ORDER BY slot.StartTime,slot.PeriodNumber;

SELECT TOP(6) session.AttendanceDate,attendance.InTime FROM attendance.StaffAttendance attendance INNER JOIN attendance.AttendanceSession session ON session.AttendanceSessionID=attendance.AttendanceSessionID
WHERE attendance.StaffID=@StaffId AND attendance.Status=N'Late' ORDER BY session.AttendanceDate DESC;

SELECT student.StudentID StudentId,student.StudentCode,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) StudentName,student.RollNumberCurrent RollNumber
FROM attendance.StudentAttendance attendance INNER JOIN core.Student student ON student.StudentID=attendance.StudentID INNER JOIN core.Person person ON person.PersonID=student.PersonID
WHERE attendance.AttendanceSessionID=@AttendanceSessionId AND attendance.Status=N'Late' ORDER BY TRY_CONVERT(int,student.RollNumberCurrent),student.RollNumberCurrent,person.FirstName;

SELECT TOP(6) student.StudentID StudentId,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) StudentName,
 CAST(SUM(invoice.TotalAmount-invoice.DiscountAmount-invoice.PaidAmount) AS decimal(18,2)) OutstandingAmount,MIN(invoice.DueDate) OldestDueDate
FROM finance.FeeInvoice invoice INNER JOIN core.Student student ON student.StudentID=invoice.StudentID INNER JOIN core.Person person ON person.PersonID=student.PersonID
WHERE invoice.CampusID=@CampusId AND invoice.GradeLevelID=@GradeId AND invoice.SectionID=@SectionId AND invoice.TotalAmount-invoice.DiscountAmount-invoice.PaidAmount>0
GROUP BY student.StudentID,person.FirstName,person.LastName ORDER BY OutstandingAmount DESC,OldestDueDate;
""";
        // Only UserId is passed; staff id, homeroom class and session id are resolved by the batch
        // itself.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(sql,new{UserId=userId},cancellationToken:cancellationToken,flags:CommandFlags.NoCache)).ConfigureAwait(false);
        // Null when @StaffId stayed NULL, meaning the user has no active staff record. The campus
        // falls back to the staff member's own campus when no homeroom assignment exists, while
        // grade and section stay null.
        var teacher = await grid.ReadSingleOrDefaultAsync<TeacherDashboardHeaderRow>().ConfigureAwait(false);
        // The early return leaves the later result sets unread and lets disposal discard them, so
        // the header must remain the first result set.
        if (teacher is null) return null;
        // Up to six most recent messages not sent by this user, with MessageID breaking ties on
        // equal send times.
        var messages = (await grid.ReadAsync<TeacherDashboardMessageResponse>().ConfigureAwait(false)).ToArray();
        // The EXISTS filters here repeat the PapersToMark count in the header, so the list and the
        // count agree only while both predicates stay identical.
        var marking = (await grid.ReadAsync<TeacherDashboardMarkingResponse>().ConfigureAwait(false)).ToArray();
        // Periods come from published timetables only, ordered by start time. A slot without a
        // subject is labelled 'Class period'.
        var periods = (await grid.ReadAsync<TeacherDashboardPeriodResponse>().ConfigureAwait(false)).ToArray();
        // The date is read as DateTime into a private row and then converted to DateOnly, so the
        // response carries no time part.
        var lateDates = (await grid.ReadAsync<TeacherDashboardLateDateRow>().ConfigureAwait(false)).Select(row => new TeacherDashboardLateDateResponse(DateOnly.FromDateTime(row.AttendanceDate), row.InTime)).ToArray();
        // Empty when today's session is missing, because @AttendanceSessionId is NULL and matches
        // no rows.
        var lateStudents = (await grid.ReadAsync<TeacherDashboardLateStudentResponse>().ConfigureAwait(false)).ToArray();
        // A null OldestDueDate stays null instead of being converted. Defaulters come largest
        // outstanding amount first, and on equal amounts the oldest due date first.
        var defaulters = (await grid.ReadAsync<TeacherDashboardFeeDefaulterRow>().ConfigureAwait(false)).Select(row => new TeacherDashboardFeeDefaulterResponse(row.StudentId, row.StudentName, row.OutstandingAmount, row.OldestDueDate.HasValue ? DateOnly.FromDateTime(row.OldestDueDate.Value) : null)).ToArray();
        // Positional construction: the header values, then the six arrays in result-set order,
        // must match the TeacherDashboardResponse parameter list.
        return new TeacherDashboardResponse(teacher.StaffId,teacher.TeacherName,teacher.StaffCode,teacher.CampusName,teacher.GradeName,teacher.SectionName,teacher.ActiveStudents,teacher.PresentToday,teacher.LateToday,teacher.AbsentToday,teacher.AttendanceRecorded,teacher.ParentMessagesLast24Hours,teacher.PapersToMark,teacher.FeeDefaulters,teacher.OutstandingFees,messages,marking,periods,lateDates,lateStudents,defaulters);
    }

    /// <summary>
    /// Its parameter names match the header SELECT's aliases. AttendanceRecorded arrives as a bit
    /// from the CAST of IIF.
    /// </summary>
    private sealed record TeacherDashboardHeaderRow(long StaffId,string TeacherName,string StaffCode,string CampusName,string GradeName,string SectionName,int ActiveStudents,int PresentToday,int LateToday,int AbsentToday,bool AttendanceRecorded,int ParentMessagesLast24Hours,int PapersToMark,int FeeDefaulters,decimal OutstandingFees);
    /// <summary>
    /// Intermediate shape whose only job is to be turned into TeacherDashboardLateDateResponse with
    /// a DateOnly date. InTime stays nullable.
    /// </summary>
    private sealed record TeacherDashboardLateDateRow(DateTime AttendanceDate,DateTime? InTime);
    /// <summary>
    /// Intermediate shape for the defaulter rows. OldestDueDate is nullable because MIN over due
    /// dates can be NULL, and it is converted to DateOnly? when building the response.
    /// </summary>
    private sealed record TeacherDashboardFeeDefaulterRow(long StudentId,string StudentName,decimal OutstandingAmount,DateTime? OldestDueDate);
}
