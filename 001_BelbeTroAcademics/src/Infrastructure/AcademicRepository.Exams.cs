/*
 * Reads and writes the exam side of the academic data: terms, exams, grade schemes with their
 * percentage bands, and per-subject student marks. Reads that can span campuses splice in a shared
 * access predicate, so a caller who is not a super admin sees only campuses where they have an
 * active access row. Most writes run as one SQL batch whose IF ... THROW checks raise errors 51010
 * to 51014, and a THROW stops the batch. Replacing a scheme's bands is the one operation here that
 * opens an explicit transaction.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// Exam terms, exams, grade schemes and bands, and single exam marks.
/// </summary>
public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    private const string CampusAccessSql = """
(@IsSuperAdmin = 1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access
    WHERE access.UserID = @UserId AND access.CampusID = {0} AND access.IsActive = 1))
""";

    public AcademicRepository(IBelbeTroDbConnectionFactory connectionFactory) : base(connectionFactory) { }

    /// <summary>
    /// Fills the placeholder with a column reference; for example, CampusAccess("e.CampusID")
    /// checks access on the exam's campus.
    /// </summary>
    private static string CampusAccess(string campusColumn) => string.Format(CampusAccessSql, campusColumn);

    /// <summary>
    /// Lists terms newest first, with the optional grade scheme name and a count of exams per term.
    /// A null campusId returns terms of every campus the caller can access.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // A term with no campus is shared by every campus, so it passes both the filter and the
        // access check.
        var sql = $"""
SELECT et.ExamTermID AS ExamTermId, et.AcademicYearID AS AcademicYearId, et.CampusID AS CampusId, et.GradeSchemeID AS GradeSchemeId,
       gs.SchemeName AS GradeSchemeName, et.TermName, CONVERT(datetime2, et.StartDate) AS StartDate, CONVERT(datetime2, et.EndDate) AS EndDate,
       et.IsFinalTerm, (SELECT COUNT(*) FROM academic.Exam e WHERE e.ExamTermID = et.ExamTermID) AS ExamCount
FROM academic.ExamTerm et
LEFT JOIN academic.ExamGradeScheme gs ON gs.GradeSchemeID = et.GradeSchemeID
WHERE (@CampusId IS NULL OR et.CampusID IS NULL OR et.CampusID = @CampusId)
  AND (et.CampusID IS NULL OR {CampusAccess("et.CampusID")})
ORDER BY et.StartDate DESC, et.TermName;
""";
        // The anonymous object's names must match @CampusId, @UserId and @IsSuperAdmin in the SQL.
        return await QueryAsync<ExamTermResponse>(sql, new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds one batch of two statements that share the same WHERE text, so the exam list and the
    /// marked-exam count always apply identical campus, grade, term and access filters. Each null
    /// filter is ignored.
    /// </summary>
    public async Task<ExamOverviewResponse> GetExamOverviewAsync(long? campusId, long? gradeLevelId, long? examTermId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var filter = $"""
WHERE (@CampusId IS NULL OR e.CampusID = @CampusId)
  AND (@GradeLevelId IS NULL OR e.GradeLevelID = @GradeLevelId)
  AND (@ExamTermId IS NULL OR e.ExamTermID = @ExamTermId)
  AND {CampusAccess("e.CampusID")}
""";
        // The second statement counts distinct exams that have at least one mark row, not the
        // number of marks.
        var sql = $"""
SELECT e.ExamID AS ExamId, e.ExamTermID AS ExamTermId, e.GradeLevelID AS GradeLevelId, e.CampusID AS CampusId, e.ExamName,
       g.GradeName, c.CampusName, CONVERT(datetime2, e.ExamDate) AS ExamDate, e.StartTime, e.EndTime, e.MaxMarks, e.WeightagePercent, e.IsPublished
FROM academic.Exam e
INNER JOIN core.GradeLevel g ON g.GradeLevelID = e.GradeLevelID
INNER JOIN core.Campus c ON c.CampusID = e.CampusID
{filter}
ORDER BY e.ExamDate, g.SortOrder, e.ExamName;

SELECT COUNT(DISTINCT m.ExamID) FROM academic.ExamMark m INNER JOIN academic.Exam e ON e.ExamID = m.ExamID
{filter};
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(sql,
            new { CampusId = campusId, GradeLevelId = gradeLevelId, ExamTermId = examTermId, UserId = userId, IsSuperAdmin = isSuperAdmin },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        var exams = (await grid.ReadAsync<ExamItemResponse>().ConfigureAwait(false)).ToArray();
        // ReadSingleAsync fits because COUNT always returns exactly one row, which is zero when
        // nothing matches.
        var marked = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        // The total and published counts are taken from the list in memory. Example: 5 exams, 2 of
        // them published, and marks on 3 gives (examTermId, 5, 2, 3, exams).
        return new ExamOverviewResponse(examTermId, exams.Length, exams.Count(exam => exam.IsPublished), marked, exams);
    }

    /// <summary>
    /// Lists every scheme with no campus or access filter. A null campus shows as "All campuses",
    /// along with counts of the scheme's bands and of the terms using it.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamGradeSchemeResponse>> GetExamGradeSchemesAsync(CancellationToken cancellationToken)
    {
        const string sql = """
SELECT gs.GradeSchemeID AS GradeSchemeId, gs.AcademicYearID AS AcademicYearId, ay.YearName AS AcademicYearName, gs.CampusID AS CampusId,
       ISNULL(c.CampusName, N'All campuses') AS CampusName, gs.SchemeName,
       (SELECT COUNT(*) FROM academic.ExamGradeScale s WHERE s.GradeSchemeID = gs.GradeSchemeID) AS BandCount,
       (SELECT COUNT(*) FROM academic.ExamTerm t WHERE t.GradeSchemeID = gs.GradeSchemeID) AS TermCount
FROM academic.ExamGradeScheme gs
INNER JOIN core.AcademicYear ay ON ay.AcademicYearID = gs.AcademicYearID
LEFT JOIN core.Campus c ON c.CampusID = gs.CampusID
ORDER BY ay.StartDate DESC, gs.SchemeName;
""";
        return await QueryAsync<ExamGradeSchemeResponse>(sql, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Ordered by scheme name, then highest MinPercent first, so bands read from the top grade
    /// down.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamGradeScaleResponse>> GetExamGradeScalesAsync(CancellationToken cancellationToken)
    {
        const string sql = """
SELECT s.GradeScaleID AS GradeScaleId, s.GradeSchemeID AS GradeSchemeId, gs.SchemeName, gs.AcademicYearID AS AcademicYearId, ay.YearName AS AcademicYearName,
       gs.CampusID AS CampusId, ISNULL(c.CampusName, N'All campuses') AS CampusName, s.GradeName, s.MinPercent, s.MaxPercent, s.GradePoint, s.Remarks
FROM academic.ExamGradeScale s
INNER JOIN academic.ExamGradeScheme gs ON gs.GradeSchemeID = s.GradeSchemeID
INNER JOIN core.AcademicYear ay ON ay.AcademicYearID = gs.AcademicYearID
LEFT JOIN core.Campus c ON c.CampusID = gs.CampusID
ORDER BY gs.SchemeName, s.MinPercent DESC;
""";
        return await QueryAsync<ExamGradeScaleResponse>(sql, cancellationToken: cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A grade scheme named on a term must belong to the term's academic year and to its campus
    /// (or to every campus); otherwise 51013 is raised.
    /// </summary>
    private const string TermSchemeCheckSql = """
IF @GradeSchemeId IS NOT NULL AND NOT EXISTS (
    SELECT 1 FROM academic.ExamGradeScheme
    WHERE GradeSchemeID = @GradeSchemeId AND AcademicYearID = @AcademicYearId AND (CampusID IS NULL OR CampusID = @CampusId))
    THROW 51013, 'The grade scheme does not belong to the selected academic year and campus.', 1;
""";

    /// <summary>
    /// Shared by create and update. ExamTermId defaults to 0 on create, where the SQL never reads
    /// it. The name is trimmed and date-only values become a DateTime at midnight; null inputs stay
    /// null.
    /// </summary>
    private static object TermParameters(CreateExamTermRequest request, long examTermId = 0) => new
    {
        ExamTermId = examTermId,
        request.AcademicYearId,
        request.CampusId,
        request.GradeSchemeId,
        TermName = request.TermName?.Trim(),
        StartDate = request.StartDate?.ToDateTime(TimeOnly.MinValue),
        EndDate = request.EndDate?.ToDateTime(TimeOnly.MinValue),
        request.IsFinalTerm
    };

    public async Task<AcademicEntityCreatedResponse> CreateExamTermAsync(CreateExamTermRequest request, CancellationToken cancellationToken)
    {
        const string sql = TermSchemeCheckSql + """
INSERT INTO academic.ExamTerm (AcademicYearID, CampusID, GradeSchemeID, TermName, StartDate, EndDate, IsFinalTerm)
OUTPUT INSERTED.ExamTermID
VALUES (@AcademicYearId, @CampusId, @GradeSchemeId, @TermName, @StartDate, @EndDate, @IsFinalTerm);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, TermParameters(request), cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "ExamTerm");
    }

    /// <summary>
    /// Checks run in order: existence (51010), the year and campus lock (51011), the scheme check
    /// (51013), and only then the update. ISNULL(..., 0) makes a null stored campus equal a null
    /// request campus. Example: a term with exams and no campus, updated with campus 5, raises
    /// 51011.
    /// </summary>
    public async Task<ExamMutationResponse> UpdateExamTermAsync(long examTermId, CreateExamTermRequest request, CancellationToken cancellationToken)
    {
        // 51011 stops a term with exams from moving to another year or campus.
        const string sql = """
IF NOT EXISTS (SELECT 1 FROM academic.ExamTerm WHERE ExamTermID = @ExamTermId)
    THROW 51010, 'The exam term was not found.', 1;
IF EXISTS (SELECT 1 FROM academic.ExamTerm t WHERE t.ExamTermID = @ExamTermId
    AND (t.AcademicYearID <> @AcademicYearId OR ISNULL(t.CampusID, 0) <> ISNULL(@CampusId, 0))
    AND EXISTS (SELECT 1 FROM academic.Exam e WHERE e.ExamTermID = t.ExamTermID))
    THROW 51011, 'The exam term already has exams, so its academic year and campus cannot change.', 1;
""" + TermSchemeCheckSql + """
UPDATE academic.ExamTerm
SET AcademicYearID = @AcademicYearId, CampusID = @CampusId, GradeSchemeID = @GradeSchemeId, TermName = @TermName,
    StartDate = @StartDate, EndDate = @EndDate, IsFinalTerm = @IsFinalTerm
WHERE ExamTermID = @ExamTermId;
""";
        // A THROW in the batch surfaces from this call as a database exception, and nothing after
        // it in the batch runs.
        await ExecuteAsync(sql, TermParameters(request, examTermId), cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(examTermId, "ExamTerm");
    }

    /// <summary>
    /// Refuses with 51011 while any exam still references the term, so its exams must be deleted
    /// first.
    /// </summary>
    public async Task<ExamMutationResponse> DeleteExamTermAsync(long examTermId, CancellationToken cancellationToken)
    {
        const string sql = """
IF NOT EXISTS (SELECT 1 FROM academic.ExamTerm WHERE ExamTermID = @ExamTermId)
    THROW 51010, 'The exam term was not found.', 1;
IF EXISTS (SELECT 1 FROM academic.Exam WHERE ExamTermID = @ExamTermId)
    THROW 51011, 'The exam term has exams and cannot be deleted.', 1;
DELETE FROM academic.ExamTerm WHERE ExamTermID = @ExamTermId;
""";
        await ExecuteAsync(sql, new { ExamTermId = examTermId }, cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(examTermId, "ExamTerm");
    }

    /// <summary>
    /// Same shape for create and update, with ExamId set to 0 on create. Start and end times become
    /// TimeSpan values, and the date becomes a DateTime at midnight.
    /// </summary>
    private static object ExamParameters(CreateExamRequest request, long examId = 0) => new
    {
        ExamId = examId,
        request.ExamTermId,
        request.GradeLevelId,
        request.CampusId,
        ExamName = request.ExamName?.Trim(),
        ExamDate = request.ExamDate?.ToDateTime(TimeOnly.MinValue),
        StartTime = request.StartTime?.ToTimeSpan(),
        EndTime = request.EndTime?.ToTimeSpan(),
        request.MaxMarks,
        request.WeightagePercent,
        request.IsPublished
    };

    /// <summary>
    /// Status is derived from IsPublished: "Published" when it is set, otherwise "Draft".
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateExamAsync(CreateExamRequest request, CancellationToken cancellationToken)
    {
        const string sql = """
INSERT INTO academic.Exam (ExamTermID, GradeLevelID, CampusID, ExamName, ExamDate, StartTime, EndTime, MaxMarks, WeightagePercent, IsPublished, Status)
OUTPUT INSERTED.ExamID
VALUES (@ExamTermId, @GradeLevelId, @CampusId, @ExamName, @ExamDate, @StartTime, @EndTime, @MaxMarks, @WeightagePercent, @IsPublished,
        CASE WHEN @IsPublished = 1 THEN N'Published' ELSE N'Draft' END);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, ExamParameters(request), cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "Exam");
    }

    /// <summary>
    /// Once any mark exists, changing MaxMarks or the term raises 51012, while grade, campus, name,
    /// date, times and weightage may still change. Status follows publishing: publishing sets
    /// "Published", unpublishing a "Published" exam returns it to "Draft", and any other stored
    /// status is left as it was.
    /// </summary>
    public async Task<ExamMutationResponse> UpdateExamAsync(long examId, CreateExamRequest request, CancellationToken cancellationToken)
    {
        const string sql = """
IF NOT EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId)
    THROW 51010, 'The exam was not found.', 1;
IF EXISTS (SELECT 1 FROM academic.ExamMark WHERE ExamID = @ExamId) AND EXISTS (
    SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId AND (MaxMarks <> @MaxMarks OR ExamTermID <> @ExamTermId))
    THROW 51012, 'The exam already has marks, so its term and maximum marks cannot change.', 1;
UPDATE academic.Exam
SET ExamTermID = @ExamTermId, GradeLevelID = @GradeLevelId, CampusID = @CampusId, ExamName = @ExamName, ExamDate = @ExamDate,
    StartTime = @StartTime, EndTime = @EndTime, MaxMarks = @MaxMarks, WeightagePercent = @WeightagePercent, IsPublished = @IsPublished,
    Status = CASE WHEN @IsPublished = 1 THEN N'Published' WHEN Status = N'Published' THEN N'Draft' ELSE Status END
WHERE ExamID = @ExamId;
""";
        await ExecuteAsync(sql, ExamParameters(request, examId), cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(examId, "Exam");
    }

    /// <summary>
    /// Refuses with 51012 while any mark references the exam.
    /// </summary>
    public async Task<ExamMutationResponse> DeleteExamAsync(long examId, CancellationToken cancellationToken)
    {
        const string sql = """
IF NOT EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId)
    THROW 51010, 'The exam was not found.', 1;
IF EXISTS (SELECT 1 FROM academic.ExamMark WHERE ExamID = @ExamId)
    THROW 51012, 'The exam has marks and cannot be deleted.', 1;
DELETE FROM academic.Exam WHERE ExamID = @ExamId;
""";
        await ExecuteAsync(sql, new { ExamId = examId }, cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(examId, "Exam");
    }

    /// <summary>
    /// Creates a scheme with no bands; a null campus lets terms of any campus use it under the term
    /// scheme check.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateExamGradeSchemeAsync(CreateExamGradeSchemeRequest request, CancellationToken cancellationToken)
    {
        const string sql = """
INSERT INTO academic.ExamGradeScheme (AcademicYearID, CampusID, SchemeName)
OUTPUT INSERTED.GradeSchemeID
VALUES (@AcademicYearId, @CampusId, @SchemeName);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql,
            new { request.AcademicYearId, request.CampusId, SchemeName = request.SchemeName?.Trim() },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "ExamGradeScheme");
    }

    /// <summary>
    /// GradeScaleId is 0 on create; only the grade name is trimmed.
    /// </summary>
    private static object BandParameters(CreateExamGradeScaleRequest request, long gradeScaleId = 0) => new
    {
        GradeScaleId = gradeScaleId,
        request.GradeSchemeId,
        GradeName = request.GradeName?.Trim(),
        request.MinPercent,
        request.MaxPercent,
        request.GradePoint,
        request.Remarks
    };

    /// <summary>
    /// Adds one band; ExecuteScalar returns the new id from OUTPUT INSERTED.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateExamGradeScaleAsync(CreateExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        const string sql = """
INSERT INTO academic.ExamGradeScale (GradeSchemeID, GradeName, MinPercent, MaxPercent, GradePoint, Remarks)
OUTPUT INSERTED.GradeScaleID
VALUES (@GradeSchemeId, @GradeName, @MinPercent, @MaxPercent, @GradePoint, @Remarks);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, BandParameters(request), cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "ExamGradeScale");
    }

    /// <summary>
    /// Deletes every band of the scheme and inserts the request's bands in one transaction.
    /// </summary>
    public async Task<ExamMutationResponse> ReplaceExamGradeScaleAsync(ReplaceExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            // All old bands are deleted first, so the request's list becomes the complete set; an
            // empty Bands list leaves the scheme with none.
            await connection.ExecuteAsync(new CommandDefinition("""
DELETE FROM academic.ExamGradeScale WHERE GradeSchemeID = @GradeSchemeId;
""", new { request.GradeSchemeId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Runs one INSERT per band on the same transaction. A null GradeName throws on Trim,
            // which also rolls back the delete.
            foreach (var band in request.Bands)
            {
                await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO academic.ExamGradeScale (GradeSchemeID, GradeName, MinPercent, MaxPercent, GradePoint, Remarks)
VALUES (@GradeSchemeId, @GradeName, @MinPercent, @MaxPercent, @GradePoint, @Remarks);
""", new { request.GradeSchemeId, GradeName = band.GradeName.Trim(), band.MinPercent, band.MaxPercent, band.GradePoint, band.Remarks },
                    transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            transaction.Commit();
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
        // Reached only after commit; the scheme id is returned whatever number of bands it had
        // before.
        return new ExamMutationResponse(request.GradeSchemeId, "ExamGradeScheme");
    }

    /// <summary>
    /// GradeSchemeId is also written, so this can move a band to another scheme. An id that matches
    /// no band changes nothing and raises no error.
    /// </summary>
    public async Task<ExamMutationResponse> UpdateExamGradeScaleAsync(long gradeScaleId, CreateExamGradeScaleRequest request, CancellationToken cancellationToken)
    {
        const string sql = """
UPDATE academic.ExamGradeScale
SET GradeSchemeID = @GradeSchemeId, GradeName = @GradeName, MinPercent = @MinPercent, MaxPercent = @MaxPercent, GradePoint = @GradePoint, Remarks = @Remarks
WHERE GradeScaleID = @GradeScaleId;
""";
        await ExecuteAsync(sql, BandParameters(request, gradeScaleId), cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(gradeScaleId, "ExamGradeScale");
    }

    public async Task<ExamMutationResponse> DeleteExamGradeScaleAsync(long gradeScaleId, CancellationToken cancellationToken)
    {
        // @@ROWCOUNT, read right after the DELETE, is 0 only when no band had that id, and that
        // case raises 51014.
        const string sql = """
DELETE FROM academic.ExamGradeScale WHERE GradeScaleID = @GradeScaleId;
IF @@ROWCOUNT = 0 THROW 51014, 'The grade band was not found.', 1;
""";
        await ExecuteAsync(sql, new { GradeScaleId = gradeScaleId }, cancellationToken).ConfigureAwait(false);
        return new ExamMutationResponse(gradeScaleId, "ExamGradeScale");
    }

    /// <summary>
    /// Upserts one student's mark for an exam and subject. A total left empty is theory plus
    /// practical.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateExamMarkAsync(CreateExamMarkRequest request, CancellationToken cancellationToken)
    {
        // MERGE on the exam, student and subject triple, so a repeat call for the same triple
        // updates the existing row rather than adding one. Only the update branch stamps
        // EnteredAt. OUTPUT INSERTED.ExamMarkID returns the row id on both branches.
        const string sql = """
MERGE academic.ExamMark AS target
USING (SELECT @ExamId ExamID, @StudentId StudentID, @SubjectId SubjectID) source
ON target.ExamID = source.ExamID AND target.StudentID = source.StudentID AND target.SubjectID = source.SubjectID
WHEN MATCHED THEN UPDATE SET TheoryMarks = @TheoryMarks, PracticalMarks = @PracticalMarks, TotalMarks = @TotalMarks, GradeName = @GradeName,
    GradePoint = @GradePoint, Remarks = @Remarks, EnteredByStaffID = @EnteredByStaffId, EnteredAt = SYSUTCDATETIME(), IsPublished = @IsPublished
WHEN NOT MATCHED THEN INSERT (ExamID, StudentID, SubjectID, TheoryMarks, PracticalMarks, TotalMarks, GradeName, GradePoint, Remarks, EnteredByStaffID, IsPublished)
    VALUES (@ExamId, @StudentId, @SubjectId, @TheoryMarks, @PracticalMarks, @TotalMarks, @GradeName, @GradePoint, @Remarks, @EnteredByStaffId, @IsPublished)
OUTPUT INSERTED.ExamMarkID;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            request.ExamId,
            request.StudentId,
            request.SubjectId,
            request.TheoryMarks,
            request.PracticalMarks,
            TotalMarks = request.TotalMarks ?? (request.TheoryMarks is null && request.PracticalMarks is null ? null : (request.TheoryMarks ?? 0) + (request.PracticalMarks ?? 0)),
            request.GradeName,
            request.GradePoint,
            request.Remarks,
            request.EnteredByStaffId,
            request.IsPublished
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(id, "ExamMark");
    }
}
