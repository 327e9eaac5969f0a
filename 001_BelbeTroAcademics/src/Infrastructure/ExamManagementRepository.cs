/*
 * Reads and writes exam-management data in SQL Server through Dapper, and each method opens its
 * own connection from the base repository. Every read limits rows to campuses where the user has
 * an active security.UserCampusAccess row, unless isSuperAdmin is true. Nullable id arguments
 * narrow the results only when they are non-null. GetReportSnapshotAsync joins the schedule read,
 * the hall read and a four-result-set batch into one response. Writes check the request in C#
 * first, then run T-SQL guards that THROW numbered errors (51000, 51030, 51031) before any insert,
 * update or delete takes place.
 */
using System.ComponentModel.DataAnnotations;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>SQL Server repository for scheduled examinations.</summary>
public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Hands the factory to DapperRepository, whose OpenConnectionAsync is the only way these
    /// methods reach the database.
    /// </summary>
    public ExamManagementRepository(IBelbeTroDbConnectionFactory connectionFactory) : base(connectionFactory) { }

    /// <summary>
    /// Returns one row of counters, and each scalar subquery repeats the campus-access filter on
    /// its own table. PendingApproval counts distinct exams that have at least one Submitted mark,
    /// not the marks themselves, so an exam with 30 submitted marks adds 1.
    /// </summary>
    public async Task<ExamDashboardResponse> GetDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // Only PassPercent uses the outer FROM. It is the share of accessible report cards of any
        // status whose Percentage is 50 or more. For example, 3 of 8 cards gives 100.0*3/8 =
        // 37.50. A null Percentage fails the test but still counts in the denominator. With no
        // cards, the CASE returns 0 and avoids a division by zero. An aggregate without GROUP BY
        // always yields exactly one row, which QuerySingleAsync requires.
        const string sql = """
SELECT
    (SELECT COUNT(*) FROM academic.ExamTerm et WHERE @IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = et.CampusID AND access.IsActive = 1)) AS Terms,
    (SELECT COUNT(*) FROM academic.Exam e WHERE @IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1)) AS ScheduledExams,
    (SELECT COUNT(*) FROM academic.Exam e WHERE e.IsPublished = 1 AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1))) AS PublishedExams,
    (SELECT COUNT(DISTINCT em.ExamID) FROM academic.ExamMark em INNER JOIN academic.Exam e ON e.ExamID = em.ExamID WHERE em.WorkflowStatus = N'Submitted' AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1))) AS PendingApproval,
    (SELECT COUNT(*) FROM academic.ExamAdmitCard card INNER JOIN academic.ExamTerm et ON et.ExamTermID = card.ExamTermID WHERE card.EligibilityStatus = N'Eligible' AND card.IssuedAt IS NOT NULL AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = et.CampusID AND access.IsActive = 1))) AS AdmitCardsIssued,
    (SELECT COUNT(*) FROM academic.ReportCard rc WHERE rc.Status = N'Published' AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = rc.CampusID AND access.IsActive = 1))) AS ReportCardsPublished,
    CAST(CASE WHEN COUNT(*) = 0 THEN 0 ELSE 100.0 * SUM(CASE WHEN Percentage >= 50 THEN 1 ELSE 0 END) / COUNT(*) END AS decimal(5,2)) AS PassPercent
FROM academic.ReportCard rc
WHERE @IsSuperAdmin = 1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = rc.CampusID AND access.IsActive = 1);
""";

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The column aliases are the names Dapper matches to the members of ExamDashboardResponse.
        return await connection.QuerySingleAsync<ExamDashboardResponse>(new CommandDefinition(
            sql,
            new { UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds one report view out of three reads. The schedule is fetched with the grade and
    /// section filters left null, so it covers every grade and section in scope. The halls are
    /// filtered by campus only, never by term.
    /// </summary>
    public async Task<ExamReportSnapshotResponse> GetReportSnapshotAsync(long? examTermId, long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // The three reads run one after another on separate connections with no shared
        // transaction. The parts of the snapshot can therefore reflect slightly different moments.
        var schedule = await GetScheduleAsync(examTermId, campusId, null, null, userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        var halls = await GetHallsAsync(campusId, userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        // Four SELECTs in a fixed order: marks, report cards, eligibility, seats. Name columns use
        // CONCAT, which treats NULL as empty, so EnteredBy and ApprovedBy come back as empty
        // strings, not null, when no staff member is linked. When an exam has no subject,
        // SubjectName falls back to ExamName. Report-card totals, percentages and attendance
        // default to 0 when null. When an exam has no rule row, eligibility thresholds default to
        // 75% attendance and fee clearance required, with homework and discipline clearance not
        // required.
        const string sql = """
SELECT e.ExamID,e.ExamTermID,et.TermName,e.CampusID,c.CampusName,e.GradeLevelID,g.GradeName,e.SectionID,sec.SectionName,
 e.SubjectID,ISNULL(sub.SubjectName,e.ExamName) SubjectName,e.ExamName,e.ExamDate,e.MaxMarks,
 em.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,
 s.RollNumberCurrent RollNumber,em.TheoryMarks,em.PracticalMarks,em.TotalMarks,em.GradeName ResultGrade,em.GradePoint,
 em.WorkflowStatus,em.EnteredAt,em.LockedAt,em.ApprovedAt,
 CONCAT(enteredPerson.FirstName,CASE WHEN enteredPerson.LastName IS NULL THEN N'' ELSE N' '+enteredPerson.LastName END) EnteredBy,
 CONCAT(approvedPerson.FirstName,CASE WHEN approvedPerson.LastName IS NULL THEN N'' ELSE N' '+approvedPerson.LastName END) ApprovedBy,em.IsPublished
FROM academic.ExamMark em
INNER JOIN academic.Exam e ON e.ExamID=em.ExamID INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID
INNER JOIN core.Campus c ON c.CampusID=e.CampusID INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID=e.SectionID LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID
INNER JOIN core.Student s ON s.StudentID=em.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
LEFT JOIN core.Staff enteredStaff ON enteredStaff.StaffID=em.EnteredByStaffID LEFT JOIN core.Person enteredPerson ON enteredPerson.PersonID=enteredStaff.PersonID
LEFT JOIN core.Staff approvedStaff ON approvedStaff.StaffID=em.ApprovedByStaffID LEFT JOIN core.Person approvedPerson ON approvedPerson.PersonID=approvedStaff.PersonID
WHERE (@ExamTermId IS NULL OR e.ExamTermID=@ExamTermId) AND (@CampusId IS NULL OR e.CampusID=@CampusId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1));

SELECT r.ReportCardID,r.ExamTermID,et.TermName,r.CampusID,c.CampusName,r.GradeLevelID,g.GradeName,r.SectionID,sec.SectionName,
 r.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,
 s.RollNumberCurrent RollNumber,ISNULL(r.TotalMarks,0) TotalMarks,ISNULL(r.Percentage,0) Percentage,r.GradeName ResultGrade,
 r.PositionInClass,ISNULL(r.AttendancePercent,0) AttendancePercent,r.Status,r.GeneratedAt,r.PublishedAt
FROM academic.ReportCard r INNER JOIN academic.ExamTerm et ON et.ExamTermID=r.ExamTermID
INNER JOIN core.Campus c ON c.CampusID=r.CampusID INNER JOIN core.GradeLevel g ON g.GradeLevelID=r.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID=r.SectionID INNER JOIN core.Student s ON s.StudentID=r.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
WHERE (@ExamTermId IS NULL OR r.ExamTermID=@ExamTermId) AND (@CampusId IS NULL OR r.CampusID=@CampusId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = r.CampusID AND access.IsActive = 1));

SELECT e.ExamID,e.ExamTermID,et.TermName,e.ExamName,e.CampusID,c.CampusName,e.GradeLevelID,g.GradeName,e.SectionID,sec.SectionName,
 e.SubjectID,ISNULL(sub.SubjectName,e.ExamName) SubjectName,se.StudentID,s.StudentCode,
 CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,se.AttendancePercent,se.OutstandingFees,
 se.HomeworkCleared,se.DisciplineCleared,se.IsEligible,se.Reason,se.IsManualOverride,se.OverrideReason,
 ISNULL(eligibilityRule.MinimumAttendancePercent,75) MinimumAttendancePercent,ISNULL(eligibilityRule.RequireHomeworkClearance,0) RequireHomeworkClearance,
 ISNULL(eligibilityRule.RequireFeeClearance,1) RequireFeeClearance,ISNULL(eligibilityRule.RequireDisciplinaryClearance,0) RequireDisciplinaryClearance
FROM academic.ExamSubjectEligibility se INNER JOIN academic.Exam e ON e.ExamID=se.ExamID INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID
INNER JOIN core.Campus c ON c.CampusID=e.CampusID INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID=e.SectionID LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID
INNER JOIN core.Student s ON s.StudentID=se.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
LEFT JOIN academic.ExamSubjectEligibilityRule eligibilityRule ON eligibilityRule.ExamID=e.ExamID
WHERE (@ExamTermId IS NULL OR e.ExamTermID=@ExamTermId) AND (@CampusId IS NULL OR e.CampusID=@CampusId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1));

SELECT ISNULL(a.SeatingPlanID,'00000000-0000-0000-0000-000000000000') SeatingPlanId,e.ExamID,e.ExamName,g.GradeName,
 ISNULL(sub.SubjectName,e.ExamName) SubjectName,h.ExamHallID,h.HallName,h.SeatRows HallRows,h.SeatColumns HallColumns,
 ISNULL(seat.SeatRow,1) SeatRow,ISNULL(seat.SeatColumn,TRY_CONVERT(int,seat.SeatNumber)) SeatColumn,seat.SeatNumber,
 s.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName
FROM academic.ExamSeat seat INNER JOIN academic.ExamRoomAllocation a ON a.ExamRoomAllocationID=seat.ExamRoomAllocationID
INNER JOIN academic.Exam e ON e.ExamID=a.ExamID INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID
LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID INNER JOIN academic.ExamHall h ON h.ExamHallID=a.ExamHallID
INNER JOIN core.Student s ON s.StudentID=seat.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
WHERE (@ExamTermId IS NULL OR e.ExamTermID=@ExamTermId) AND (@CampusId IS NULL OR e.CampusID=@CampusId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1));
""";
        // In the seat query, a seat with no stored row or column is shown in row 1, with its
        // column taken from a numeric SeatNumber. For example, SeatNumber '12' becomes row 1,
        // column 12. A non-numeric SeatNumber leaves the column NULL through TRY_CONVERT.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The grid reader is declared after the connection, so it is disposed before the
        // connection closes.
        using var results = await connection.QueryMultipleAsync(new CommandDefinition(sql,new{ExamTermId=examTermId,CampusId=campusId,UserId=userId,IsSuperAdmin=isSuperAdmin},cancellationToken:cancellationToken)).ConfigureAwait(false);
        // The reads must follow the SELECT order in the batch. Reading them out of order would map
        // each result set onto the wrong row type. ToArray buffers each set before the next one is
        // read.
        var marks=(await results.ReadAsync<ExamReportMarkRowResponse>().ConfigureAwait(false)).ToArray();var reportCards=(await results.ReadAsync<ExamReportCardRowResponse>().ConfigureAwait(false)).ToArray();var eligibility=(await results.ReadAsync<ExamReportEligibilityRowResponse>().ConfigureAwait(false)).ToArray();var seats=(await results.ReadAsync<ExamSeatResponse>().ConfigureAwait(false)).ToArray();
        return new ExamReportSnapshotResponse(schedule,marks,reportCards,eligibility,halls,seats);
    }

    /// <summary>
    /// Returns inactive halls as well as active ones, because nothing filters on IsActive. A null
    /// campusId returns every hall the user can reach, sorted by campus name and then hall name.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamHallResponse>> GetHallsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        const string sql = """
SELECT h.ExamHallID AS ExamHallId, h.CampusID AS CampusId, c.CampusName, h.HallCode, h.HallName, h.Capacity, h.SeatRows, h.SeatColumns, h.Location, h.IsActive
FROM academic.ExamHall h INNER JOIN core.Campus c ON c.CampusID = h.CampusID
WHERE (@CampusId IS NULL OR h.CampusID = @CampusId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = h.CampusID AND access.IsActive = 1))
ORDER BY c.CampusName, h.HallName;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<ExamHallResponse>(new CommandDefinition(
            sql,
            new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// ValidateHall must run before HallParameters, because the int multiplication for Capacity
    /// relies on its 5,000-seat cap. OUTPUT INSERTED returns the new identity as the single scalar
    /// that ExecuteScalarAsync reads.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateHallAsync(SaveExamHallRequest request, CancellationToken cancellationToken)
    {
        ValidateHall(request);
        const string sql = """
INSERT INTO academic.ExamHall (CampusID, HallCode, HallName, Capacity, SeatRows, SeatColumns, Location, IsActive)
OUTPUT INSERTED.ExamHallID
VALUES (@CampusId, @HallCode, @HallName, @Capacity, @SeatRows, @SeatColumns, @Location, @IsActive);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, HallParameters(request),cancellationToken:cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "ExamHall");
    }

    /// <summary>
    /// Returns the same id it received, wrapped in the created-entity response type.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> UpdateHallAsync(long examHallId,SaveExamHallRequest request,CancellationToken cancellationToken)
    {
        ValidateHall(request);
        // The dimension guard rejects any shrink that would leave an already placed seat outside
        // the hall. For example, a seat at row 9 blocks a change to 8 rows with error 51031. Seats
        // with a NULL row or column never trip it, because comparisons with NULL are not true.
        // Existence is checked after the UPDATE through @@ROWCOUNT, so an unknown id falls through
        // to error 51030.
        const string sql="IF EXISTS (SELECT 1 FROM academic.ExamRoomAllocation WHERE ExamHallID=@ExamHallId)\n   AND EXISTS (SELECT 1 FROM academic.ExamSeat seat INNER JOIN academic.ExamRoomAllocation allocation ON allocation.ExamRoomAllocationID=seat.ExamRoomAllocationID\n      WHERE allocation.ExamHallID=@ExamHallId AND (seat.SeatRow>@SeatRows OR seat.SeatColumn>@SeatColumns))\n    THROW 51031, 'The new hall dimensions exclude seats used by an existing plan.', 1;\nUPDATE academic.ExamHall SET CampusID=@CampusId,HallCode=@HallCode,HallName=@HallName,Capacity=@Capacity,\n    SeatRows=@SeatRows,SeatColumns=@SeatColumns,Location=@Location,IsActive=@IsActive\nWHERE ExamHallID=@ExamHallId;\nIF @@ROWCOUNT=0 THROW 51030, 'The exam hall was not found.', 1;";
        using var c=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A single Dapper parameter object is built from the shared hall values plus the route id.
        await c.ExecuteAsync(new CommandDefinition(sql,MergeParameters(HallParameters(request),new{ExamHallId=examHallId}),cancellationToken:cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(examHallId,"ExamHall");
    }

    /// <summary>
    /// A missing hall is reported before the usage check. THROW ends the batch, so the DELETE runs
    /// only when the hall exists and no room allocation points to it. The returned count is fixed
    /// at 1.
    /// </summary>
    public async Task<ExamWorkflowResponse> DeleteHallAsync(long examHallId,CancellationToken cancellationToken)
    {
        const string sql="IF NOT EXISTS (SELECT 1 FROM academic.ExamHall WHERE ExamHallID=@ExamHallId)\n    THROW 51030, 'The exam hall was not found.', 1;\nIF EXISTS (SELECT 1 FROM academic.ExamRoomAllocation WHERE ExamHallID=@ExamHallId)\n    THROW 51031, 'This hall is used by a seating plan and cannot be deleted.', 1;\nDELETE FROM academic.ExamHall WHERE ExamHallID=@ExamHallId;";
        using var c=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await c.ExecuteAsync(new CommandDefinition(sql,new{ExamHallId=examHallId},cancellationToken:cancellationToken)).ConfigureAwait(false);
        return new ExamWorkflowResponse(1,"Deleted","Exam hall deleted successfully.");
    }

    /// <summary>
    /// Campus, rows and columns must be positive, and code and name must not be blank. The product
    /// is computed in long, so large dimensions cannot wrap past the limit. For example, 100 x 60 =
    /// 6000 is rejected, while 50 x 100 = 5000 is allowed.
    /// </summary>
    private static void ValidateHall(SaveExamHallRequest request)
    {
        if(request.CampusId<=0||request.SeatRows<=0||request.SeatColumns<=0||string.IsNullOrWhiteSpace(request.HallCode)||string.IsNullOrWhiteSpace(request.HallName))throw new ArgumentException("Campus, hall code, hall name, rows, and columns are required.");
        if((long)request.SeatRows*request.SeatColumns>5000)throw new ArgumentException("A hall cannot contain more than 5,000 seats.");
    }

    /// <summary>
    /// Trims the code and name. Capacity is always rows times columns, whatever capacity the
    /// request carries.
    /// </summary>
    private static object HallParameters(SaveExamHallRequest request) =>new {request.CampusId,HallCode=request.HallCode.Trim(),HallName=request.HallName.Trim(),Capacity=request.SeatRows*request.SeatColumns,request.SeatRows,request.SeatColumns,Location=Clean(request.Location),request.IsActive};

    /// <summary>
    /// Combines the two parameter sources, because CommandDefinition accepts only one parameters
    /// object.
    /// </summary>
    private static DynamicParameters MergeParameters(object first,object second)
    {
        var p=new DynamicParameters(first);p.AddDynamicParams(second);return p;
    }

    /// <summary>
    /// Each null filter is skipped. A non-null sectionId drops exams that have no section, because
    /// a NULL SectionID never equals the value. RegisteredStudents counts non-deactivated students
    /// currently in the exam's campus and grade. For an exam tied to a section, it counts only that
    /// section; for a sectionless exam, it counts the whole grade. Rows are ordered by date, start
    /// time, grade SortOrder, section, then subject.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamScheduleResponse>> GetScheduleAsync(
        long? examTermId,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        const string sql = """
SELECT e.ExamID AS ExamId, e.ExamTermID AS ExamTermId, et.TermName, e.CampusID AS CampusId, c.CampusName,
       e.GradeLevelID AS GradeLevelId, g.GradeName, e.SectionID AS SectionId, sec.SectionName,
       e.SubjectID AS SubjectId, sub.SubjectName, e.TeacherStaffID AS TeacherStaffId,
       CONCAT(tp.FirstName, CASE WHEN tp.LastName IS NULL THEN N'' ELSE N' ' + tp.LastName END) AS TeacherName,
         e.ExamName, e.ExamDate, e.StartTime, e.EndTime, e.MaxMarks, e.WeightagePercent, e.Status, e.IsPublished,
         (SELECT COUNT(*) FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=e.CampusID
             AND student.CurrentGradeLevelID=e.GradeLevelID AND (e.SectionID IS NULL OR student.CurrentSectionID=e.SectionID)) AS RegisteredStudents
FROM academic.Exam e
INNER JOIN academic.ExamTerm et ON et.ExamTermID = e.ExamTermID
INNER JOIN core.Campus c ON c.CampusID = e.CampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = e.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = e.SectionID
LEFT JOIN academic.Subject sub ON sub.SubjectID = e.SubjectID
LEFT JOIN core.Staff ts ON ts.StaffID = e.TeacherStaffID
LEFT JOIN core.Person tp ON tp.PersonID = ts.PersonID
WHERE (@ExamTermId IS NULL OR e.ExamTermID = @ExamTermId)
  AND (@CampusId IS NULL OR e.CampusID = @CampusId)
  AND (@GradeLevelId IS NULL OR e.GradeLevelID = @GradeLevelId)
    AND (@SectionId IS NULL OR e.SectionID = @SectionId)
  AND (@IsSuperAdmin = 1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1))
ORDER BY e.ExamDate, e.StartTime, g.SortOrder, sec.SectionName, sub.SubjectName;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<ExamScheduleResponse>(new CommandDefinition(sql,
            new { ExamTermId = examTermId, CampusId = campusId, GradeLevelId = gradeLevelId, SectionId = sectionId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    public async Task<AcademicEntityCreatedResponse> CreateScheduleAsync(
        CreateExamScheduleRequest request,
        CancellationToken cancellationToken)
    {
        // SectionId and TeacherStaffId may be null, while the other ids must be positive.
        if (request.ExamTermId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || request.SubjectId <= 0 || string.IsNullOrWhiteSpace(request.ExamName))
            throw new ArgumentException("Term, campus, grade, subject, and exam name are required.");
        // Weightage may be anywhere from 0 to 100 inclusive. End time must be strictly after start
        // time.
        if (request.EndTime <= request.StartTime || request.MaxMarks <= 0 || request.WeightagePercent is < 0 or > 100)
            throw new ArgumentException("End time, maximum marks, or weightage is invalid.");

        // Two exams overlap when each one starts before the other ends, on the same campus and
        // date. Back-to-back slots such as 09:00–10:00 and 10:00–11:00 do not clash. A clash
        // counts only when the same section or the same teacher is involved, so with both values
        // null no overlap check applies. New exams always start as an unpublished Draft.
        const string sql = """
IF EXISTS (
    SELECT 1 FROM academic.Exam
    WHERE CampusID = @CampusId AND ExamDate = @ExamDate
      AND StartTime < @EndTime AND EndTime > @StartTime
      AND ((@SectionId IS NOT NULL AND SectionID = @SectionId)
        OR (@TeacherStaffId IS NOT NULL AND TeacherStaffID = @TeacherStaffId)))
    THROW 51000, 'The section or teacher already has an exam in this time range.', 1;

INSERT INTO academic.Exam (ExamTermID, GradeLevelID, CampusID, SectionID, SubjectID, TeacherStaffID, ExamName, ExamDate, StartTime, EndTime, MaxMarks, WeightagePercent, Status, IsPublished)
OUTPUT INSERTED.ExamID
VALUES (@ExamTermId, @GradeLevelId, @CampusId, @SectionId, @SubjectId, @TeacherStaffId, @ExamName, @ExamDate, @StartTime, @EndTime, @MaxMarks, @WeightagePercent, N'Draft', 0);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // DateOnly becomes a DateTime at midnight and TimeOnly becomes a TimeSpan, which are types
        // Dapper can bind as parameters.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            request.ExamTermId,
            request.GradeLevelId,
            request.CampusId,
            request.SectionId,
            request.SubjectId,
            request.TeacherStaffId,
            ExamName = request.ExamName.Trim(),
            ExamDate = request.ExamDate.ToDateTime(TimeOnly.MinValue),
            StartTime = request.StartTime.ToTimeSpan(),
            EndTime = request.EndTime.ToTimeSpan(),
            request.MaxMarks,
            request.WeightagePercent
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "Exam");
    }
}
