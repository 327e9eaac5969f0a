/*
 * Stores and reads online multiple-choice assessments through Dapper and hand-written SQL batches,
 * covering analytics, listings, editing, publishing, student attempts and grading. Every method
 * opens its own connection, and the multi-step writes run inside a transaction that is rolled back
 * on any exception. An assessment moves from a Draft saved by SaveAssessmentAsync to Published
 * through PublishAssessmentAsync. A student then calls StartAttemptAsync, then
 * GetCurrentQuestionAsync and SubmitAnswerAsync once per question, and finally SubmitAttemptAsync,
 * which scores the attempt and writes the exam mark. Most reads are scoped by an `all` flag or by
 * the caller's staff record matching CreatedByStaffID.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using System.Data;
namespace BelbeTro.Academics.Infrastructure;
/// <summary>
/// The connection factory from the primary constructor goes to DapperRepository, which supplies the
/// OpenConnectionAsync used by every method here.
/// </summary>
public sealed class OnlineAssessmentRepository(IBelbeTroDbConnectionFactory factory) : DapperRepository(factory), IOnlineAssessmentRepository
{
    public async Task<OnlineAssessmentAnalyticsResponse> GetAnalyticsAsync(
        long userId,
        bool all,
        CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);

        // Each OUTER APPLY aggregates one child table per assessment; joining questions, assigned
        // students and attempts directly would multiply rows and inflate the counts.
        // AveragePercentage averages only submitted attempts, because the CASE gives NULL
        // otherwise. For example, submitted 60 and 80 plus one in-progress attempt gives 70, and
        // COALESCE gives 0 when nothing is submitted. In the question set, AverageMarks treats
        // unawarded rows as 0: awarded 2, NULL and 1 averages to 1. AverageSeconds counts only
        // questions that were both presented and answered.
        const string SQL = """
DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
SELECT a.OnlineAssessmentID AssessmentId,a.Title,t.TermName,a.CampusID CampusId,c.CampusName,a.GradeLevelID GradeLevelId,g.GradeName,a.SectionID SectionId,sec.SectionName,a.SubjectID SubjectId,sub.SubjectName,
       LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) TeacherName,a.Status,a.AvailableFrom,a.AvailableUntil,a.PublishedAt,a.PassPercentage,
    questions.QuestionCount,questions.MaximumMarks,audience.AssignedStudents,results.AttemptCount,results.SubmittedCount,results.AveragePercentage,results.PassedCount
FROM academic.OnlineAssessment a
JOIN academic.ExamTerm t ON t.ExamTermID=a.ExamTermID JOIN core.Campus c ON c.CampusID=a.CampusID JOIN core.GradeLevel g ON g.GradeLevelID=a.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID=a.SectionID JOIN academic.Subject sub ON sub.SubjectID=a.SubjectID JOIN core.Staff creator ON creator.StaffID=a.CreatedByStaffID JOIN core.Person person ON person.PersonID=creator.PersonID
OUTER APPLY (SELECT COUNT(*) QuestionCount,COALESCE(SUM(q.Marks),0) MaximumMarks FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=a.OnlineAssessmentID AND q.IsActive=1) questions
OUTER APPLY (SELECT COUNT(*) AssignedStudents FROM academic.OnlineAssessmentStudent assigned WHERE assigned.OnlineAssessmentID=a.OnlineAssessmentID) audience
OUTER APPLY (SELECT COUNT(*) AttemptCount,COUNT(CASE WHEN attempt.Status=N'Submitted' THEN 1 END) SubmittedCount,COALESCE(AVG(CASE WHEN attempt.Status=N'Submitted' THEN attempt.Percentage END),0) AveragePercentage,COUNT(CASE WHEN attempt.Status=N'Submitted' AND attempt.Passed=1 THEN 1 END) PassedCount FROM academic.OnlineAssessmentAttempt attempt WHERE attempt.OnlineAssessmentID=a.OnlineAssessmentID) results
WHERE @All=1 OR a.CreatedByStaffID=@Staff
ORDER BY a.UpdatedAt DESC;

SELECT attempt.AttemptID AttemptId,a.OnlineAssessmentID AssessmentId,a.Title AssessmentTitle,student.StudentID StudentId,student.StudentCode,
       LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) StudentName,sub.SubjectName,grade.GradeName,section.SectionName,
       CAST(attempt.AttemptNumber AS int) AttemptNumber,attempt.Status,attempt.StartedAt,attempt.SubmittedAt,attempt.Score,attempt.MaximumScore,attempt.Percentage,attempt.Passed,
       COUNT(CASE WHEN aq.AnsweredAt IS NOT NULL THEN 1 END) AnsweredQuestions,COUNT(CASE WHEN aq.IsCorrect=1 THEN 1 END) CorrectAnswers
FROM academic.OnlineAssessmentAttempt attempt JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=attempt.OnlineAssessmentID
JOIN core.Student student ON student.StudentID=attempt.StudentID JOIN core.Person person ON person.PersonID=student.PersonID JOIN academic.Subject sub ON sub.SubjectID=a.SubjectID
JOIN core.GradeLevel grade ON grade.GradeLevelID=a.GradeLevelID LEFT JOIN core.Section section ON section.SectionID=a.SectionID
LEFT JOIN academic.OnlineAssessmentAttemptQuestion aq ON aq.AttemptID=attempt.AttemptID
WHERE @All=1 OR a.CreatedByStaffID=@Staff
GROUP BY attempt.AttemptID,a.OnlineAssessmentID,a.Title,student.StudentID,student.StudentCode,person.FirstName,person.LastName,sub.SubjectName,grade.GradeName,section.SectionName,attempt.AttemptNumber,attempt.Status,attempt.StartedAt,attempt.SubmittedAt,attempt.Score,attempt.MaximumScore,attempt.Percentage,attempt.Passed
ORDER BY attempt.StartedAt DESC;

SELECT q.QuestionID QuestionId,a.OnlineAssessmentID AssessmentId,a.Title AssessmentTitle,sub.SubjectName,q.SortOrder,q.StemHtml,q.Topic,q.Difficulty,q.Marks,
       COUNT(aq.AttemptQuestionID) AttemptCount,COUNT(CASE WHEN aq.AnsweredAt IS NOT NULL THEN 1 END) AnsweredCount,COUNT(CASE WHEN aq.IsCorrect=1 THEN 1 END) CorrectCount,
       COALESCE(AVG(CASE WHEN aq.PresentedAt IS NOT NULL AND aq.AnsweredAt IS NOT NULL THEN CONVERT(decimal(10,2),DATEDIFF(second,aq.PresentedAt,aq.AnsweredAt)) END),0) AverageSeconds,
       COALESCE(AVG(COALESCE(aq.MarksAwarded,0)),0) AverageMarks
FROM academic.OnlineAssessmentQuestion q JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=q.OnlineAssessmentID JOIN academic.Subject sub ON sub.SubjectID=a.SubjectID
LEFT JOIN academic.OnlineAssessmentAttemptQuestion aq ON aq.QuestionID=q.QuestionID
WHERE q.IsActive=1 AND (@All=1 OR a.CreatedByStaffID=@Staff)
GROUP BY q.QuestionID,a.OnlineAssessmentID,a.Title,sub.SubjectName,q.SortOrder,q.StemHtml,q.Topic,q.Difficulty,q.Marks
ORDER BY a.Title,q.SortOrder;
""";
        // Result sets must be read in the same order as the SELECT statements in the batch; a
        // reader cannot skip ahead.
        using var grid = await db.QueryMultipleAsync(
            new CommandDefinition(SQL, new { UserId = userId, All = all }, cancellationToken: token));
        // Materialising each set with ToArray before reading the next is required, because the
        // grid reader moves forward only.
        var papers = (await grid.ReadAsync<OnlineAssessmentAnalyticsPaperResponse>()).ToArray();
        var attempts = (await grid.ReadAsync<OnlineAssessmentAnalyticsAttemptResponse>()).ToArray();
        var questions = (await grid.ReadAsync<OnlineAssessmentAnalyticsQuestionResponse>()).ToArray();
        return new(papers, attempts, questions);
    }
    /// <summary>
    /// A row is visible when `all` is set, when the user has active access to the assessment's
    /// campus, when the user created it, or to a student as described in the query. CanManage is
    /// true only for `all` or the creator, so campus access grants viewing but not editing.
    /// </summary>
    public async Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetAssessmentsAsync(
        long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);

        // SELECT-assignment leaves @Staff or @Student NULL when the person has no such record, so
        // those branches simply never match. For students, the assessment must be Published and
        // match their current campus, grade and section, and a NULL SectionID covers the whole
        // grade. An empty OnlineAssessmentStudent list opens the assessment to that whole class;
        // otherwise the student must be listed.
        const string SQL = """
    DECLARE @P bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId),@Staff bigint,@Student bigint;SELECT @Staff=StaffID FROM core.Staff WHERE PersonID=@P;SELECT @Student=StudentID FROM core.Student WHERE PersonID=@P;
SELECT a.OnlineAssessmentID AssessmentId,a.Title,t.TermName,c.CampusName,g.GradeName,s.SectionName,sub.SubjectName,a.Status,a.AvailableFrom,a.AvailableUntil,q.QuestionCount,q.MaximumMarks,x.AssignedStudents,CAST(CASE WHEN @All=1 OR a.CreatedByStaffID=@Staff THEN 1 ELSE 0 END AS bit) CanManage
FROM academic.OnlineAssessment a JOIN academic.ExamTerm t ON t.ExamTermID=a.ExamTermID JOIN core.Campus c ON c.CampusID=a.CampusID JOIN core.GradeLevel g ON g.GradeLevelID=a.GradeLevelID LEFT JOIN core.Section s ON s.SectionID=a.SectionID JOIN academic.Subject sub ON sub.SubjectID=a.SubjectID
OUTER APPLY (SELECT COUNT(*) QuestionCount,COALESCE(SUM(Marks),0) MaximumMarks FROM academic.OnlineAssessmentQuestion WHERE OnlineAssessmentID=a.OnlineAssessmentID AND IsActive=1) q
OUTER APPLY (SELECT COUNT(*) AssignedStudents FROM academic.OnlineAssessmentStudent WHERE OnlineAssessmentID=a.OnlineAssessmentID) x
WHERE @All=1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access
    WHERE access.UserID=@UserId AND access.CampusID=a.CampusID AND access.IsActive=1)
 OR a.CreatedByStaffID=@Staff OR (a.Status=N'Published' AND EXISTS(SELECT 1 FROM core.Student st WHERE st.StudentID=@Student AND st.CurrentCampusID=a.CampusID AND st.CurrentGradeLevelID=a.GradeLevelID AND (a.SectionID IS NULL OR st.CurrentSectionID=a.SectionID)) AND (NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent z WHERE z.OnlineAssessmentID=a.OnlineAssessmentID) OR EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent z WHERE z.OnlineAssessmentID=a.OnlineAssessmentID AND z.StudentID=@Student)))
ORDER BY a.UpdatedAt DESC;
""";
        return (await db.QueryAsync<OnlineAssessmentSummaryResponse>(
            new CommandDefinition(SQL, new { UserId = userId, All = all }, cancellationToken: token))).ToArray();
    }
    /// <summary>
    /// Loads an assessment with its active questions, their options and its assigned students for
    /// editing. It returns null when the id does not exist or the caller is neither `all` nor the
    /// creator; only the header query applies that check.
    /// </summary>
    public async Task<OnlineAssessmentDetailResponse?> GetAssessmentAsync(
        long id, long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);

        const string SQL = """
DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
SELECT a.OnlineAssessmentID AssessmentId,a.ExamTermID ExamTermId,a.CampusID CampusId,a.GradeLevelID GradeLevelId,a.SectionID SectionId,a.SubjectID SubjectId,a.Title,a.InstructionsHtml,a.AvailableFrom,a.AvailableUntil,a.PassPercentage,a.ShuffleQuestions,a.ShuffleOptions,CAST(a.MaxAttempts AS int) MaxAttempts,a.Status
FROM academic.OnlineAssessment a WHERE a.OnlineAssessmentID=@Id AND (@All=1 OR a.CreatedByStaffID=@Staff);
SELECT q.QuestionID QuestionId,q.StemHtml,q.ExplanationHtml,q.Topic,q.Difficulty,q.Marks,q.NegativeMarks,CAST(q.TimeLimitSeconds AS int) TimeLimitSeconds,q.SortOrder FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 ORDER BY q.SortOrder;
SELECT o.OptionID OptionId,o.QuestionID QuestionId,o.ContentHtml,o.IsCorrect,CAST(o.SortOrder AS int) SortOrder FROM academic.OnlineAssessmentOption o JOIN academic.OnlineAssessmentQuestion q ON q.QuestionID=o.QuestionID WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 ORDER BY q.SortOrder,o.SortOrder;
SELECT StudentID FROM academic.OnlineAssessmentStudent WHERE OnlineAssessmentID=@Id ORDER BY StudentID;
""";
        using var grid = await db.QueryMultipleAsync(
            new CommandDefinition(SQL, new { Id = id, UserId = userId, All = all }, cancellationToken: token));
        var header = await grid.ReadSingleOrDefaultAsync<AssessmentDetailRow>();
        // A missing header means not found or not owned. The remaining result sets are left unread
        // and are discarded when the grid is disposed.
        if (header is null) return null;
        var questions = (await grid.ReadAsync<AssessmentQuestionRow>()).ToArray();
        // The lookup groups options by question while keeping the query's SortOrder ordering
        // inside each group. Indexing a question with no options yields an empty sequence rather
        // than throwing.
        var options = (await grid.ReadAsync<AssessmentOptionRow>()).ToLookup(x => x.QuestionId);
        // Assigned student ids arrive sorted ascending by the query; an empty array means the
        // assessment is open to the whole class.
        var students = (await grid.ReadAsync<long>()).ToArray();
        return new(
            header.AssessmentId,
            header.ExamTermId,
            header.CampusId,
            header.GradeLevelId,
            header.SectionId,
            header.SubjectId,
            header.Title,
            header.InstructionsHtml,
            header.AvailableFrom,
            header.AvailableUntil,
            header.PassPercentage,
            header.ShuffleQuestions,
            header.ShuffleOptions,
            header.MaxAttempts,
            header.Status,
            students,
            [.. questions.Select(q => new OnlineAssessmentQuestionInput(
                q.QuestionId,
                q.StemHtml,
                q.ExplanationHtml,
                q.Topic,
                q.Difficulty,
                q.Marks,
                q.NegativeMarks,
                q.TimeLimitSeconds,
                q.SortOrder,
                [.. options[q.QuestionId].Select(o => new OnlineAssessmentOptionInput(
                    o.OptionId,
                    o.ContentHtml,
                    o.IsCorrect,
                    o.SortOrder))]))]);
    }

    /// <summary>
    /// Returns one page of active questions with options, plus totals for the whole assessment.
    /// Access here is wider than in GetAssessmentAsync: any user with a staff record may preview a
    /// Published assessment. Page is 1-based: page 3 with pageSize 10 gives Offset 20, so rows 21
    /// to 30 by SortOrder.
    /// </summary>
    public async Task<OnlineAssessmentPreviewPageResponse?> GetAssessmentPreviewPageAsync(
        long id, int page, int pageSize, long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);

        // TotalQuestions counts every active question, but AssessableMarks sums only questions
        // that have a correct option, matching what publishing keeps and what an attempt's
        // MaximumScore uses. The option query repeats the exact paging in a CTE so that only
        // options for this page's questions are returned. The leading semicolon makes sure the
        // WITH begins a new statement.
        const string SQL = """
DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
SELECT a.OnlineAssessmentID AssessmentId,a.ExamTermID ExamTermId,a.CampusID CampusId,a.GradeLevelID GradeLevelId,a.SectionID SectionId,a.SubjectID SubjectId,a.Title,a.InstructionsHtml,a.PassPercentage,CAST(a.MaxAttempts AS int) MaxAttempts,a.Status,
       (SELECT COUNT(*) FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=a.OnlineAssessmentID AND q.IsActive=1) TotalQuestions,
       (SELECT COALESCE(SUM(q.Marks),0) FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=a.OnlineAssessmentID AND q.IsActive=1 AND EXISTS(SELECT 1 FROM academic.OnlineAssessmentOption o WHERE o.QuestionID=q.QuestionID AND o.IsCorrect=1)) AssessableMarks
FROM academic.OnlineAssessment a WHERE a.OnlineAssessmentID=@Id AND (@All=1 OR a.CreatedByStaffID=@Staff OR (@Staff IS NOT NULL AND a.Status=N'Published'));
SELECT q.QuestionID QuestionId,q.StemHtml,q.ExplanationHtml,q.Topic,q.Difficulty,q.Marks,q.NegativeMarks,CAST(q.TimeLimitSeconds AS int) TimeLimitSeconds,q.SortOrder
FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 ORDER BY q.SortOrder OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY;
;WITH PageQuestions AS (SELECT q.QuestionID,q.SortOrder FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 ORDER BY q.SortOrder OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY)
SELECT o.OptionID OptionId,o.QuestionID QuestionId,o.ContentHtml,o.IsCorrect,CAST(o.SortOrder AS int) SortOrder FROM academic.OnlineAssessmentOption o JOIN PageQuestions q ON q.QuestionID=o.QuestionID ORDER BY q.SortOrder,o.SortOrder;
""";
        using var grid = await db.QueryMultipleAsync(new CommandDefinition(SQL, new
        {
            Id = id, UserId = userId, All = all, Offset = (page - 1) * pageSize, PageSize = pageSize
        }, cancellationToken: token));
        var header = await grid.ReadSingleOrDefaultAsync<AssessmentPreviewRow>();
        // Null means the assessment is missing or not visible to this caller.
        if (header is null) return null;
        var questions = (await grid.ReadAsync<AssessmentQuestionRow>()).ToArray();
        var options = (await grid.ReadAsync<AssessmentOptionRow>()).ToLookup(x => x.QuestionId);
        return new(
            header.AssessmentId,
            header.ExamTermId,
            header.CampusId,
            header.GradeLevelId,
            header.SectionId,
            header.SubjectId,
            header.Title,
            header.InstructionsHtml,
            header.PassPercentage,
            header.MaxAttempts,
            header.Status,
            header.TotalQuestions,
            header.AssessableMarks,
            [.. questions.Select(q => new OnlineAssessmentQuestionInput(
                q.QuestionId,
                q.StemHtml,
                q.ExplanationHtml,
                q.Topic,
                q.Difficulty,
                q.Marks,
                q.NegativeMarks,
                q.TimeLimitSeconds,
                q.SortOrder,
                [.. options[q.QuestionId].Select(o => new OnlineAssessmentOptionInput(
                    o.OptionId,
                    o.ContentHtml,
                    o.IsCorrect,
                    o.SortOrder))]))]);
    }

    /// <summary>
    /// Creates a new draft when AssessmentId is null; otherwise it rewrites an existing draft. The
    /// caller must have a staff record. On edit, the assigned students and questions are deleted
    /// and then reinserted from the request, so question and option ids change on every save. The
    /// returned count is the number of questions in the request.
    /// </summary>
    public async Task<OnlineAssessmentSaveResponse> SaveAssessmentAsync(
        SaveOnlineAssessmentRequest request, long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        // Every command below passes tx, because commands on a connection with an open local
        // transaction must be enlisted in it. The catch rolls back a partial save.
        using var tx = db.BeginTransaction();
        try
        {
            // ExecuteScalarAsync yields null when the user has no linked staff row, and `??` turns
            // that into an exception before anything is written.
            var staff = await db.ExecuteScalarAsync<long?>(new CommandDefinition("SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId", new { UserId = userId }, tx, cancellationToken: token))
                ?? throw new InvalidOperationException("User has no staff record.");
            long id;
            if (request.AssessmentId is { } assessmentId)
            {
                id = assessmentId;
                const string SQL = "UPDATE academic.OnlineAssessment SET ExamTermID=@ExamTermId,CampusID=@CampusId,GradeLevelID=@GradeLevelId,SectionID=@SectionId,SubjectID=@SubjectId,Title=@Title,InstructionsHtml=@InstructionsHtml,AvailableFrom=@AvailableFrom,AvailableUntil=@AvailableUntil,PassPercentage=@PassPercentage,ShuffleQuestions=@ShuffleQuestions,ShuffleOptions=@ShuffleOptions,MaxAttempts=@MaxAttempts,UpdatedAt=SYSUTCDATETIME() WHERE OnlineAssessmentID=@AssessmentId AND Status=N'Draft' AND (@All=1 OR CreatedByStaffID=@Staff);";
                // Zero affected rows means the id does not exist, the row is no longer Draft, or
                // the caller neither owns it nor has `all`. Throwing here rolls back the
                // transaction.
                if (await db.ExecuteAsync(new CommandDefinition(SQL,
                    new { request.AssessmentId, request.ExamTermId, request.CampusId, request.GradeLevelId, request.SectionId, request.SubjectId, request.Title, request.InstructionsHtml, request.AvailableFrom, request.AvailableUntil, request.PassPercentage, request.ShuffleQuestions, request.ShuffleOptions, request.MaxAttempts, All = all, Staff = staff }, tx, cancellationToken: token)) == 0)
                    throw new InvalidOperationException("Only an owned draft can be edited.");
                // Clearing and reinserting makes the request the complete new state: anything
                // omitted from StudentIds or Questions is removed.
                const string CLEAR = """
DELETE FROM academic.OnlineAssessmentStudent WHERE OnlineAssessmentID=@Id;DELETE FROM academic.OnlineAssessmentQuestion WHERE OnlineAssessmentID=@Id
""";
                await db.ExecuteAsync(new CommandDefinition(CLEAR, new { Id = id }, tx, cancellationToken: token));
            }
            else
            {
                // OUTPUT INSERTED returns the generated id in the same round trip.
                // CreatedByStaffID is always the caller, even when `all` is true.
                const string INSERT = "INSERT academic.OnlineAssessment(ExamTermID,CampusID,GradeLevelID,SectionID,SubjectID,CreatedByStaffID,Title,InstructionsHtml,AvailableFrom,AvailableUntil,PassPercentage,ShuffleQuestions,ShuffleOptions,MaxAttempts) OUTPUT INSERTED.OnlineAssessmentID VALUES(@ExamTermId,@CampusId,@GradeLevelId,@SectionId,@SubjectId,@Staff,@Title,@InstructionsHtml,@AvailableFrom,@AvailableUntil,@PassPercentage,@ShuffleQuestions,@ShuffleOptions,@MaxAttempts)";
                id = await db.ExecuteScalarAsync<long>(new CommandDefinition(INSERT, new { request.ExamTermId, request.CampusId, request.GradeLevelId, request.SectionId, request.SubjectId, Staff = staff, request.Title, request.InstructionsHtml, request.AvailableFrom, request.AvailableUntil, request.PassPercentage, request.ShuffleQuestions, request.ShuffleOptions, request.MaxAttempts }, tx, cancellationToken: token));
            }
            foreach (var student in request.StudentIds)
                await db.ExecuteAsync(new CommandDefinition("INSERT academic.OnlineAssessmentStudent VALUES(@Id,@Student,SYSUTCDATETIME())", new { Id = id, Student = student }, tx, cancellationToken: token));
            // Questions are inserted in SortOrder order. Each generated QuestionID is then used as
            // the foreign key for that question's options, and any OptionId in the request is not
            // used.
            foreach (var q in request.Questions.OrderBy(x => x.SortOrder))
            {
                const string INSERT_QUESTION = "INSERT academic.OnlineAssessmentQuestion(OnlineAssessmentID,StemHtml,ExplanationHtml,Topic,Difficulty,Marks,NegativeMarks,TimeLimitSeconds,SortOrder) OUTPUT INSERTED.QuestionID VALUES(@Id,@StemHtml,@ExplanationHtml,@Topic,@Difficulty,@Marks,@NegativeMarks,@TimeLimitSeconds,@SortOrder)";
                var qid = await db.ExecuteScalarAsync<long>(new CommandDefinition(INSERT_QUESTION,
                    new { Id = id, q.StemHtml, q.ExplanationHtml, q.Topic, q.Difficulty, q.Marks, q.NegativeMarks, q.TimeLimitSeconds, q.SortOrder }, tx, cancellationToken: token));
                foreach (var o in q.Options)
                    await db.ExecuteAsync(new CommandDefinition("INSERT academic.OnlineAssessmentOption(QuestionID,ContentHtml,SortOrder,IsCorrect) VALUES(@Q,@ContentHtml,@SortOrder,@IsCorrect)", new { Q = qid, o.ContentHtml, o.SortOrder, o.IsCorrect }, tx, cancellationToken: token));
            }
            tx.Commit();
            return new(id, "Draft", request.Questions.Count);
        }
        catch { tx.Rollback(); throw; }
    }
    /// <summary>
    /// Runs as a single batch that checks, in order, three conditions: the assessment is an owned
    /// Draft (51102), its highest-numbered revision is Approved (51105), and at least one active
    /// question has a correct option (51104). THROW aborts the batch, and the resulting exception
    /// reaches the catch, which rolls back.
    /// </summary>
    public async Task<OnlineAssessmentPublishResponse> PublishAssessmentAsync(long id, long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        using var tx = db.BeginTransaction();
        try
        {
            // @Max sums marks only over questions that have a correct option; those without one
            // are then set inactive. For example, marks 5, 5 and 2, where the 2-mark question has
            // no correct option, give @Max 10, and that question is deactivated. The Exam row
            // takes its date and start time from AvailableFrom, or now, and its end time from
            // AvailableUntil, or one hour after now. With an explicit student list, a recipient
            // group is created and the notice targets only that group, with campus, grade and
            // section left NULL. Otherwise the notice targets the class.
            const string SQL = """
    DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id AND Status=N'Draft' AND (@All=1 OR CreatedByStaffID=@Staff)) THROW 51102,'Only an owned draft can be published.',1;
IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentRevision revision WHERE revision.OnlineAssessmentID=@Id AND revision.Status=N'Approved' AND revision.RevisionNumber=(SELECT MAX(latest.RevisionNumber) FROM academic.OnlineAssessmentRevision latest WHERE latest.OnlineAssessmentID=@Id)) THROW 51105,'The latest assessment revision must be approved before publishing.',1;
DECLARE @Exam bigint,@Notice bigint,@Group bigint=NULL,@Title nvarchar(200),@Campus bigint,@Grade bigint,@Section bigint,@Term bigint,@Subject bigint,@From datetime2,@Until datetime2,@Max decimal(10,2);SELECT @Title=Title,@Campus=CampusID,@Grade=GradeLevelID,@Section=SectionID,@Term=ExamTermID,@Subject=SubjectID,@From=AvailableFrom,@Until=AvailableUntil FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id;SELECT @Max=SUM(q.Marks) FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 AND EXISTS(SELECT 1 FROM academic.OnlineAssessmentOption o WHERE o.QuestionID=q.QuestionID AND o.IsCorrect=1);IF @Max IS NULL THROW 51104,'At least one question must have a correct answer before publishing.',1;
INSERT academic.Exam(ExamTermID,GradeLevelID,CampusID,SectionID,SubjectID,TeacherStaffID,ExamName,ExamDate,StartTime,EndTime,MaxMarks,WeightagePercent,Status,IsPublished,ExamType) VALUES(@Term,@Grade,@Campus,@Section,@Subject,@Staff,@Title,CAST(COALESCE(@From,SYSUTCDATETIME()) AS date),CAST(COALESCE(@From,SYSUTCDATETIME()) AS time),CAST(COALESCE(@Until,DATEADD(hour,1,SYSUTCDATETIME())) AS time),@Max,100,N'Published',1,N'OnlineAssessment');SET @Exam=SCOPE_IDENTITY();
IF EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent WHERE OnlineAssessmentID=@Id) BEGIN INSERT communication.RecipientGroup(GroupName,Purpose,CampusID,GradeLevelID,SectionID,IsActive,CreatedByUserID) VALUES(CONCAT(N'Online assessment ',@Id),@Title,@Campus,@Grade,@Section,1,@UserId);SET @Group=SCOPE_IDENTITY();INSERT communication.RecipientGroupMember(RecipientGroupID,MemberType,StudentID) SELECT @Group,N'Student',StudentID FROM academic.OnlineAssessmentStudent WHERE OnlineAssessmentID=@Id;END;
INSERT content.NoticeboardPost(CampusID,GradeLevelID,SectionID,RecipientGroupID,Title,Body,PublishStart,PublishEnd,IsPinned,IsPublished,CreatedByStaffID,ActionUrl,ActionLabel) VALUES(IIF(@Group IS NULL,@Campus,NULL),IIF(@Group IS NULL,@Grade,NULL),IIF(@Group IS NULL,@Section,NULL),@Group,@Title,N'An online assessment is available.',@From,@Until,0,1,@Staff,N'/online-assessments',N'Start assessment');SET @Notice=SCOPE_IDENTITY();UPDATE q SET IsActive=0,UpdatedAt=SYSUTCDATETIME() FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 AND NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentOption answer WHERE answer.QuestionID=q.QuestionID AND answer.IsCorrect=1);UPDATE academic.OnlineAssessment SET ExamID=@Exam,RecipientGroupID=@Group,Status=N'Published',PublishedAt=SYSUTCDATETIME(),UpdatedAt=SYSUTCDATETIME() WHERE OnlineAssessmentID=@Id;SELECT @Id AssessmentId,@Exam ExamId,@Notice NoticeId,N'Published' Status;
""";
            // QuerySingleAsync reads the final SELECT, which returns the assessment, exam and
            // notice ids.
            var result = await db.QuerySingleAsync<OnlineAssessmentPublishResponse>(new CommandDefinition(SQL, new { Id = id, UserId = userId, All = all }, tx, cancellationToken: token));
            tx.Commit(); return result;
        }
        catch { tx.Rollback(); throw; }
    }
    /// <summary>
    /// Starts a new attempt or resumes the student's in-progress one, and returns its header.
    /// Serializable isolation keeps the in-progress check and the MAX(AttemptNumber) read stable
    /// until commit. Two simultaneous starts for the same student therefore cannot both act on the
    /// same unchanged reads; one waits or fails.
    /// </summary>
    public async Task<OnlineAssessmentAttemptResponse> StartAttemptAsync(long id, long userId, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        using var tx = db.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            // A user without a student record leaves @Student NULL, so the eligibility join finds
            // nothing and 51111 is raised. The attempt number is one more than the highest so far.
            // With MaxAttempts 2 and attempts 1 and 2 already present, N is 3 and 51112 is raised.
            // Only questions with a correct option are copied into the attempt. When shuffling is
            // off, the CASE yields NULL for every row, so ordering falls through to SortOrder.
            // Options are numbered the same way within each question.
            const string SQL = """
    DECLARE @Student bigint=(SELECT s.StudentID FROM security.AppUser u JOIN core.Student s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessment a JOIN core.Student s ON s.StudentID=@Student WHERE a.OnlineAssessmentID=@Id AND a.Status=N'Published' AND (a.AvailableFrom IS NULL OR a.AvailableFrom<=SYSUTCDATETIME()) AND (a.AvailableUntil IS NULL OR a.AvailableUntil>=SYSUTCDATETIME()) AND a.CampusID=s.CurrentCampusID AND a.GradeLevelID=s.CurrentGradeLevelID AND (a.SectionID IS NULL OR a.SectionID=s.CurrentSectionID) AND (NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent x WHERE x.OnlineAssessmentID=@Id) OR EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent x WHERE x.OnlineAssessmentID=@Id AND x.StudentID=@Student))) THROW 51111,'Assessment is unavailable.',1;
DECLARE @Attempt bigint=(SELECT TOP 1 AttemptID FROM academic.OnlineAssessmentAttempt WHERE OnlineAssessmentID=@Id AND StudentID=@Student AND Status=N'InProgress');IF @Attempt IS NULL BEGIN DECLARE @N int=ISNULL((SELECT MAX(AttemptNumber) FROM academic.OnlineAssessmentAttempt WHERE OnlineAssessmentID=@Id AND StudentID=@Student),0)+1;IF @N>(SELECT MaxAttempts FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id) THROW 51112,'No attempts remain.',1;INSERT academic.OnlineAssessmentAttempt(OnlineAssessmentID,StudentID,AttemptNumber,MaximumScore) SELECT @Id,@Student,@N,SUM(q.Marks) FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 AND EXISTS(SELECT 1 FROM academic.OnlineAssessmentOption answer WHERE answer.QuestionID=q.QuestionID AND answer.IsCorrect=1);SET @Attempt=SCOPE_IDENTITY();INSERT academic.OnlineAssessmentAttemptQuestion(AttemptID,QuestionID,DisplayOrder) SELECT @Attempt,q.QuestionID,ROW_NUMBER() OVER(ORDER BY CASE WHEN (SELECT ShuffleQuestions FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id)=1 THEN NEWID() END,q.SortOrder) FROM academic.OnlineAssessmentQuestion q WHERE q.OnlineAssessmentID=@Id AND q.IsActive=1 AND EXISTS(SELECT 1 FROM academic.OnlineAssessmentOption answer WHERE answer.QuestionID=q.QuestionID AND answer.IsCorrect=1);INSERT academic.OnlineAssessmentAttemptOption SELECT aq.AttemptQuestionID,o.OptionID,ROW_NUMBER() OVER(PARTITION BY aq.AttemptQuestionID ORDER BY CASE WHEN a.ShuffleOptions=1 THEN NEWID() END,o.SortOrder) FROM academic.OnlineAssessmentAttemptQuestion aq JOIN academic.OnlineAssessmentQuestion q ON q.QuestionID=aq.QuestionID JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=q.OnlineAssessmentID JOIN academic.OnlineAssessmentOption o ON o.QuestionID=q.QuestionID WHERE aq.AttemptID=@Attempt;END;SELECT x.AttemptID,x.OnlineAssessmentID AssessmentId,a.Title,a.InstructionsHtml,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Attempt) QuestionCount,x.MaximumScore,CAST(x.AttemptNumber AS int) AttemptNumber FROM academic.OnlineAssessmentAttempt x JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=x.OnlineAssessmentID WHERE x.AttemptID=@Attempt;
""";
            var result = await db.QuerySingleAsync<OnlineAssessmentAttemptResponse>(new CommandDefinition(SQL, new { Id = id, UserId = userId }, tx, cancellationToken: token));
            tx.Commit(); return result;
        }
        catch { tx.Rollback(); throw; }
    }
    /// <summary>
    /// Here id is an AttemptID. Any unanswered question whose timer has passed is closed with zero
    /// marks. Questions never presented have a NULL ExpiresAt, so that comparison is unknown and
    /// leaves them open. The first unanswered question by DisplayOrder is then stamped and
    /// returned.
    /// </summary>
    public async Task<OnlineAssessmentQuestionResponse?> GetCurrentQuestionAsync(long id, long userId, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        // COALESCE keeps the first PresentedAt and ExpiresAt, so reloading does not restart the
        // clock. For example, with a 60-second limit, a question presented at 10:00:00 expires at
        // 10:01:00; a reload at 10:00:30 keeps 10:01:00. When no question remains, @Q is NULL and
        // both result sets are empty.
        const string SQL = """
DECLARE @Student bigint=(SELECT s.StudentID FROM security.AppUser u JOIN core.Student s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentAttempt WHERE AttemptID=@Id AND StudentID=@Student AND Status=N'InProgress') THROW 51113,'Attempt not found.',1;UPDATE academic.OnlineAssessmentAttemptQuestion SET AnsweredAt=SYSUTCDATETIME(),IsCorrect=0,MarksAwarded=0 WHERE AttemptID=@Id AND AnsweredAt IS NULL AND ExpiresAt<SYSUTCDATETIME();DECLARE @Q bigint=(SELECT TOP 1 AttemptQuestionID FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id AND AnsweredAt IS NULL ORDER BY DisplayOrder);UPDATE aq SET PresentedAt=COALESCE(PresentedAt,SYSUTCDATETIME()),ExpiresAt=COALESCE(ExpiresAt,DATEADD(second,q.TimeLimitSeconds,SYSUTCDATETIME())) FROM academic.OnlineAssessmentAttemptQuestion aq JOIN academic.OnlineAssessmentQuestion q ON q.QuestionID=aq.QuestionID WHERE aq.AttemptQuestionID=@Q;SELECT aq.AttemptID,aq.AttemptQuestionID,aq.DisplayOrder,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id) QuestionCount,q.StemHtml,CAST(q.TimeLimitSeconds AS int) TimeLimitSeconds,aq.PresentedAt,aq.ExpiresAt FROM academic.OnlineAssessmentAttemptQuestion aq JOIN academic.OnlineAssessmentQuestion q ON q.QuestionID=aq.QuestionID WHERE aq.AttemptQuestionID=@Q;SELECT o.OptionID,CAST(ao.DisplayOrder AS int) DisplayOrder,o.ContentHtml FROM academic.OnlineAssessmentAttemptOption ao JOIN academic.OnlineAssessmentOption o ON o.OptionID=ao.OptionID WHERE ao.AttemptQuestionID=@Q ORDER BY ao.DisplayOrder;
""";
        using var grid = await db.QueryMultipleAsync(new CommandDefinition(SQL, new { Id = id, UserId = userId }, cancellationToken: token));
        // Both sets are read before the null check; an empty header means every question is
        // answered or expired.
        var header = await grid.ReadSingleOrDefaultAsync<QuestionHeader>();
        var options = (await grid.ReadAsync<OnlineAssessmentOptionResponse>()).ToArray();
        return header is null ? null : new(header.AttemptId, header.AttemptQuestionId, header.DisplayOrder, header.QuestionCount, header.StemHtml, header.TimeLimitSeconds, header.PresentedAt, header.ExpiresAt, options);
    }
    public async Task<OnlineAssessmentAnswerResponse> SubmitAnswerAsync(long attemptId, long questionId, SubmitOnlineAssessmentAnswerRequest request, long userId, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        // Scoring: a correct answer earns Marks and a wrong one subtracts NegativeMarks. With
        // Marks 4 and NegativeMarks 1, that is +4 or −1. A late answer records 0 and no selected
        // option. The `AnsweredAt IS NULL` filter lets only the first submission update the row.
        // @@ROWCOUNT is read immediately after the UPDATE, so Accepted is 0 for a repeat.
        // NextDisplayOrder is NULL once nothing remains unanswered.
        const string SQL = """
DECLARE @Student bigint=(SELECT s.StudentID FROM security.AppUser u JOIN core.Student s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentAttempt WHERE AttemptID=@Attempt AND StudentID=@Student AND Status=N'InProgress') THROW 51113,'Attempt not found.',1;IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentAttemptOption WHERE AttemptQuestionID=@Question AND OptionID=@Option) THROW 51114,'Invalid option.',1;DECLARE @Late bit=IIF(EXISTS(SELECT 1 FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptQuestionID=@Question AND AttemptID=@Attempt AND AnsweredAt IS NULL AND ExpiresAt>=SYSUTCDATETIME()),0,1);UPDATE aq SET AnsweredAt=SYSUTCDATETIME(),SelectedOptionID=IIF(@Late=0,@Option,NULL),IsCorrect=IIF(@Late=0 AND o.IsCorrect=1,1,0),MarksAwarded=CASE WHEN @Late=1 THEN 0 WHEN o.IsCorrect=1 THEN q.Marks ELSE -q.NegativeMarks END FROM academic.OnlineAssessmentAttemptQuestion aq JOIN academic.OnlineAssessmentQuestion q ON q.QuestionID=aq.QuestionID JOIN academic.OnlineAssessmentOption o ON o.OptionID=@Option WHERE aq.AttemptQuestionID=@Question AND aq.AttemptID=@Attempt AND aq.AnsweredAt IS NULL;SELECT CAST(IIF(@@ROWCOUNT=1 AND @Late=0,1,0) AS bit) Accepted,@Late TimedOut,(SELECT MIN(DisplayOrder) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Attempt AND AnsweredAt IS NULL) NextDisplayOrder;
""";
        return await db.QuerySingleAsync<OnlineAssessmentAnswerResponse>(new CommandDefinition(SQL, new { Attempt = attemptId, Question = questionId, Option = request.OptionId, UserId = userId }, cancellationToken: token));
    }
    /// <summary>
    /// Closes the attempt. Unanswered questions get zero marks, and the score is then stored and
    /// merged into the exam marks for the assessment's Exam.
    /// </summary>
    public async Task<OnlineAssessmentResultResponse> SubmitAttemptAsync(long id, long userId, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        using var tx = db.BeginTransaction();
        try
        {
            // A negative total is clamped to 0. The percentage is 0 when the maximum is 0, which
            // avoids division by zero. For example, awards of 4, 4, −1 and 0 out of a maximum of
            // 10 give a score of 7 and 70%, which passes a PassPercentage of 60. The MERGE is
            // keyed on exam, student and subject, so each later submitted attempt overwrites the
            // earlier mark. It records the assessment's creator as the entering staff member.
            const string SQL = """
DECLARE @Student bigint=(SELECT s.StudentID FROM security.AppUser u JOIN core.Student s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);IF NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentAttempt WHERE AttemptID=@Id AND StudentID=@Student AND Status=N'InProgress') THROW 51113,'Attempt not found.',1;UPDATE academic.OnlineAssessmentAttemptQuestion SET AnsweredAt=SYSUTCDATETIME(),IsCorrect=0,MarksAwarded=0 WHERE AttemptID=@Id AND AnsweredAt IS NULL;DECLARE @Score decimal(9,2)=IIF((SELECT SUM(MarksAwarded) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id)<0,0,(SELECT SUM(MarksAwarded) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id)),@Max decimal(9,2)=(SELECT MaximumScore FROM academic.OnlineAssessmentAttempt WHERE AttemptID=@Id),@Pct decimal(5,2);SET @Pct=IIF(@Max=0,0,100*@Score/@Max);UPDATE x SET Status=N'Submitted',SubmittedAt=SYSUTCDATETIME(),Score=@Score,Percentage=@Pct,Passed=IIF(@Pct>=a.PassPercentage,1,0) FROM academic.OnlineAssessmentAttempt x JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=x.OnlineAssessmentID WHERE x.AttemptID=@Id;MERGE academic.ExamMark t USING(SELECT a.ExamID,x.StudentID,a.SubjectID,@Score Score,a.CreatedByStaffID Staff FROM academic.OnlineAssessmentAttempt x JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=x.OnlineAssessmentID WHERE x.AttemptID=@Id) s ON t.ExamID=s.ExamID AND t.StudentID=s.StudentID AND t.SubjectID=s.SubjectID WHEN MATCHED THEN UPDATE SET TheoryMarks=s.Score,TotalMarks=s.Score,Remarks=N'Online Assessment',EnteredByStaffID=s.Staff,EnteredAt=SYSUTCDATETIME(),IsPublished=1 WHEN NOT MATCHED THEN INSERT(ExamID,StudentID,SubjectID,TheoryMarks,TotalMarks,Remarks,EnteredByStaffID,IsPublished) VALUES(s.ExamID,s.StudentID,s.SubjectID,s.Score,s.Score,N'Online Assessment',s.Staff,1);SELECT x.AttemptID,x.OnlineAssessmentID AssessmentId,a.Title,x.Score,x.MaximumScore,x.Percentage,x.Passed,x.SubmittedAt,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id AND IsCorrect=1) CorrectAnswers,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=@Id) QuestionCount FROM academic.OnlineAssessmentAttempt x JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=x.OnlineAssessmentID WHERE x.AttemptID=@Id;
""";
            var result = await db.QuerySingleAsync<OnlineAssessmentResultResponse>(new CommandDefinition(SQL, new { Id = id, UserId = userId }, tx, cancellationToken: token));
            tx.Commit(); return result;
        }
        catch { tx.Rollback(); throw; }
    }
    public async Task<OnlineAssessmentResultResponse?> GetResultAsync(long id, long userId, bool all, CancellationToken token)
    {
        using var db = await OpenConnectionAsync(token);
        const string SQL = "DECLARE @P bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId),@Student bigint,@Staff bigint;SELECT @Student=StudentID FROM core.Student WHERE PersonID=@P;SELECT @Staff=StaffID FROM core.Staff WHERE PersonID=@P;SELECT x.AttemptID,x.OnlineAssessmentID AssessmentId,a.Title,x.Score,x.MaximumScore,x.Percentage,x.Passed,x.SubmittedAt,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=x.AttemptID AND IsCorrect=1) CorrectAnswers,(SELECT COUNT(*) FROM academic.OnlineAssessmentAttemptQuestion WHERE AttemptID=x.AttemptID) QuestionCount FROM academic.OnlineAssessmentAttempt x JOIN academic.OnlineAssessment a ON a.OnlineAssessmentID=x.OnlineAssessmentID WHERE x.AttemptID=@Id AND x.Status=N'Submitted' AND (x.StudentID=@Student OR @All=1 OR a.CreatedByStaffID=@Staff);";
        return await db.QuerySingleOrDefaultAsync<OnlineAssessmentResultResponse>(new CommandDefinition(SQL, new { Id = id, UserId = userId, All = all }, cancellationToken: token));
    }
    /// <summary>
    /// Dapper fills this row by matching the SQL column aliases to property names. SectionId is
    /// nullable because an assessment may cover a whole grade, and MaxAttempts is int because the
    /// query casts it.
    /// </summary>
    private sealed class AssessmentDetailRow
    {
        public long AssessmentId { get; set; }
        public long ExamTermId { get; set; }
        public long CampusId { get; set; }
        public long GradeLevelId { get; set; }
        public long? SectionId { get; set; }
        public long SubjectId { get; set; }
        public string Title { get; set; } = "";
        public string? InstructionsHtml { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableUntil { get; set; }
        public decimal PassPercentage { get; set; }
        public bool ShuffleQuestions { get; set; }
        public bool ShuffleOptions { get; set; }
        public int MaxAttempts { get; set; }
        public string Status { get; set; } = "";
    }
    /// <summary>
    /// TotalQuestions counts all active questions, while AssessableMarks covers only questions with
    /// a correct option, so the two can disagree before publishing.
    /// </summary>
    private sealed class AssessmentPreviewRow
    {
        public long AssessmentId { get; set; }
        public long ExamTermId { get; set; }
        public long CampusId { get; set; }
        public long GradeLevelId { get; set; }
        public long? SectionId { get; set; }
        public long SubjectId { get; set; }
        public string Title { get; set; } = "";
        public string? InstructionsHtml { get; set; }
        public decimal PassPercentage { get; set; }
        public int MaxAttempts { get; set; }
        public string Status { get; set; } = "";
        public int TotalQuestions { get; set; }
        public decimal AssessableMarks { get; set; }
    }
    /// <summary>
    /// Shared by the detail and preview queries, which both cast TimeLimitSeconds to int to match
    /// this property.
    /// </summary>
    private sealed class AssessmentQuestionRow
    {
        public long QuestionId { get; set; }
        public string StemHtml { get; set; } = "";
        public string? ExplanationHtml { get; set; }
        public string? Topic { get; set; }
        public string Difficulty { get; set; } = "";
        public decimal Marks { get; set; }
        public decimal NegativeMarks { get; set; }
        public int TimeLimitSeconds { get; set; }
        public int SortOrder { get; set; }
    }
    /// <summary>
    /// QuestionId is the key used to group options under their question.
    /// </summary>
    private sealed class AssessmentOptionRow
    {
        public long OptionId { get; set; }
        public long QuestionId { get; set; }
        public string ContentHtml { get; set; } = "";
        public bool IsCorrect { get; set; }
        public int SortOrder { get; set; }
    }
    /// <summary>
    /// Dapper builds this record through its constructor by matching column names to parameter
    /// names. PresentedAt and ExpiresAt can be non-nullable because the batch stamps them before
    /// selecting the row.
    /// </summary>
    private sealed record QuestionHeader(long AttemptId, long AttemptQuestionId, int DisplayOrder, int QuestionCount, string StemHtml, int TimeLimitSeconds, DateTime PresentedAt, DateTime ExpiresAt);
}
