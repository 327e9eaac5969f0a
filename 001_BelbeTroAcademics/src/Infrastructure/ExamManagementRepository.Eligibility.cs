/*
 * Computes exam eligibility and admit cards for one exam term, and lets staff read and edit the
 * per-exam eligibility rules behind them, all through SQL run with Dapper on a connection opened
 * per call. GenerateAdmitCardsAsync writes rules, per-subject eligibility rows and one admit card
 * per student in one command, then returns what GetEligibilityAsync reads back, which is those
 * cards with each student's subject rows attached. The rule-listing method reports a CanModify
 * flag per exam. The save and student-list methods refuse with error 51020 unless the same access
 * test passes. That test admits admins, staff whose designation name contains "Principal", subject
 * teachers assigned to the exam's campus, grade, section and subject in the term's academic year,
 * and homeroom teachers of the exam's class in that year.
 */
using Dapper;
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;
public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Writes everything and then reads it back, so the result shows what was actually stored,
    /// manual overrides included. Only students who end up with at least one subject eligibility
    /// row for the term get a card and appear in the result. Calling it again for the same term
    /// updates the rows and cards in place rather than duplicating them.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamEligibilityResponse>> GenerateAdmitCardsAsync(GenerateAdmitCardsRequest request, CancellationToken cancellationToken)
    {
        // The range check runs before any database work and accepts both 0 and 100. A rejected
        // value leaves every table untouched.
        if (request.MinimumAttendancePercent is < 0 or > 100) throw new ArgumentException("Minimum attendance must be between 0 and 100.");

        // This connection stays open until the method returns, which includes the read-back,
        // because GetEligibilityAsync opens a second connection of its own.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Steps run in order. First the term rule is upserted. Then each published exam without a
        // rule gets one, because the eligibility step inner-joins on that rule and would skip such
        // exams. Existing per-exam rules are left as they are, so the request's threshold and fee
        // flag reach only newly seeded exams. Attendance is present sessions over all sessions
        // within the term dates, with a missing start or end treated as open; a student with no
        // sessions gets 0. Fees are the summed balances of the year's non-cancelled invoices. A
        // new eligibility row counts required homework and discipline as not cleared. An updated row applies the
        // stored homework and discipline flags. A manual override keeps IsEligible and Reason
        // while the figures still refresh. A card is Eligible only when every subject row for the
        // term is eligible. An existing card keeps its number and barcode and is marked not
        // reissued. A new card for term 7, student 1203 gets ADM-7-1203 and barcode EMS|7|1203.
        const string sql = @"MERGE academic.ExamEligibilityRule AS target USING (SELECT @ExamTermId ExamTermID) source ON target.ExamTermID=source.ExamTermID
WHEN MATCHED THEN UPDATE SET MinimumAttendancePercent=@MinimumAttendancePercent,RequireFeeClearance=@RequireFeeClearance
WHEN NOT MATCHED THEN INSERT (ExamTermID,MinimumAttendancePercent,RequireFeeClearance) VALUES (@ExamTermId,@MinimumAttendancePercent,@RequireFeeClearance);

INSERT academic.ExamSubjectEligibilityRule (ExamID,MinimumAttendancePercent,RequireFeeClearance)
SELECT e.ExamID,@MinimumAttendancePercent,@RequireFeeClearance FROM academic.Exam e
WHERE e.ExamTermID=@ExamTermId AND e.IsPublished=1 AND NOT EXISTS (SELECT 1 FROM academic.ExamSubjectEligibilityRule r WHERE r.ExamID=e.ExamID);

;WITH TermInfo AS (SELECT ExamTermID,AcademicYearID,StartDate,EndDate FROM academic.ExamTerm WHERE ExamTermID=@ExamTermId),
ExamStudents AS (
 SELECT e.ExamID,s.StudentID,r.MinimumAttendancePercent,ISNULL(r.RequireHomeworkClearance,0) RequireHomeworkClearance,r.RequireFeeClearance,ISNULL(r.RequireDisciplinaryClearance,0) RequireDisciplinaryClearance,
    CAST(ISNULL((SELECT CASE WHEN COUNT(*)=0 THEN 0 ELSE 100.0*SUM(CASE WHEN UPPER(sa.Status)=N'PRESENT' THEN 1 ELSE 0 END)/COUNT(*) END
        FROM attendance.StudentAttendance sa INNER JOIN attendance.AttendanceSession ats ON ats.AttendanceSessionID=sa.AttendanceSessionID CROSS JOIN TermInfo ti
        WHERE sa.StudentID=s.StudentID AND ats.AttendanceDate BETWEEN ISNULL(ti.StartDate,'19000101') AND ISNULL(ti.EndDate,'99991231')),0) AS decimal(5,2)) AttendancePercent,
    ISNULL((SELECT SUM(fi.BalanceAmount) FROM finance.FeeInvoice fi CROSS JOIN TermInfo ti WHERE fi.StudentID=s.StudentID AND fi.AcademicYearID=ti.AcademicYearID AND fi.Status<>N'Cancelled'),0) OutstandingFees
 FROM academic.Exam e INNER JOIN academic.ExamSubjectEligibilityRule r ON r.ExamID=e.ExamID
 INNER JOIN core.Student s ON s.CurrentCampusID=e.CampusID AND s.CurrentGradeLevelID=e.GradeLevelID AND (e.SectionID IS NULL OR s.CurrentSectionID=e.SectionID)
 WHERE e.ExamTermID=@ExamTermId AND e.IsPublished=1 AND s.IsDeactivated=0),
Computed AS (
 SELECT es.*,CAST(CASE WHEN es.AttendancePercent>=es.MinimumAttendancePercent AND (es.RequireFeeClearance=0 OR es.OutstandingFees<=0) THEN 1 ELSE 0 END AS bit) IsEligible,
    NULLIF(CONCAT_WS(N'; ',CASE WHEN es.AttendancePercent<es.MinimumAttendancePercent THEN N'Attendance below '+CONVERT(nvarchar(10),es.MinimumAttendancePercent)+N'%' END,
        CASE WHEN es.RequireFeeClearance=1 AND es.OutstandingFees>0 THEN N'Outstanding fee balance' END),N'') Reason
 FROM ExamStudents es)
MERGE academic.ExamSubjectEligibility AS target USING Computed source ON target.ExamID=source.ExamID AND target.StudentID=source.StudentID
WHEN MATCHED THEN UPDATE SET AttendancePercent=source.AttendancePercent,OutstandingFees=source.OutstandingFees,
 IsEligible=CASE WHEN target.IsManualOverride=1 THEN target.IsEligible ELSE CASE WHEN source.IsEligible=1 AND (source.RequireHomeworkClearance=0 OR target.HomeworkCleared=1) AND (source.RequireDisciplinaryClearance=0 OR target.DisciplineCleared=1) THEN 1 ELSE 0 END END,
 Reason=CASE WHEN target.IsManualOverride=1 THEN target.Reason ELSE NULLIF(CONCAT_WS(N'; ',source.Reason,CASE WHEN source.RequireHomeworkClearance=1 AND target.HomeworkCleared=0 THEN N'Homework not cleared' END,CASE WHEN source.RequireDisciplinaryClearance=1 AND target.DisciplineCleared=0 THEN N'Disciplinary clearance required' END),N'') END,
 ModifiedAt=SYSUTCDATETIME()
WHEN NOT MATCHED THEN INSERT (ExamID,StudentID,AttendancePercent,OutstandingFees,IsEligible,Reason)
 VALUES (source.ExamID,source.StudentID,source.AttendancePercent,source.OutstandingFees,CASE WHEN source.IsEligible=1 AND source.RequireHomeworkClearance=0 AND source.RequireDisciplinaryClearance=0 THEN 1 ELSE 0 END,
 NULLIF(CONCAT_WS(N'; ',source.Reason,CASE WHEN source.RequireHomeworkClearance=1 THEN N'Homework not cleared' END,CASE WHEN source.RequireDisciplinaryClearance=1 THEN N'Disciplinary clearance required' END),N''));

;WITH Students AS (SELECT DISTINCT se.StudentID FROM academic.ExamSubjectEligibility se INNER JOIN academic.Exam e ON e.ExamID=se.ExamID WHERE e.ExamTermID=@ExamTermId),
Eligibility AS (SELECT st.StudentID,MIN(se.AttendancePercent) AttendancePercent,MAX(se.OutstandingFees) OutstandingFees,
 CASE WHEN MIN(CONVERT(int,se.IsEligible))=1 THEN N'Eligible' ELSE N'Ineligible' END EligibilityStatus
 FROM Students st INNER JOIN academic.ExamSubjectEligibility se ON se.StudentID=st.StudentID INNER JOIN academic.Exam e ON e.ExamID=se.ExamID AND e.ExamTermID=@ExamTermId GROUP BY st.StudentID)
MERGE academic.ExamAdmitCard AS target USING Eligibility source ON target.ExamTermID=@ExamTermId AND target.StudentID=source.StudentID
WHEN MATCHED THEN UPDATE SET AttendancePercent=source.AttendancePercent,OutstandingFees=source.OutstandingFees,EligibilityStatus=source.EligibilityStatus,IssuedAt=SYSUTCDATETIME(),IssuedByStaffID=@IssuedByStaffId,IsReissued=0
WHEN NOT MATCHED THEN INSERT (ExamTermID,StudentID,CardNumber,BarcodeValue,AttendancePercent,OutstandingFees,EligibilityStatus,IssuedAt,IssuedByStaffID)
VALUES (@ExamTermId,source.StudentID,CONCAT(N'ADM-',@ExamTermId,N'-',source.StudentID),CONCAT(N'EMS|',@ExamTermId,N'|',source.StudentID),source.AttendancePercent,source.OutstandingFees,source.EligibilityStatus,SYSUTCDATETIME(),@IssuedByStaffId);";
        // Dapper binds the four members of the anonymous object by name to @ExamTermId,
        // @MinimumAttendancePercent, @RequireFeeClearance and @IssuedByStaffId. Here is a trace
        // through the SQL. 18 present out of 24 sessions gives 100.0*18/24 = 75.00, which passes a
        // threshold of 75 because the test is >=. When fee clearance is required, any balance
        // above 0 fails the row and adds "Outstanding fee balance" to its reason.
        await connection.ExecuteAsync(new CommandDefinition(sql, new { request.ExamTermId, request.MinimumAttendancePercent, request.RequireFeeClearance, request.IssuedByStaffId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Card figures are the lowest subject attendance and the highest subject fee balance. A
        // student with subject rows at 80.00 and 70.00 gets 70.00 on the card, and one ineligible
        // subject makes the whole card Ineligible.
        return await GetEligibilityAsync(request.ExamTermId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs two queries and joins them in memory on StudentId. The first gives one row per admit
    /// card, and the second gives one row per subject eligibility row for the term. Output follows
    /// card order: EligibilityStatus as text, so Eligible comes before Ineligible, then
    /// StudentCode. Reading does not change any data.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamEligibilityResponse>> GetEligibilityAsync(long examTermId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The student name is FirstName, with a space and LastName added only when LastName is not
        // null. Students without a card are not returned, even when they have subject rows.
        var cards = (await connection.QueryAsync<AdmitCardInfo>(new CommandDefinition(@"SELECT s.StudentID AS StudentId,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,
 a.AttendancePercent,a.OutstandingFees,a.EligibilityStatus,a.CardNumber,a.BarcodeValue,a.IsReissued
FROM academic.ExamAdmitCard a INNER JOIN core.Student s ON s.StudentID=a.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
WHERE a.ExamTermID=@ExamTermId ORDER BY a.EligibilityStatus,s.StudentCode;", new { ExamTermId = examTermId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
        // This yields one row per subject. Hall and seat come from the allocation holding this
        // student's seat and are null when the student has no seat for the exam.
        // The subject name falls back to the exam name. GroupBy keeps query order,
        // so each student's subjects stay sorted by date.
        var subjectsByStudent = (await connection.QueryAsync<AdmitCardSubjectInfo>(new CommandDefinition(@"SELECT se.StudentID,e.ExamID,e.ExamDate,ISNULL(sub.SubjectName,e.ExamName) SubjectName,se.IsEligible,se.Reason,h.HallName,seat.SeatRow,seat.SeatColumn,seat.SeatNumber
FROM academic.ExamSubjectEligibility se INNER JOIN academic.Exam e ON e.ExamID=se.ExamID
LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID
LEFT JOIN (academic.ExamRoomAllocation allocation INNER JOIN academic.ExamSeat seat ON seat.ExamRoomAllocationID=allocation.ExamRoomAllocationID)
 ON allocation.ExamID=e.ExamID AND seat.StudentID=se.StudentID
LEFT JOIN academic.ExamHall h ON h.ExamHallID=allocation.ExamHallID
WHERE e.ExamTermID=@ExamTermId
ORDER BY se.StudentID,e.ExamDate,sub.SubjectName;", new { ExamTermId = examTermId }, cancellationToken: cancellationToken)).ConfigureAwait(false))
            .GroupBy(subject => subject.StudentId)
            .ToDictionary(group => group.Key, group => group.Select(subject => new AdmitCardSubjectEligibilityResponse(subject.ExamId, DateOnly.FromDateTime(subject.ExamDate), subject.SubjectName, subject.IsEligible, subject.Reason, subject.HallName, subject.SeatRow, subject.SeatColumn, subject.SeatNumber)).ToArray());
        // GetValueOrDefault yields null for a student with a card but no subject rows. The ?? then
        // substitutes an empty array, so the subject list in each response is never null.
        return cards.Select(card => new ExamEligibilityResponse(card.StudentId, card.StudentCode, card.StudentName, card.AttendancePercent, card.OutstandingFees, card.EligibilityStatus, card.CardNumber, card.BarcodeValue, card.IsReissued, subjectsByStudent.GetValueOrDefault(card.StudentId) ?? Array.Empty<AdmitCardSubjectEligibilityResponse>())).ToArray();
    }

    /// <summary>
    /// Lists every published exam of the term with its rule, and nothing is written. An exam
    /// without a stored rule shows defaults: 75 percent attendance, fee clearance required, and
    /// homework and discipline clearance not required. These defaults exist only in this output.
    /// GenerateAdmitCardsAsync seeds missing rules from its request instead.
    /// </summary>
    public async Task<IReadOnlyCollection<SubjectEligibilityRuleResponse>> GetSubjectEligibilityRulesAsync(long examTermId, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // @StaffID stays null when the user has no linked staff record. Every staff-based test
        // then compares against null and fails, so only @IsAdmin can set CanModify for that user.
        // The subject-teacher test needs e.SubjectID to equal the assignment's subject, so an exam
        // with no subject can only be unlocked by the other paths. An assignment with a null
        // SectionID covers every section of its campus and grade.
        const string sql = "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n"
            + "SELECT e.ExamID,e.ExamTermID,e.ExamName,ISNULL(sub.SubjectName,e.ExamName) SubjectName,g.GradeName,sec.SectionName,\n"
            + " ISNULL(r.MinimumAttendancePercent,75) MinimumAttendancePercent,ISNULL(r.RequireHomeworkClearance,0) RequireHomeworkClearance,\n"
            + " ISNULL(r.RequireFeeClearance,1) RequireFeeClearance,ISNULL(r.RequireDisciplinaryClearance,0) RequireDisciplinaryClearance,\n"
            + " CAST(CASE WHEN @IsAdmin=1 OR EXISTS (SELECT 1 FROM core.Staff st INNER JOIN core.StaffDesignation d ON d.DesignationID=st.DesignationID WHERE st.StaffID=@StaffID AND d.DesignationName LIKE N'%Principal%')\n"
            + "  OR EXISTS (SELECT 1 FROM academic.SubjectTeacherAssignment sta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=sta.AcademicYearID WHERE sta.StaffID=@StaffID AND sta.CampusID=e.CampusID AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID AND et.ExamTermID=e.ExamTermID)\n"
            + "  OR EXISTS (SELECT 1 FROM academic.ClassTeacherAssignment cta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=cta.AcademicYearID WHERE cta.StaffID=@StaffID AND cta.IsHomeroomTeacher=1 AND cta.CampusID=e.CampusID AND cta.GradeLevelID=e.GradeLevelID AND (cta.SectionID IS NULL OR cta.SectionID=e.SectionID) AND et.ExamTermID=e.ExamTermID) THEN 1 ELSE 0 END AS bit) CanModify\n"
            + "FROM academic.Exam e INNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID LEFT JOIN core.Section sec ON sec.SectionID=e.SectionID\n"
            + "LEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID LEFT JOIN academic.ExamSubjectEligibilityRule r ON r.ExamID=e.ExamID\n"
            + "WHERE e.ExamTermID=@ExamTermId AND e.IsPublished=1 ORDER BY e.ExamDate,g.GradeName,sec.SectionName,sub.SubjectName;";
        // Each row becomes one response, with CanModify computed for this user per exam. The
        // caller must gate editing on it, because this method itself rejects no one.
        return (await connection.QueryAsync<SubjectEligibilityRuleResponse>(new CommandDefinition(sql, new { ExamTermId = examTermId, UserId = userId, IsAdmin = isAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Upserts one exam's rule after the access check and records the acting staff member as the
    /// modifier. Stored eligibility rows and cards are not recomputed here. The new thresholds and
    /// clearance flags take effect the next time GenerateAdmitCardsAsync runs for the term, because
    /// that step reads this per-exam rule. The exam does not have to be published.
    /// </summary>
    public async Task<ExamWorkflowResponse> SaveSubjectEligibilityRuleAsync(long examId, SaveSubjectEligibilityRuleRequest request, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        // Uses the same 0 to 100 inclusive check as admit-card generation, and the database is not
        // touched when it fails.
        if (request.MinimumAttendancePercent is < 0 or > 100) throw new ArgumentException("Minimum attendance must be between 0 and 100.");

        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The IF NOT EXISTS also fails when no exam has @ExamId, so an unknown exam gets the same
        // 51020 error as an unassigned user. THROW ends the batch before the MERGE, and the error
        // reaches the caller as an exception from ExecuteScalarAsync.
        const string sql = "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n"
                     + "IF NOT EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamID=@ExamId AND (@IsAdmin=1\n"
                     + " OR EXISTS (SELECT 1 FROM core.Staff st INNER JOIN core.StaffDesignation d ON d.DesignationID=st.DesignationID WHERE st.StaffID=@StaffID AND d.DesignationName LIKE N'%Principal%')\n"
                     + " OR EXISTS (SELECT 1 FROM academic.SubjectTeacherAssignment sta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=sta.AcademicYearID WHERE sta.StaffID=@StaffID AND sta.CampusID=e.CampusID AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID AND et.ExamTermID=e.ExamTermID)\n"
                     + " OR EXISTS (SELECT 1 FROM academic.ClassTeacherAssignment cta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=cta.AcademicYearID WHERE cta.StaffID=@StaffID AND cta.IsHomeroomTeacher=1 AND cta.CampusID=e.CampusID AND cta.GradeLevelID=e.GradeLevelID AND (cta.SectionID IS NULL OR cta.SectionID=e.SectionID) AND et.ExamTermID=e.ExamTermID)))\n"
            + " THROW 51020,'You are not assigned to modify eligibility for this subject.',1;\n"
            + "MERGE academic.ExamSubjectEligibilityRule target USING (SELECT @ExamId ExamID) source ON target.ExamID=source.ExamID\nWHEN MATCHED THEN UPDATE SET MinimumAttendancePercent=@MinimumAttendancePercent,RequireHomeworkClearance=@RequireHomeworkClearance,RequireFeeClearance=@RequireFeeClearance,RequireDisciplinaryClearance=@RequireDisciplinaryClearance,ModifiedByStaffID=@StaffID,ModifiedAt=SYSUTCDATETIME()\nWHEN NOT MATCHED THEN INSERT (ExamID,MinimumAttendancePercent,RequireHomeworkClearance,RequireFeeClearance,RequireDisciplinaryClearance,ModifiedByStaffID) VALUES (@ExamId,@MinimumAttendancePercent,@RequireHomeworkClearance,@RequireFeeClearance,@RequireDisciplinaryClearance,@StaffID);\n"
                     + "SELECT 1;";
        // The trailing SELECT 1 is the scalar read here, so a successful save always reports 1
        // together with the Saved status. A denied or failed save throws instead of returning a
        // response.
        return new ExamWorkflowResponse(await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new { ExamId = examId, request.MinimumAttendancePercent, request.RequireHomeworkClearance, request.RequireFeeClearance, request.RequireDisciplinaryClearance, UserId = userId, IsAdmin = isAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false), "Saved", "Subject eligibility criteria saved successfully.");
    }

    /// <summary>
    /// Returns the stored eligibility rows for one exam, ordered by StudentCode, behind the same
    /// access test as saving a rule, including its modify-worded error. The list stays empty until
    /// GenerateAdmitCardsAsync has created rows for the exam.
    /// </summary>
    public async Task<IReadOnlyCollection<SubjectEligibilityStudentResponse>> GetSubjectEligibilityStudentsAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // HomeworkCleared and DisciplineCleared are the stored flags that the eligibility update
        // in GenerateAdmitCardsAsync reads when a rule requires those clearances. IsManualOverride
        // marks rows whose IsEligible and Reason that step keeps unchanged.
        const string sql = "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n"
                     + "IF NOT EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamID=@ExamId AND (@IsAdmin=1\n"
                     + " OR EXISTS (SELECT 1 FROM core.Staff st INNER JOIN core.StaffDesignation d ON d.DesignationID=st.DesignationID WHERE st.StaffID=@StaffID AND d.DesignationName LIKE N'%Principal%')\n"
                     + " OR EXISTS (SELECT 1 FROM academic.SubjectTeacherAssignment sta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=sta.AcademicYearID WHERE sta.StaffID=@StaffID AND sta.CampusID=e.CampusID AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID AND et.ExamTermID=e.ExamTermID)\n"
                     + " OR EXISTS (SELECT 1 FROM academic.ClassTeacherAssignment cta INNER JOIN academic.ExamTerm et ON et.AcademicYearID=cta.AcademicYearID WHERE cta.StaffID=@StaffID AND cta.IsHomeroomTeacher=1 AND cta.CampusID=e.CampusID AND cta.GradeLevelID=e.GradeLevelID AND (cta.SectionID IS NULL OR cta.SectionID=e.SectionID) AND et.ExamTermID=e.ExamTermID)))\n"
                     + " THROW 51020,'You are not assigned to modify eligibility for this subject.',1;\n"
                     + "SELECT se.ExamID,se.StudentID,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,\n"
                     + " se.AttendancePercent,se.OutstandingFees,se.HomeworkCleared,se.DisciplineCleared,se.IsEligible,se.Reason,se.IsManualOverride,se.OverrideReason\n"
                     + "FROM academic.ExamSubjectEligibility se INNER JOIN core.Student s ON s.StudentID=se.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID\n"
                     + "WHERE se.ExamID=@ExamId ORDER BY s.StudentCode;";
        // A denied user or an unknown exam raises the 51020 error here. An exam with no rows
        // yields an empty array rather than null.
        return (await connection.QueryAsync<SubjectEligibilityStudentResponse>(new CommandDefinition(sql, new { ExamId = examId, UserId = userId, IsAdmin = isAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }
}
