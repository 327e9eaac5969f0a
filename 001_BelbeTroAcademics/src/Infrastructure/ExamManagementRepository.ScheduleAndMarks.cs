/*
 * Runs the exam schedule and marks workflow against SQL Server through Dapper. Each public method
 * opens its own connection with OpenConnectionAsync and sends one T-SQL batch that enforces both
 * the state rules and access rules, raising THROW errors 51001 to 51022, which reach the caller as
 * SQL exceptions. Exams go from Draft to Published, and only unpublished drafts can be deleted.
 * Marks follow their own path: SaveMarksAsync writes Draft rows, LockMarksAsync moves them to
 * Submitted once the exam date has passed, and ApproveResultsAsync moves Submitted rows to
 * Approved. The exam's Status becomes MarksSubmitted and then Approved along the way.
 */
using System.Data;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Removes every unpublished draft exam in a term, campus and grade scope at once. Serializable
    /// isolation keeps range locks until the commit, so the rows the existence checks looked at
    /// stay the same when the DELETE runs.
    /// </summary>
    public async Task<ExamWorkflowResponse> DeleteDraftDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken)
    {
        // Validation runs before a connection opens, so a missing term or campus fails with
        // ArgumentException and never reaches the database.
        ValidateDatesheetScope(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            // The checks run in order: 51020 if nothing matches the scope, then 51022 if any
            // matching exam has marks or room allocations. The delete is therefore all or nothing.
            // Three clean drafts give deleted = 3, but if one of them has a mark row, none are
            // removed. SELECT @@ROWCOUNT returns the DELETE's count.
            var deleted = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
                "IF NOT EXISTS (SELECT 1 FROM academic.Exam WHERE ExamTermID=@ExamTermId AND CampusID=@CampusId AND Status=N'Draft' AND IsPublished=0 AND (@AllGrades=1 OR GradeLevelID IN @GradeLevelIds))\n    THROW 51020, 'No unpublished draft datesheet entries were found in the selected scope.', 1;\nIF EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamTermID=@ExamTermId AND e.CampusID=@CampusId AND (@AllGrades=1 OR e.GradeLevelID IN @GradeLevelIds)\n    AND e.Status=N'Draft' AND e.IsPublished=0\n    AND (EXISTS (SELECT 1 FROM academic.ExamMark m WHERE m.ExamID=e.ExamID) OR EXISTS (SELECT 1 FROM academic.ExamRoomAllocation a WHERE a.ExamID=e.ExamID)))\n    THROW 51022, 'The selected datesheet has marks or seating records and cannot be deleted.', 1;\nDELETE FROM academic.Exam WHERE ExamTermID=@ExamTermId AND CampusID=@CampusId AND Status=N'Draft' AND IsPublished=0 AND (@AllGrades=1 OR GradeLevelID IN @GradeLevelIds);\nSELECT @@ROWCOUNT;",
                ScopeParameters(request),
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Commit runs only after the batch returns. A THROW inside the batch surfaces as an
            // exception and goes to the catch instead.
            transaction.Commit();
            return new ExamWorkflowResponse(deleted, "Deleted", $"{deleted} draft datesheet entries deleted successfully.");
        }
        catch
        {
            // The bare throw after the rollback passes the original SQL error, with its number and
            // message, on to the caller.
            transaction.Rollback();
            throw;
        }
    }

    private static void ValidateDatesheetScope(DatesheetScopeRequest request)
    {
        // GradeLevelIds is not checked here. An empty list means all grades.
        if (request.ExamTermId <= 0 || request.CampusId <= 0)
            throw new ArgumentException("Term and campus are required.");
    }

    /// <summary>
    /// AllGrades comes from the raw list count, before filtering. A list of [0, -1] therefore gives
    /// AllGrades false and an empty id array, so no grade matches and the batch throws 51020.
    /// Duplicates are dropped, so [4, 4, 7] is sent as [4, 7].
    /// </summary>
    private static object ScopeParameters(DatesheetScopeRequest request) => new
    {
        request.ExamTermId,
        request.CampusId,
        GradeLevelIds = request.GradeLevelIds.Where(id => id > 0).Distinct().ToArray(),
        AllGrades = request.GradeLevelIds.Count == 0
    };

    /// <summary>
    /// The Draft and unpublished checks live in the UPDATE's WHERE clause. A missing exam, an exam
    /// that is already published, or any other status updates zero rows and raises 51021. The
    /// response count is fixed at 1 because every other outcome throws.
    /// </summary>
    public async Task<ExamWorkflowResponse> PublishScheduleAsync(long examId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE academic.Exam SET Status = N'Published', IsPublished = 1\nWHERE ExamID = @ExamId AND Status = N'Draft' AND IsPublished = 0;\nIF @@ROWCOUNT = 0 THROW 51021, 'Only draft scheduled exams can be published.', 1;",
            new { ExamId = examId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new ExamWorkflowResponse(1, "Published", "Scheduled exam published successfully.");
    }

    /// <summary>
    /// Deletes one exam only if it exists, is still an unpublished Draft, and has no marks or
    /// seating rows. The response count is fixed at 1 because each failing case throws first.
    /// </summary>
    public async Task<ExamWorkflowResponse> DeleteScheduleAsync(long examId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The existence check runs first, so an unknown id gives 51020 rather than being reported
        // as a state error (51021).
        await connection.ExecuteAsync(new CommandDefinition(
            "IF NOT EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId)\n    THROW 51020, 'The scheduled exam was not found.', 1;\nIF EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId AND (IsPublished = 1 OR Status <> N'Draft'))\n    THROW 51021, 'Only draft scheduled exams can be deleted.', 1;\nIF EXISTS (SELECT 1 FROM academic.ExamMark WHERE ExamID = @ExamId)\n    OR EXISTS (SELECT 1 FROM academic.ExamRoomAllocation WHERE ExamID = @ExamId)\n    THROW 51022, 'This exam has marks or seating records and cannot be deleted.', 1;\nDELETE FROM academic.Exam WHERE ExamID = @ExamId;",
            new { ExamId = examId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new ExamWorkflowResponse(1, "Deleted", "Draft scheduled exam deleted successfully.");
    }

    /// <summary>
    /// Both ends of a range are checked. EndTime must be strictly after StartTime, so 09:00 to
    /// 09:00 fails. MaxMarks must be above zero. WeightagePercent is accepted from 0 to 100
    /// inclusive. SectionId and TeacherStaffId are not checked here.
    /// </summary>
    private static void ValidateSchedule(CreateExamScheduleRequest request)
    {
        if (request.ExamTermId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0 || request.SubjectId <= 0 ||
            string.IsNullOrWhiteSpace(request.ExamName))
            throw new ArgumentException("Term, campus, grade, subject, and exam name are required.");
        if (request.EndTime <= request.StartTime || request.MaxMarks <= 0 ||
            request.WeightagePercent is < 0 or > 100)
            throw new ArgumentException("End time, maximum marks, or weightage is invalid.");
    }

    /// <summary>
    /// Converts request values into types the SQL client binds. The DateOnly exam date becomes a
    /// DateTime at 00:00, and the TimeOnly start and end become TimeSpans. ExamName is trimmed, so
    /// " Midterm " is stored as "Midterm".
    /// </summary>
    private static object ScheduleParameters(long examId, CreateExamScheduleRequest request) => new
    {
        ExamId = examId,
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
    };

    public async Task<IReadOnlyCollection<ExamScheduleResponse>> GetMarkEntryExamsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // RegisteredStudents counts active students currently placed in the exam's campus and
        // grade, and also its section when one is set. Results list the newest exam dates first,
        // then sort by term, grade SortOrder, section and subject.
        return (await connection.QueryAsync<ExamScheduleResponse>(new CommandDefinition(
            "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\nSELECT e.ExamID AS ExamId,e.ExamTermID AS ExamTermId,et.TermName,e.CampusID AS CampusId,c.CampusName,\n e.GradeLevelID AS GradeLevelId,g.GradeName,e.SectionID AS SectionId,sec.SectionName,e.SubjectID AS SubjectId,sub.SubjectName,\n e.TeacherStaffID AS TeacherStaffId,CONCAT(tp.FirstName,CASE WHEN tp.LastName IS NULL THEN N'' ELSE N' '+tp.LastName END) AS TeacherName,\n e.ExamName,e.ExamDate,e.StartTime,e.EndTime,e.MaxMarks,e.WeightagePercent,e.Status,e.IsPublished,\n (SELECT COUNT(*) FROM core.Student student WHERE student.IsDeactivated=0 AND student.CurrentCampusID=e.CampusID AND student.CurrentGradeLevelID=e.GradeLevelID AND (e.SectionID IS NULL OR student.CurrentSectionID=e.SectionID)) AS RegisteredStudents\nFROM academic.Exam e INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID INNER JOIN core.Campus c ON c.CampusID=e.CampusID\nINNER JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID LEFT JOIN core.Section sec ON sec.SectionID=e.SectionID\nLEFT JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID LEFT JOIN core.Staff ts ON ts.StaffID=e.TeacherStaffID LEFT JOIN core.Person tp ON tp.PersonID=ts.PersonID\nWHERE @IsSuperAdmin = 1\n  OR EXISTS (\n        SELECT 1 FROM security.UserCampusAccess access\n        WHERE access.UserID = @UserId AND access.CampusID = e.CampusID AND access.IsActive = 1)\n  OR EXISTS (SELECT 1 FROM academic.SubjectTeacherAssignment sta WHERE sta.StaffID=@StaffID\n AND sta.AcademicYearID=et.AcademicYearID AND sta.CampusID=e.CampusID AND sta.GradeLevelID=e.GradeLevelID\n AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID\n AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate,'99991231'))\nORDER BY e.ExamDate DESC,et.TermName,g.SortOrder,sec.SectionName,sub.SubjectName;",
            new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// The batch first checks access: callers without canReviewAll need the same current subject
    /// assignment rule used by GetMarkEntryExamsAsync. It then returns a header result set and a
    /// student result set. The LEFT JOIN keeps students with no mark row, showing null marks and
    /// WorkflowStatus 'Draft'.
    /// </summary>
    public async Task<ExamMarkRosterResponse> GetMarkRosterAsync(long examId, long userId, bool canReviewAll, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Students are sorted by roll number as an integer first, so "2" comes before "10". Roll
        // numbers that are not numeric convert to NULL and sort ahead of numeric ones, and are
        // then ordered as text and by name.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(
            "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\nIF NOT EXISTS (SELECT 1 FROM academic.Exam e INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID WHERE e.ExamID=@ExamId AND (@CanReviewAll=1 OR EXISTS\n (SELECT 1 FROM academic.SubjectTeacherAssignment sta WHERE sta.StaffID=@StaffID AND sta.AcademicYearID=et.AcademicYearID AND sta.CampusID=e.CampusID\n  AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID\n  AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate,'99991231'))))\n THROW 51020,'You are not assigned to this exam subject.',1;\nSELECT TOP (1) e.ExamID AS ExamId, e.ExamName, e.MaxMarks, e.Status FROM academic.Exam e WHERE e.ExamID = @ExamId;\nSELECT s.StudentID AS StudentId, s.StudentCode,\n       CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS StudentName,\n       s.RollNumberCurrent AS RollNumber, m.TheoryMarks, m.PracticalMarks, m.TotalMarks, m.GradeName,\n       ISNULL(m.WorkflowStatus, N'Draft') AS WorkflowStatus, m.Remarks\nFROM academic.Exam e\nINNER JOIN core.Student s ON s.CurrentCampusID = e.CampusID AND s.CurrentGradeLevelID = e.GradeLevelID\n    AND (e.SectionID IS NULL OR s.CurrentSectionID = e.SectionID) AND s.IsDeactivated = 0\nINNER JOIN core.Person p ON p.PersonID = s.PersonID\nLEFT JOIN academic.ExamMark m ON m.ExamID = e.ExamID AND m.StudentID = s.StudentID AND m.SubjectID = e.SubjectID\nWHERE e.ExamID = @ExamId\nORDER BY TRY_CONVERT(int, s.RollNumberCurrent), s.RollNumberCurrent, p.FirstName, p.LastName;",
            new { ExamId = examId, UserId = userId, CanReviewAll = canReviewAll }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The header is read from the second result set. The access check throws inside the batch,
        // so an unassigned caller gets a SQL error rather than this exception.
        var header = await grid.ReadSingleOrDefaultAsync<ExamRosterHeader>().ConfigureAwait(false)
            ?? throw new InvalidOperationException("Exam was not found.");
        // Result sets have to be read in the order the batch selects them. Reading the rows before
        // the header would map the header result set onto roster rows.
        var rows = (await grid.ReadAsync<ExamMarkRosterRowResponse>().ConfigureAwait(false)).ToArray();
        return new ExamMarkRosterResponse(header.ExamId, header.ExamName, header.MaxMarks, header.Status, rows);
    }

    public async Task<ExamWorkflowResponse> SaveMarksAsync(SaveExamMarksRequest request, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        // An empty Marks list is rejected here, before any connection or authorization query.
        if (request.ExamId <= 0 || request.SubjectId <= 0 || request.Marks.Count == 0)
            throw new ArgumentException("Exam, subject, and marks are required.");
        // The grade scheme comes from the exam term. If the term has none, the query takes a
        // scheme for the same academic year, preferring one tied to the exam's campus over a
        // campus-wide one and breaking ties by lowest id. If no scheme exists, GradeSchemeId is
        // null and every saved row gets a null grade.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // When the authorization check fails, the batch throws 51020 before the SELECT runs. A
        // missing exam, or a SubjectId that does not match the exam, also fails the check, so the
        // InvalidOperationException is reached only when no row comes back.
        var context = await connection.QuerySingleOrDefaultAsync<ExamMarkHeader>(new CommandDefinition(
            "DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\nIF NOT EXISTS (SELECT 1 FROM academic.Exam e INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID WHERE e.ExamID=@ExamId AND e.SubjectID=@SubjectId AND (@IsAdmin=1 OR EXISTS\n (SELECT 1 FROM academic.SubjectTeacherAssignment sta WHERE sta.StaffID=@StaffID AND sta.AcademicYearID=et.AcademicYearID AND sta.CampusID=e.CampusID\n  AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID\n  AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate,'99991231'))))\n THROW 51020,'Only the assigned subject teacher can enter marks for this exam.',1;\nSELECT e.MaxMarks,ISNULL(et.GradeSchemeID,(\n    SELECT TOP (1) s.GradeSchemeID\n    FROM academic.ExamGradeScheme s\n    WHERE s.AcademicYearID=et.AcademicYearID\n      AND (s.CampusID IS NULL OR s.CampusID=e.CampusID)\n    ORDER BY CASE WHEN s.CampusID=e.CampusID THEN 0 ELSE 1 END, s.GradeSchemeID\n)) AS GradeSchemeId,@StaffID AS StaffId FROM academic.Exam e INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID WHERE e.ExamID=@ExamId;",
            new { request.ExamId, request.SubjectId, UserId = userId, IsAdmin = isAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false) ?? throw new InvalidOperationException("Exam was not found.");
        // Null theory or practical marks count as zero, so a row with both null passes and is
        // stored with a total of 0. MaxMarks here is read from the exam itself, never from the
        // request.
        if (request.Marks.Any(mark => mark.TheoryMarks is < 0 || mark.PracticalMarks is < 0 || ((mark.TheoryMarks ?? 0) + (mark.PracticalMarks ?? 0)) > context.MaxMarks))
            throw new ArgumentException($"Marks must be between 0 and {context.MaxMarks}.");
        // The transaction starts only after the authorization query and range checks, so those
        // reads hold no transaction locks.
        using var transaction = connection.BeginTransaction();
        try
        {
            // For each row, the batch computes Total as theory plus practical, with null counted
            // as 0, and Percent as Total times 100 divided by MaxMarks. For example, theory 35 and
            // practical 12.5 out of 50 give 47.5 and 95.00. The grade is the scale row whose
            // MinPercent to MaxPercent range contains Percent, and the highest MinPercent wins
            // where ranges overlap. The MERGE inserts new rows as Draft. Its update branch leaves
            // WorkflowStatus as it was, and EnteredByStaffID is null for a user with no staff row.
            foreach (var mark in request.Marks)
            {
                // Each row is checked and upserted inside the shared transaction. One Submitted or
                // Approved row throws 51001, and the rollback then undoes every row already saved
                // in this batch. A student listed twice in the request is written twice, and the
                // later entry wins.
                await connection.ExecuteAsync(new CommandDefinition(
                    "IF EXISTS (SELECT 1 FROM academic.ExamMark WHERE ExamID=@ExamId AND StudentID=@StudentId AND SubjectID=@SubjectId AND WorkflowStatus IN (N'Submitted',N'Approved'))\n    THROW 51001, 'Submitted or approved marks cannot be edited.', 1;\nDECLARE @Total decimal(10,2)=ISNULL(@TheoryMarks,0)+ISNULL(@PracticalMarks,0);\nDECLARE @Percent decimal(5,2)=CASE WHEN @MaxMarks=0 THEN 0 ELSE @Total*100/@MaxMarks END;\nDECLARE @GradeName nvarchar(20), @GradePoint decimal(5,2);\nSELECT TOP (1) @GradeName=GradeName,@GradePoint=GradePoint FROM academic.ExamGradeScale WHERE GradeSchemeID=@GradeSchemeId AND @Percent BETWEEN MinPercent AND MaxPercent ORDER BY MinPercent DESC;\nMERGE academic.ExamMark AS target\nUSING (SELECT @ExamId ExamID,@StudentId StudentID,@SubjectId SubjectID) source\nON target.ExamID=source.ExamID AND target.StudentID=source.StudentID AND target.SubjectID=source.SubjectID\nWHEN MATCHED THEN UPDATE SET TheoryMarks=@TheoryMarks,PracticalMarks=@PracticalMarks,TotalMarks=@Total,GradeName=@GradeName,GradePoint=@GradePoint,Remarks=@Remarks,EnteredByStaffID=@EnteredByStaffId,EnteredAt=SYSUTCDATETIME()\nWHEN NOT MATCHED THEN INSERT (ExamID,StudentID,SubjectID,TheoryMarks,PracticalMarks,TotalMarks,GradeName,GradePoint,Remarks,EnteredByStaffID,WorkflowStatus)\nVALUES (@ExamId,@StudentId,@SubjectId,@TheoryMarks,@PracticalMarks,@Total,@GradeName,@GradePoint,@Remarks,@EnteredByStaffId,N'Draft');",
                    new { request.ExamId, request.SubjectId, mark.StudentId, mark.TheoryMarks, mark.PracticalMarks, Remarks = Clean(mark.Remarks), EnteredByStaffId = context.StaffId, context.MaxMarks, context.GradeSchemeId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // Commit runs only after every row's batch has succeeded.
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
        // The count is the number of request rows, not distinct students. Entries [A, A, B] report
        // "3 mark row(s) saved" even though only two rows exist.
        return new ExamWorkflowResponse(request.Marks.Count, "Draft", $"{request.Marks.Count} mark row(s) saved.");
    }

    /// <summary>
    /// This access check does not match a SubjectId from the request. The exam date must be
    /// strictly before today's UTC date, so an exam dated today or with no date raises 51002. Every
    /// Draft mark on the exam becomes Submitted, whoever entered it, and 51005 is raised when there
    /// are none. Only after that is the exam marked MarksSubmitted.
    /// </summary>
    public async Task<ExamWorkflowResponse> LockMarksAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The returned count is @@ROWCOUNT from the last statement, the Exam status update, so it
        // is at most one row. It is not the number of marks that moved to Submitted.
        var updated = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "    DECLARE @StaffID bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n    IF NOT EXISTS (SELECT 1 FROM academic.Exam e INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID WHERE e.ExamID=@ExamId AND (@IsAdmin=1 OR EXISTS\n     (SELECT 1 FROM academic.SubjectTeacherAssignment sta WHERE sta.StaffID=@StaffID AND sta.AcademicYearID=et.AcademicYearID AND sta.CampusID=e.CampusID\n      AND sta.GradeLevelID=e.GradeLevelID AND (sta.SectionID IS NULL OR sta.SectionID=e.SectionID) AND sta.SubjectID=e.SubjectID\n      AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate,'99991231'))))\n     THROW 51020,'Only the assigned subject teacher can submit and lock marks for this exam.',1;\nIF EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID=@ExamId AND (ExamDate IS NULL OR ExamDate >= CAST(SYSUTCDATETIME() AS date)))\n    THROW 51002, 'Marks can only be submitted after the exam date.', 1;\nUPDATE academic.ExamMark SET WorkflowStatus=N'Submitted',LockedAt=SYSUTCDATETIME() WHERE ExamID=@ExamId AND WorkflowStatus=N'Draft';\nIF @@ROWCOUNT=0 THROW 51005, 'No draft marks are available to submit.', 1;\nUPDATE academic.Exam SET Status=N'MarksSubmitted' WHERE ExamID=@ExamId;\nSELECT @@ROWCOUNT;",
            new { ExamId = examId, UserId = userId, IsAdmin = isAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new ExamWorkflowResponse(updated, "Submitted", "Marks locked and submitted for approval.");
    }

    /// <summary>
    /// Moves only Submitted marks to Approved and published, stamping ApprovedAt and an approver
    /// that may be null. It raises 51003 when none are found. The exam row is then set to Approved
    /// and published, whatever its previous Status was.
    /// </summary>
    public async Task<ExamWorkflowResponse> ApproveResultsAsync(long examId, long? approvedByStaffId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // @Count is captured right after the first UPDATE because the IF and the second UPDATE
        // that follow overwrite @@ROWCOUNT. With 28 submitted marks, the batch returns 28.
        var updated = await connection.ExecuteScalarAsync<int>(new CommandDefinition(
            "UPDATE academic.ExamMark SET WorkflowStatus=N'Approved',ApprovedAt=SYSUTCDATETIME(),ApprovedByStaffID=@ApprovedByStaffId,IsPublished=1 WHERE ExamID=@ExamId AND WorkflowStatus=N'Submitted';\nDECLARE @Count int=@@ROWCOUNT;\nIF @Count=0 THROW 51003, 'No submitted marks are available for approval.', 1;\nUPDATE academic.Exam SET Status=N'Approved',ApprovedAt=SYSUTCDATETIME(),ApprovedByStaffID=@ApprovedByStaffId,IsPublished=1 WHERE ExamID=@ExamId;\nSELECT @Count;",
            new { ExamId = examId, ApprovedByStaffId = approvedByStaffId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Unlike LockMarksAsync, which returns the single exam row's count, this count is the
        // number of marks approved.
        return new ExamWorkflowResponse(updated, "Approved", "Results approved and published.");
    }
}
