/*
 * Builds and reads term report cards. Generation first refuses any term with an unapproved exam.
 * It then totals each student's approved marks, picks a grade scheme, ranks students and computes
 * attendance, and upserts Draft rows into academic.ReportCard in one SQL batch. Publishing moves
 * only Draft rows to Published. The list, printable and analytics reads all work from those stored
 * rows. Each method opens its own connection through the base repository, so no state is shared
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Returns the freshly stored cards by calling GetReportCardsAsync after the batch, so the
    /// caller sees every card of the term, including ones this run did not touch.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamReportCardResponse>> GenerateReportCardsAsync(GenerateReportCardsRequest request, CancellationToken cancellationToken)
    {
        // The connection stays open until the method returns, so the read-back call below holds a
        // second connection while this one is still open.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // THROW aborts the batch, so ExecuteAsync raises an error and nothing is merged when any
        // exam is not Approved. The scheme fallback prefers a scheme for the exam's campus over a
        // campus-less one, then the lowest id. DENSE_RANK gives ties one place without gaps, so
        // 90, 90, 85 rank 1, 1, 2. Attendance counts only the student's own records in campus
        // sessions inside the term dates; 18 present of 20 gives 90.00, and no records give 0.
        // Matched rows are reset to Draft, and cards for students missing from the source are left
        // as they were.
        const string sql = """
IF EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamTermID=@ExamTermId AND e.Status<>N'Approved')
    THROW 51004, 'All exams in the term must be approved before report cards are generated.', 1;
;WITH Scores AS (
 SELECT em.StudentID,et.AcademicYearID,ISNULL(et.GradeSchemeID,(
        SELECT TOP (1) s.GradeSchemeID
        FROM academic.ExamGradeScheme s
        WHERE s.AcademicYearID=et.AcademicYearID
          AND (s.CampusID IS NULL OR s.CampusID=e.CampusID)
        ORDER BY CASE WHEN s.CampusID=e.CampusID THEN 0 ELSE 1 END, s.GradeSchemeID
    )) AS GradeSchemeID,e.CampusID,e.GradeLevelID,s.CurrentSectionID AS SectionID,SUM(ISNULL(em.TotalMarks,0)) TotalMarks,SUM(e.MaxMarks) MaximumMarks
 FROM academic.ExamMark em INNER JOIN academic.Exam e ON e.ExamID=em.ExamID INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID INNER JOIN core.Student s ON s.StudentID=em.StudentID
 WHERE e.ExamTermID=@ExamTermId AND em.WorkflowStatus=N'Approved' GROUP BY em.StudentID,et.AcademicYearID,et.GradeSchemeID,e.CampusID,e.GradeLevelID,s.CurrentSectionID),
Totals AS (SELECT *,CAST(CASE WHEN MaximumMarks=0 THEN 0 ELSE TotalMarks*100/MaximumMarks END AS decimal(5,2)) Percentage FROM Scores),
Ranked AS (SELECT *,DENSE_RANK() OVER (PARTITION BY CampusID,GradeLevelID,SectionID ORDER BY Percentage DESC) PositionInClass FROM Totals),
Attendance AS (
 SELECT r.StudentID,r.CampusID,CAST(CASE WHEN COUNT(sa.StudentAttendanceID)=0 THEN 0 ELSE 100.0*SUM(CASE WHEN UPPER(sa.Status)=N'PRESENT' THEN 1 ELSE 0 END)/COUNT(sa.StudentAttendanceID) END AS decimal(5,2)) AttendancePercent
 FROM Ranked r INNER JOIN academic.ExamTerm et ON et.ExamTermID=@ExamTermId
 LEFT JOIN attendance.AttendanceSession ats ON ats.CampusID=r.CampusID AND (et.StartDate IS NULL OR ats.AttendanceDate>=et.StartDate) AND (et.EndDate IS NULL OR ats.AttendanceDate<=et.EndDate)
 LEFT JOIN attendance.StudentAttendance sa ON sa.AttendanceSessionID=ats.AttendanceSessionID AND sa.StudentID=r.StudentID
 GROUP BY r.StudentID,r.CampusID),
ReportSource AS (SELECT r.*,ISNULL(a.AttendancePercent,0) AttendancePercent FROM Ranked r LEFT JOIN Attendance a ON a.StudentID=r.StudentID AND a.CampusID=r.CampusID)
MERGE academic.ReportCard target USING ReportSource source ON target.StudentID=source.StudentID AND target.ExamTermID=@ExamTermId
WHEN MATCHED THEN UPDATE SET TotalMarks=source.TotalMarks,Percentage=source.Percentage,GradeName=(SELECT TOP 1 gs.GradeName FROM academic.ExamGradeScale gs WHERE gs.GradeSchemeID=source.GradeSchemeID AND source.Percentage BETWEEN gs.MinPercent AND gs.MaxPercent ORDER BY gs.MinPercent DESC),PositionInClass=source.PositionInClass,AttendancePercent=source.AttendancePercent,GeneratedAt=SYSUTCDATETIME(),GeneratedByStaffID=@GeneratedByStaffId,Status=N'Draft',VerificationCode=CONVERT(varchar(64),HASHBYTES('SHA2_256',CONCAT(source.StudentID,N'|',@ExamTermId,N'|',source.Percentage)),2)
WHEN NOT MATCHED THEN INSERT (AcademicYearID,CampusID,GradeLevelID,SectionID,StudentID,ExamTermID,TotalMarks,Percentage,GradeName,PositionInClass,AttendancePercent,GeneratedByStaffID,Status,VerificationCode)
VALUES (source.AcademicYearID,source.CampusID,source.GradeLevelID,source.SectionID,source.StudentID,@ExamTermId,source.TotalMarks,source.Percentage,(SELECT TOP 1 gs.GradeName FROM academic.ExamGradeScale gs WHERE gs.GradeSchemeID=source.GradeSchemeID AND source.Percentage BETWEEN gs.MinPercent AND gs.MaxPercent ORDER BY gs.MinPercent DESC),source.PositionInClass,source.AttendancePercent,@GeneratedByStaffId,N'Draft',CONVERT(varchar(64),HASHBYTES('SHA2_256',CONCAT(source.StudentID,N'|',@ExamTermId,N'|',source.Percentage)),2));
""";
        // Dapper binds the anonymous object's ExamTermId and GeneratedByStaffId to the @ExamTermId
        // and @GeneratedByStaffId parameters by name.
        await connection.ExecuteAsync(new CommandDefinition(sql, new { request.ExamTermId, request.GeneratedByStaffId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return await GetReportCardsAsync(request.ExamTermId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Publishing is idempotent: a second call finds no Draft rows and reports 0.
    /// </summary>
    public async Task<ExamWorkflowResponse> PublishReportCardsAsync(long examTermId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // @@ROWCOUNT is read right after the UPDATE, so it holds the number of cards moved from
        // Draft to Published.
        const string sql = "UPDATE academic.ReportCard SET Status=N'Published',PublishedAt=SYSUTCDATETIME() WHERE ExamTermID=@ExamTermId AND Status=N'Draft'; SELECT @@ROWCOUNT;";
        var rows = await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql, new { ExamTermId = examTermId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // For example, 3 updated rows give the message "3 report card(s) published."
        return new ExamWorkflowResponse(rows, "Published", $"{rows} report card(s) published.");
    }

    /// <summary>
    /// Cards whose student or person row is missing are dropped by the inner joins.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamReportCardResponse>> GetReportCardsAsync(long examTermId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Names join FirstName and LastName with a space only when LastName is present.
        // PositionInClass is ranked per section, so the ordering interleaves sections: all first
        // places come first, then seconds, with StudentCode breaking ties.
        const string sql = """
SELECT r.ReportCardID AS ReportCardId,r.StudentID AS StudentId,s.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,
 ISNULL(r.TotalMarks,0) TotalMarks,ISNULL(r.Percentage,0) Percentage,r.GradeName,r.PositionInClass,ISNULL(r.AttendancePercent,0) AttendancePercent,r.Status,ISNULL(r.VerificationCode,N'') VerificationCode
FROM academic.ReportCard r INNER JOIN core.Student s ON s.StudentID=r.StudentID INNER JOIN core.Person p ON p.PersonID=s.PersonID
WHERE r.ExamTermID=@ExamTermId ORDER BY r.PositionInClass,s.StudentCode;
""";
        // Column aliases match the response's property names so Dapper can map them; the array is
        // built before the connection is disposed.
        return (await connection.QueryAsync<ExamReportCardResponse>(new CommandDefinition(sql, new { ExamTermId = examTermId }, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// A null campusId, gradeLevelId or sectionId leaves that filter off.
    /// </summary>
    public async Task<IReadOnlyCollection<PrintableResultCardResponse>> GetPrintableReportCardsAsync(long examTermId, long? campusId, long? gradeLevelId, long? sectionId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The school name is the newest global Brand.Name setting by SettingID, or BelbeTro when
        // none exists. Both rankings run before the WHERE filters, so a card filtered to one
        // section still shows its place in the whole grade. The LEFT JOIN keeps cards without a
        // section, which then carry a null SectionName. The second result set works from approved
        // marks per subject. It ranks across campus and grade, and takes the highest-banded grade
        // that contains the percentage. Subject attendance is returned only when the grade's
        // SortOrder is greater than 10. TeacherRemarks is the largest non-empty remark per
        // subject.
        const string sql = """
DECLARE @SchoolName nvarchar(200)=COALESCE(
        (SELECT TOP (1) SettingValue FROM admin.SystemSetting WHERE SettingKey=N'Brand.Name' AND Scope=N'Global' ORDER BY SettingID DESC),
        N'BelbeTro');
;WITH CardBase AS (
 SELECT rc.ReportCardID,rc.StudentID,st.StudentCode,CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) StudentName,
                st.RollNumberCurrent RollNumber,@SchoolName SchoolName,et.TermName,c.CampusID,c.CampusName,g.GradeLevelID,g.GradeName,
                sec.SectionID,sec.SectionName,ISNULL(rc.TotalMarks,0) TotalMarks,ISNULL(rc.Percentage,0) Percentage,
                rc.GradeName OverallGrade,ISNULL(rc.AttendancePercent,0) AttendancePercent,rc.Remarks TeacherRemarks,
                ISNULL(rc.VerificationCode,N'') VerificationCode
 FROM academic.ReportCard rc
 INNER JOIN academic.ExamTerm et ON et.ExamTermID=rc.ExamTermID
 INNER JOIN core.Student st ON st.StudentID=rc.StudentID
 INNER JOIN core.Person p ON p.PersonID=st.PersonID
 INNER JOIN core.Campus c ON c.CampusID=rc.CampusID
 INNER JOIN core.GradeLevel g ON g.GradeLevelID=rc.GradeLevelID
 LEFT JOIN core.Section sec ON sec.SectionID=rc.SectionID
 WHERE rc.ExamTermID=@ExamTermId
), CardRanked AS (
 SELECT *,
                CAST(DENSE_RANK() OVER (PARTITION BY CampusID,GradeLevelID ORDER BY Percentage DESC) AS int) GradePosition,
                CAST(DENSE_RANK() OVER (PARTITION BY CampusID,GradeLevelID,SectionID ORDER BY Percentage DESC) AS int) SectionPosition
 FROM CardBase
)
SELECT StudentID,StudentCode,StudentName,RollNumber,SchoolName,TermName,CampusName,GradeName,SectionName,
             TotalMarks,Percentage,OverallGrade,GradePosition,SectionPosition,AttendancePercent,TeacherRemarks,VerificationCode
FROM CardRanked
WHERE (@CampusId IS NULL OR CampusID=@CampusId)
    AND (@GradeLevelId IS NULL OR GradeLevelID=@GradeLevelId)
    AND (@SectionId IS NULL OR SectionID=@SectionId)
ORDER BY GradeName,SectionName,SectionPosition,StudentCode;

;WITH SubjectScores AS (
 SELECT em.StudentID,e.CampusID,e.GradeLevelID,st.CurrentSectionID SectionID,e.SubjectID,sub.SubjectName,ISNULL(et.GradeSchemeID,(
        SELECT TOP (1) s.GradeSchemeID
        FROM academic.ExamGradeScheme s
        WHERE s.AcademicYearID=et.AcademicYearID
          AND (s.CampusID IS NULL OR s.CampusID=e.CampusID)
        ORDER BY CASE WHEN s.CampusID=e.CampusID THEN 0 ELSE 1 END, s.GradeSchemeID
    )) GradeSchemeID,
                SUM(ISNULL(em.TotalMarks,0)) ObtainedMarks,SUM(e.MaxMarks) MaximumMarks,
                MAX(NULLIF(em.Remarks,N'')) TeacherRemarks
 FROM academic.ExamMark em
 INNER JOIN academic.Exam e ON e.ExamID=em.ExamID
 INNER JOIN academic.ExamTerm et ON et.ExamTermID=e.ExamTermID
 INNER JOIN academic.Subject sub ON sub.SubjectID=e.SubjectID
 INNER JOIN core.Student st ON st.StudentID=em.StudentID
 WHERE e.ExamTermID=@ExamTermId AND em.WorkflowStatus=N'Approved'
 GROUP BY em.StudentID,e.CampusID,e.GradeLevelID,st.CurrentSectionID,e.SubjectID,sub.SubjectName,et.GradeSchemeID,et.AcademicYearID
), SubjectPercentages AS (
 SELECT *,CAST(CASE WHEN MaximumMarks=0 THEN 0 ELSE ObtainedMarks*100.0/MaximumMarks END AS decimal(5,2)) Percentage
 FROM SubjectScores
), SubjectRanked AS (
 SELECT *,CAST(DENSE_RANK() OVER (PARTITION BY CampusID,GradeLevelID,SubjectID ORDER BY Percentage DESC) AS int) SubjectPosition
 FROM SubjectPercentages
), SubjectAttendance AS (
 SELECT sa.StudentID,ats.SubjectID,
                CAST(100.0*SUM(CASE WHEN UPPER(sa.Status)=N'PRESENT' THEN 1 ELSE 0 END)/NULLIF(COUNT(*),0) AS decimal(5,2)) AttendancePercent
 FROM attendance.StudentAttendance sa
 INNER JOIN attendance.AttendanceSession ats ON ats.AttendanceSessionID=sa.AttendanceSessionID
 INNER JOIN academic.ExamTerm et ON et.ExamTermID=@ExamTermId
 WHERE ats.SubjectID IS NOT NULL
     AND (et.StartDate IS NULL OR ats.AttendanceDate>=et.StartDate)
     AND (et.EndDate IS NULL OR ats.AttendanceDate<=et.EndDate)
 GROUP BY sa.StudentID,ats.SubjectID
)
SELECT ranked.StudentID,ranked.SubjectID,ranked.SubjectName,ranked.MaximumMarks,ranked.ObtainedMarks,ranked.Percentage,
             scale.GradeName,ranked.SubjectPosition,
             CASE WHEN grade.SortOrder>10 THEN attendance.AttendancePercent ELSE NULL END AttendancePercent,
             ranked.TeacherRemarks
FROM SubjectRanked ranked
INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=ranked.GradeLevelID
LEFT JOIN SubjectAttendance attendance ON attendance.StudentID=ranked.StudentID AND attendance.SubjectID=ranked.SubjectID
OUTER APPLY (
 SELECT TOP (1) gs.GradeName FROM academic.ExamGradeScale gs
 WHERE gs.GradeSchemeID=ranked.GradeSchemeID AND ranked.Percentage BETWEEN gs.MinPercent AND gs.MaxPercent
 ORDER BY gs.MinPercent DESC
) scale
WHERE (@CampusId IS NULL OR ranked.CampusID=@CampusId)
    AND (@GradeLevelId IS NULL OR ranked.GradeLevelID=@GradeLevelId)
    AND (@SectionId IS NULL OR ranked.SectionID=@SectionId)
ORDER BY ranked.StudentID,ranked.SubjectName;
""";
        // The two SELECTs come back as two result sets and must be read in this order: cards, then
        // subjects.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(sql, new { ExamTermId = examTermId, CampusId = campusId, GradeLevelId = gradeLevelId, SectionId = sectionId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Cards keep the SQL ordering: grade, section, section position, then student code.
        var cards = (await grid.ReadAsync<PrintableResultCardRow>().ConfigureAwait(false)).ToArray();
        // A lookup returns an empty sequence for a missing key, so a card with no subject rows
        // gets an empty subject array rather than an error.
        var subjects = (await grid.ReadAsync<PrintableResultSubjectRow>().ConfigureAwait(false)).ToLookup(subject => subject.StudentId);
        // The subjects within each student keep the SQL order by subject name, because ToLookup
        // preserves source order inside each group.
        return cards.Select(card => new PrintableResultCardResponse(card.StudentId,card.StudentCode,card.StudentName,card.RollNumber,card.SchoolName,card.TermName,card.CampusName,card.GradeName,card.SectionName,card.TotalMarks,card.Percentage,card.OverallGrade,card.GradePosition,card.SectionPosition,card.AttendancePercent,card.TeacherRemarks,card.VerificationCode,subjects[card.StudentId].Select(subject=>new PrintableResultSubjectResponse(subject.SubjectId,subject.SubjectName,subject.MaximumMarks,subject.ObtainedMarks,subject.Percentage,subject.GradeName,subject.SubjectPosition,subject.AttendancePercent,subject.TeacherRemarks)).ToArray())).ToArray();
    }

    /// <summary>
    /// Works from stored report cards of any status, so Draft cards are counted as well as
    /// Published ones.
    /// </summary>
    public async Task<ExamAnalyticsResponse> GetAnalyticsAsync(long examTermId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A pass is a percentage of 50 or more. For example, 30 passes among 40 cards give a
        // PassPercent of 75.00. A card with a null Percentage adds to Students but to neither
        // Passed nor Failed, and AVG, MAX and MIN skip it.
        const string sql = """
SELECT COUNT(*) Students,SUM(CASE WHEN Percentage>=50 THEN 1 ELSE 0 END) Passed,SUM(CASE WHEN Percentage<50 THEN 1 ELSE 0 END) Failed,
 CAST(CASE WHEN COUNT(*)=0 THEN 0 ELSE 100.0*SUM(CASE WHEN Percentage>=50 THEN 1 ELSE 0 END)/COUNT(*) END AS decimal(5,2)) PassPercent,
 CAST(ISNULL(AVG(Percentage),0) AS decimal(5,2)) AveragePercent,CAST(ISNULL(MAX(Percentage),0) AS decimal(5,2)) HighestPercent,CAST(ISNULL(MIN(Percentage),0) AS decimal(5,2)) LowestPercent
FROM academic.ReportCard WHERE ExamTermID=@ExamTermId;
""";
        // An aggregate without GROUP BY always yields exactly one row, so QuerySingleAsync does
        // not fail on a term with no cards.
        return await connection.QuerySingleAsync<ExamAnalyticsResponse>(new CommandDefinition(sql, new { ExamTermId = examTermId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Turns null, empty or whitespace-only text into null and trims anything else, so "  A  "
    /// becomes "A".
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// As a record it compares by value, so two instances with the same year id and term name are
    /// equal.
    /// </summary>
    private sealed record IntelligentTermInfo(long AcademicYearId, string TermName);

    /// <summary>
    /// As a record it compares by value, so two instances with the same section id and name are
    /// equal.
    /// </summary>
    private sealed record IntelligentSectionInfo(long SectionId, string SectionName);

    private sealed partial record IntelligentSubjectInfo(long SubjectId, string SubjectName, decimal MaxMarks, int SortOrder);
}
