/*
 * Builds and reads exam seating plans, reissues admit cards and rewrites per-student subject
 * eligibility, all as SQL run through Dapper on connections from OpenConnectionAsync.
 * GenerateSeatingPlanAsync opens a transaction and loads four things in one batch: the exams,
 * their enrolled students, the chosen halls and any clashing allocations. It hands the students
 * and halls to AllocateSeats for an interleaved, row-by-row layout. It then deletes the old
 * seating of those exams and inserts allocation and seat rows before committing.
 * GetSeatingPlanAsync reads those rows back through the shared SeatSelectSql projection. The
 * eligibility update prepends the shared EligibilityAccessSql text, so the access test and the
 * write run as one batch.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// Seating plans, admit-card reissue and per-student subject eligibility.
/// </summary>
public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Shared select list and joins; callers append their own WHERE and ORDER BY after it. A null
    /// SeatRow reads as row 1, and a null SeatColumn falls back to SeatNumber converted to int.
    /// TRY_CONVERT turns a label such as R2C3 into NULL rather than failing. The subject name falls
    /// back to the exam name when the exam has no subject, which is why Subject is a LEFT JOIN.
    /// </summary>
    private const string SeatSelectSql = """
SELECT a.SeatingPlanID SeatingPlanId,e.ExamID,e.ExamName,g.GradeName,
 ISNULL(sub.SubjectName,e.ExamName) SubjectName,h.ExamHallID,h.HallName,h.SeatRows HallRows,h.SeatColumns HallColumns,
 ISNULL(seat.SeatRow,1) SeatRow,ISNULL(seat.SeatColumn,TRY_CONVERT(int,seat.SeatNumber)) SeatColumn,seat.SeatNumber,
 s.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName
FROM academic.ExamSeat seat INNER JOIN academic.ExamRoomAllocation a ON a.ExamRoomAllocationID=seat.ExamRoomAllocationID
INNER JOIN academic.Exam e ON e.ExamID=a.ExamID INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID
LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID INNER JOIN academic.ExamHall h ON h.ExamHallID=a.ExamHallID
INNER JOIN core.Student s ON s.StudentID=seat.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
""";

    /// <summary>
    /// The access check of the subject-eligibility update: an admin, a principal, the subject
    /// teacher or the homeroom teacher of the exam's class; anyone else gets 51020.
    /// </summary>
    private const string EligibilityAccessSql = "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n"
        + "IF NOT EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamID=@ExamId AND (@IsAdmin=1\n"
        + " OR EXISTS (SELECT 1 FROM core.Staff st INNER JOIN core.StaffDesignation d ON d.DesignationID=st.DesignationID WHERE st.StaffID=@StaffID AND d.DesignationName LIKE N'%Principal%')\n"
        + " OR EXISTS (SELECT 1 FROM academic.SubjectTeacherAssignment sta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=sta.AcademicYearID WHERE sta.StaffID=@StaffID AND sta.CampusID=e.CampusID AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID AND et.ExamTermID=e.ExamTermID)\n"
        + " OR EXISTS (SELECT 1 FROM academic.ClassTeacherAssignment cta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=cta.AcademicYearID WHERE cta.StaffID=@StaffID AND cta.IsHomeroomTeacher=1 AND cta.CampusID=e.CampusID AND cta.GradeLevelID=e.GradeLevelID AND (cta.SectionID IS NULL OR cta.SectionID=e.SectionID) AND et.ExamTermID=e.ExamTermID)))\n"
        + " THROW 51020,'You are not assigned to modify eligibility for this subject.',1;\n";

    /// <summary>
    /// Returns every seat of one exam across all its halls, ordered by hall name, then row, then
    /// column. An exam with no generated plan yields an empty array.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamSeatResponse>> GetSeatingPlanAsync(long examId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return (await connection.QueryAsync<ExamSeatResponse>(new CommandDefinition(
            SeatSelectSql + "WHERE e.ExamID=@ExamId ORDER BY h.HallName,seat.SeatRow,seat.SeatColumn;",
            new { ExamId = examId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Replaces the seating of the selected exams with one new plan across the selected halls. The
    /// halls must be free of other exams at the same time and large enough for every registered
    /// student.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamSeatResponse>> GenerateSeatingPlanAsync(GenerateSeatingPlanRequest request, CancellationToken cancellationToken)
    {
        // Ids of zero or below are dropped and duplicates removed, so the count checks after the
        // load compare against distinct positive ids. A null list counts as empty.
        var examIds = (request.ExamIds ?? []).Where(id => id > 0).Distinct().ToArray();
        var hallIds = (request.ExamHallIds ?? []).Where(id => id > 0).Distinct().ToArray();
        // This is checked before any connection is opened, so an empty selection never reaches the
        // database.
        if (examIds.Length == 0 || hallIds.Length == 0)
        {
            throw new ArgumentException("Select at least one exam and one hall.");
        }

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Every read and write below uses this transaction, so the delete of the old plan and the
        // inserts of the new one either all commit or are all rolled back by the catch block.
        using var transaction = connection.BeginTransaction();
        try
        {
            // Returns four result sets in this order. First the exams. Second, the active students
            // whose current campus and grade match each exam, and whose section matches when the
            // exam names one; these come ordered by exam then student code, which fixes the
            // dequeue order in AllocateSeats. Third, the requested halls that are active. Fourth,
            // the requested halls already allocated to any other exam on the same date whose times
            // overlap a selected exam. The overlap test is half-open, so an exam ending at 10:00
            // does not clash with one starting at 10:00.
            using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT e.ExamID,e.ExamTermID,e.CampusID,e.SubjectID,e.ExamDate,e.StartTime,e.EndTime,e.ExamName,g.GradeName,ISNULL(sub.SubjectName,e.ExamName) SubjectName,e.IsPublished
FROM academic.Exam e INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID
WHERE e.ExamID IN @ExamIds;

SELECT e.ExamID,e.SubjectID,s.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName
FROM academic.Exam e
INNER JOIN core.Student s ON s.IsDeactivated=0 AND s.CurrentCampusID=e.CampusID AND s.CurrentGradeLevelID=e.GradeLevelID AND (e.SectionID IS NULL OR s.CurrentSectionID=e.SectionID)
INNER JOIN core.Person p ON p.PersonID=s.PersonID
WHERE e.ExamID IN @ExamIds
ORDER BY e.ExamID,s.StudentCode;

SELECT h.ExamHallID,h.HallName,h.SeatRows,h.SeatColumns
FROM academic.ExamHall h
WHERE h.ExamHallID IN @HallIds AND h.IsActive=1
ORDER BY h.HallName;

SELECT DISTINCT a.ExamHallID
FROM academic.ExamRoomAllocation a INNER JOIN academic.Exam other ON other.ExamID=a.ExamID
INNER JOIN academic.Exam e ON e.ExamID IN @ExamIds
WHERE a.ExamHallID IN @HallIds AND other.ExamID NOT IN @ExamIds
  AND other.ExamDate=e.ExamDate AND other.StartTime<e.EndTime AND other.EndTime>e.StartTime;
""", new { ExamIds = examIds, HallIds = hallIds }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Each ReadAsync consumes the next result set, so these four reads must stay in the
            // same order as the SELECTs above.
            var exams = (await grid.ReadAsync<SeatingExamInfo>().ConfigureAwait(false)).ToArray();
            var candidates = (await grid.ReadAsync<SeatingCandidate>().ConfigureAwait(false)).ToArray();
            var halls = (await grid.ReadAsync<SeatingHallInfo>().ConfigureAwait(false)).ToArray();
            var busyHalls = (await grid.ReadAsync<long>().ConfigureAwait(false)).ToArray();

            // Because examIds is distinct, a matching count means every requested exam was found.
            // An exam with no enrolled students still counts here.
            if (exams.Length != examIds.Length)
            {
                throw new ArgumentException("One or more selected exams were not found.");
            }
            // Inactive halls are filtered out by the query, so an inactive hall fails this check
            // the same way a missing one does.
            if (halls.Length != hallIds.Length)
            {
                throw new ArgumentException("One or more selected halls were not found or are inactive.");
            }
            // A single clash refuses the whole plan. Nothing has been written yet, because the
            // deletes come later.
            if (busyHalls.Length > 0)
            {
                throw new InvalidOperationException("A selected hall is already used by another exam at the same time.");
            }

            // One plan id is shared by every allocation row written below and by every returned
            // seat.
            var planId = Guid.NewGuid();
            // AllocateSeats throws when the halls have too few seats. That happens before the old
            // plan is deleted.
            var placements = AllocateSeats(candidates, halls);
            // Seats are deleted before allocations because they are found through the allocation
            // join. With the allocations gone first, the seat delete would match nothing.
            await connection.ExecuteAsync(new CommandDefinition("""
DELETE seat FROM academic.ExamSeat seat INNER JOIN academic.ExamRoomAllocation a ON a.ExamRoomAllocationID=seat.ExamRoomAllocationID WHERE a.ExamID IN @ExamIds;
DELETE FROM academic.ExamRoomAllocation WHERE ExamID IN @ExamIds;
""", new { ExamIds = examIds }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

            // Maps each exam-and-hall pair that actually received students to its new allocation
            // id. An exam and hall that share no student get no allocation row. For example, two
            // exams mixed in one hall give that hall two allocation rows.
            var allocationIds = new Dictionary<(long ExamId, long ExamHallId), long>();
            foreach (var key in placements.Select(item => (item.Candidate.ExamId, item.Hall.ExamHallId)).Distinct())
            {
                allocationIds[key] = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.ExamRoomAllocation (SeatingPlanID,ExamID,ExamHallID)
OUTPUT INSERTED.ExamRoomAllocationID
VALUES (@SeatingPlanId,@ExamId,@ExamHallId);
""", new { SeatingPlanId = planId, ExamId = key.Item1, ExamHallId = key.Item2 }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // One INSERT per seat. The dictionary lookup always finds a key, because every
            // placement's pair was added in the loop above.
            foreach (var placement in placements)
            {
                await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO academic.ExamSeat (ExamRoomAllocationID,StudentID,SeatRow,SeatColumn,SeatNumber)
VALUES (@ExamRoomAllocationId,@StudentId,@SeatRow,@SeatColumn,@SeatNumber);
""", new
                {
                    ExamRoomAllocationId = allocationIds[(placement.Candidate.ExamId, placement.Hall.ExamHallId)],
                    placement.Candidate.StudentId,
                    placement.SeatRow,
                    placement.SeatColumn,
                    placement.SeatNumber
                }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // The response is built from the in-memory placements after the commit, not re-read
            // from the database.
            transaction.Commit();

            // Each row of the first result set is one exam, so the exam ids are unique keys.
            var examById = exams.ToDictionary(exam => exam.ExamId);
            return placements.Select(placement =>
            {
                var exam = examById[placement.Candidate.ExamId];
                return new ExamSeatResponse(planId, exam.ExamId, exam.ExamName, exam.GradeName, exam.SubjectName,
                    placement.Hall.ExamHallId, placement.Hall.HallName, placement.Hall.SeatRows, placement.Hall.SeatColumns,
                    placement.SeatRow, placement.SeatColumn, placement.SeatNumber,
                    placement.Candidate.StudentId, placement.Candidate.StudentCode, placement.Candidate.StudentName);
            }).ToArray();
        }
        catch
        {
            // Rolls back, then rethrows, so ArgumentException and InvalidOperationException reach
            // the caller unchanged and no part of a new plan remains.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// One student's seat. Row and column are 1-based, and the label has the form R{row}C{column},
    /// for example R2C3.
    /// </summary>
    private sealed record SeatPlacement(SeatingCandidate Candidate, SeatingHallInfo Hall, int SeatRow, int SeatColumn, string SeatNumber);

    /// <summary>
    /// Fills the halls in order, row by row, taking one student from each exam in turn so that
    /// neighbours sit different papers where the mix allows. More students than seats is refused.
    /// </summary>
    private static IReadOnlyList<SeatPlacement> AllocateSeats(IReadOnlyCollection<SeatingCandidate> candidates, IReadOnlyCollection<SeatingHallInfo> halls)
    {
        // Capacity is summed as long, so the product of rows and columns is not computed in int.
        // Halls of 5x6 and 4x4 give 46 seats.
        var seatCount = halls.Sum(hall => (long)hall.SeatRows * hall.SeatColumns);
        if (candidates.Count > seatCount)
        {
            throw new InvalidOperationException($"The selected halls have {seatCount} seats for {candidates.Count} students.");
        }

        // One queue per exam, each holding that exam's students in the order the query returned
        // them.
        var queues = candidates.GroupBy(candidate => candidate.ExamId).Select(group => new Queue<SeatingCandidate>(group)).ToList();
        var ordered = new List<SeatingCandidate>(candidates.Count);
        // Round-robin interleave: each pass takes one student from every queue that still has
        // students. With exam A holding 3 students and exam B holding 1, the order is A1, B1, A2,
        // A3.
        while (queues.Count > 0)
        {
            foreach (var queue in queues)
            {
                ordered.Add(queue.Dequeue());
            }
            // Emptied queues are removed only after the foreach, because removing them during
            // enumeration would change the list while it is being iterated.
            queues.RemoveAll(queue => queue.Count == 0);
        }

        var placements = new List<SeatPlacement>(ordered.Count);
        var next = 0;
        // Halls arrive in HallName order from the query, so earlier halls fill completely before
        // later ones. The last hall used may be partly filled, and later halls may stay empty.
        foreach (var hall in halls)
        {
            // Both loops stop once every student is placed. With 7 students, a 2x3 hall takes R1C1
            // to R2C3, and the next hall takes only R1C1.
            for (var row = 1; row <= hall.SeatRows && next < ordered.Count; row++)
            {
                for (var column = 1; column <= hall.SeatColumns && next < ordered.Count; column++)
                {
                    placements.Add(new SeatPlacement(ordered[next++], hall, row, column, $"R{row}C{column}"));
                }
            }
        }
        return placements;
    }

    /// <summary>
    /// Sets a card back to Eligible and marks it reissued once every subject row of the term is
    /// eligible again, for example after an override was approved.
    /// </summary>
    public async Task<ExamWorkflowResponse> ReissueAdmitCardAsync(long examTermId, long studentId, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        // Access passes for three kinds of caller: an admin, staff whose designation name contains
        // Principal, or the homeroom teacher of the student's current campus and grade in the
        // term's academic year, where the assignment's section matches or is null. Anyone else
        // hits THROW 51020, which surfaces as an exception from the query. The later checks return
        // a status word instead of throwing. A student with no eligibility rows counts as
        // eligible. @StaffID is NULL for a user without a staff record, so IssuedByStaffID is then
        // written as NULL.
        const string sql = """
DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);
IF @IsAdmin=0 AND NOT EXISTS (SELECT 1 FROM core.Staff st INNER JOIN core.StaffDesignation d ON d.DesignationID=st.DesignationID WHERE st.StaffID=@StaffID AND d.DesignationName LIKE N'%Principal%')
   AND NOT EXISTS (SELECT 1 FROM academic.ClassTeacherAssignment cta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=cta.AcademicYearID
        INNER JOIN core.Student s ON s.StudentID=@StudentId AND s.CurrentCampusID=cta.CampusID AND s.CurrentGradeLevelID=cta.GradeLevelID AND (cta.SectionID IS NULL OR cta.SectionID=s.CurrentSectionID)
        WHERE cta.StaffID=@StaffID AND cta.IsHomeroomTeacher=1 AND et.ExamTermID=@ExamTermId)
    THROW 51020,'You are not assigned to reissue admit cards for this student.',1;
IF NOT EXISTS (SELECT 1 FROM academic.ExamAdmitCard WHERE ExamTermID=@ExamTermId AND StudentID=@StudentId)
BEGIN
    SELECT N'NotFound';
    RETURN;
END;
IF EXISTS (SELECT 1 FROM academic.ExamSubjectEligibility se INNER JOIN academic.Exam e ON e.ExamID=se.ExamID
    WHERE e.ExamTermID=@ExamTermId AND se.StudentID=@StudentId AND se.IsEligible=0)
BEGIN
    SELECT N'Ineligible';
    RETURN;
END;
UPDATE academic.ExamAdmitCard SET EligibilityStatus=N'Eligible',IsReissued=1,IssuedAt=SYSUTCDATETIME(),IssuedByStaffID=@StaffID
WHERE ExamTermID=@ExamTermId AND StudentID=@StudentId;
SELECT N'Reissued';
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The batch returns a single status word, which ExecuteScalarAsync reads as the first
        // column of the first row.
        var status = await connection.ExecuteScalarAsync<string>(new CommandDefinition(sql,
            new { ExamTermId = examTermId, StudentId = studentId, UserId = userId, IsAdmin = isAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Any other value, including a null result, maps to NotFound. Only Reissued reports a
        // count of 1.
        return status switch
        {
            "Reissued" => new ExamWorkflowResponse(1, "Reissued", "Admit card reissued successfully."),
            "Ineligible" => new ExamWorkflowResponse(0, "Ineligible", "The student is still ineligible for one or more subjects."),
            _ => new ExamWorkflowResponse(0, "NotFound", "No admit card has been generated for this student in the selected term.")
        };
    }

    /// <summary>
    /// Records the homework and discipline clearances for one student and exam. A set override
    /// fixes eligibility with its reason; without one, eligibility is worked out again from the
    /// stored attendance, fees and the exam's rule.
    /// </summary>
    public async Task<ExamWorkflowResponse> UpdateSubjectEligibilityAsync(long examId, long studentId, UpdateSubjectEligibilityRequest request, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        // An override needs a reason whether it grants or denies eligibility. Without an override,
        // the SQL does not use the reason.
        if (request.EligibilityOverride is not null && string.IsNullOrWhiteSpace(request.Reason))
        {
            throw new ArgumentException("Enter a reason for the eligibility override.");
        }

        // The access check runs first in the same batch, so a THROW stops the UPDATE. Without an
        // override, IsEligible is recomputed from the stored attendance and fees plus the two
        // clearances passed in. When the exam has no rule row, the defaults are: 75% attendance,
        // fee clearance required, and no homework or discipline clearance. The stored Reason lists
        // each failed test joined by '; ', or is NULL when all pass. For example, 70% attendance
        // and a balance of 500 with no rule give 'Attendance below 75%; Outstanding fee balance'.
        const string sql = EligibilityAccessSql + """
UPDATE se SET HomeworkCleared=@HomeworkCleared,DisciplineCleared=@DisciplineCleared,
    IsManualOverride=CASE WHEN @EligibilityOverride IS NULL THEN 0 ELSE 1 END,
    OverrideReason=CASE WHEN @EligibilityOverride IS NULL THEN NULL ELSE @Reason END,
    IsEligible=CASE WHEN @EligibilityOverride IS NOT NULL THEN @EligibilityOverride
        WHEN se.AttendancePercent>=ISNULL(r.MinimumAttendancePercent,75) AND (ISNULL(r.RequireFeeClearance,1)=0 OR se.OutstandingFees<=0)
         AND (ISNULL(r.RequireHomeworkClearance,0)=0 OR @HomeworkCleared=1) AND (ISNULL(r.RequireDisciplinaryClearance,0)=0 OR @DisciplineCleared=1) THEN 1 ELSE 0 END,
    Reason=CASE WHEN @EligibilityOverride IS NOT NULL THEN @Reason ELSE NULLIF(CONCAT_WS(N'; ',
        CASE WHEN se.AttendancePercent<ISNULL(r.MinimumAttendancePercent,75) THEN N'Attendance below '+CONVERT(nvarchar(10),ISNULL(r.MinimumAttendancePercent,75))+N'%' END,
        CASE WHEN ISNULL(r.RequireFeeClearance,1)=1 AND se.OutstandingFees>0 THEN N'Outstanding fee balance' END,
        CASE WHEN ISNULL(r.RequireHomeworkClearance,0)=1 AND @HomeworkCleared=0 THEN N'Homework not cleared' END,
        CASE WHEN ISNULL(r.RequireDisciplinaryClearance,0)=1 AND @DisciplineCleared=0 THEN N'Disciplinary clearance required' END),N'') END,
    ModifiedAt=SYSUTCDATETIME()
FROM academic.ExamSubjectEligibility se LEFT JOIN academic.ExamSubjectEligibilityRule r ON r.ExamID=se.ExamID
WHERE se.ExamID=@ExamId AND se.StudentID=@StudentId;
SELECT @@ROWCOUNT;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // SELECT @@ROWCOUNT returns the UPDATE's row count. It is 0 when the student has no
        // eligibility row for this exam, and also when the join finds none.
        var rows = await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new
        {
            ExamId = examId,
            StudentId = studentId,
            request.HomeworkCleared,
            request.DisciplineCleared,
            request.EligibilityOverride,
            Reason = Clean(request.Reason),
            UserId = userId,
            IsAdmin = isAdmin
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return rows == 0
            ? new ExamWorkflowResponse(0, "NotFound", "No eligibility record exists for this student; generate admit cards first.")
            : new ExamWorkflowResponse(rows, "Saved", "Subject eligibility updated successfully.");
    }

    /// <summary>
    /// An assignment serves a section when it names that section or no section at all, and a date
    /// when the date falls inside its FromDate..ToDate (an open ToDate never ends).
    /// </summary>
    private static bool IsAssignmentApplicable(IntelligentTeacherAssignment assignment, long sectionId, DateOnly date)
    {
        // The date becomes midnight so it compares with the date parts of the assignment bounds.
        // Both ends are inclusive, so an assignment ending on the given date still applies.
        var day = date.ToDateTime(TimeOnly.MinValue);
        return (assignment.SectionId is null || assignment.SectionId == sectionId)
            && assignment.FromDate.Date <= day
            && (assignment.ToDate is null || assignment.ToDate.Value.Date >= day);
    }

    /// <summary>
    /// True when the occupied slot is on the same date and its times overlap the candidate's,
    /// half-open, so a paper ending at 10:00 leaves 10:00 free.
    /// </summary>
    private static bool OverlapsTime(IntelligentOccupiedSlot slot, TimeOnly startTime, TimeOnly endTime, DateTime examDate, long examTermId)
    {
        // Only the date part of ExamDate is compared. A slot from 09:00 to 10:30 against a
        // candidate from 10:00 to 11:00 gives 09:00 < 11:00 and 10:30 > 10:00, so they overlap.
        return slot.ExamDate.Date == examDate.Date
            && slot.StartTime < endTime.ToTimeSpan()
            && slot.EndTime > startTime.ToTimeSpan();
    }
}
