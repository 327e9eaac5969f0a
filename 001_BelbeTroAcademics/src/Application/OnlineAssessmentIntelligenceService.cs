/*
 * Stores, assembles and analyses online assessments for staff users on SQL Server through Dapper.
 * GetAsync first turns due notification schedules into noticeboard posts. It then reads ten result
 * sets in one batch and joins them in memory into one response: bank questions, blueprints,
 * moderation, remediation, notifications, completion, item quality and option choices. Most write
 * methods find the caller's staff ID, write inside a transaction, commit, and then call GetAsync
 * again to return the saved row in its read shape. The all flag widens every query from rows
 * created by the caller's staff record to all rows.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using System.Data;
using Ganss.Xss;

namespace BelbeTro.Academics.Application;

public sealed class OnlineAssessmentIntelligenceService : IOnlineAssessmentIntelligenceService
{
    /// <summary>
    /// Each public method opens its own connection from this factory. When a write method calls
    /// GetAsync after committing, that read runs on a second connection.
    /// </summary>
    private readonly IBelbeTroDbConnectionFactory factory;
    /// <summary>
    /// One sanitizer instance is shared by every call through Clean. Question stems, explanations,
    /// option text and assessment instructions pass through it before they are written.
    /// </summary>
    private static readonly HtmlSanitizer Sanitizer = new();
    /// <summary>
    /// Allowed difficulty values, checked by ValidateBankQuestion with case-sensitive string
    /// equality. Blueprint rule difficulties are not checked against this list.
    /// </summary>
    private static readonly string[] Difficulties = ["Easy", "Medium", "Hard"];
    private static readonly string[] CognitiveLevels =
        ["Remember", "Understand", "Apply", "Analyze", "Evaluate", "Create"];
    /// <summary>
    /// ScheduleNotificationAsync accepts only these types. The processing SQL writes a fixed body
    /// for the first three, and its ELSE branch gives every other type the completion summary text.
    /// </summary>
    private static readonly string[] NotificationTypes =
        ["Opening", "DueSoon", "Overdue", "CompletionSummary"];

    public OnlineAssessmentIntelligenceService(IBelbeTroDbConnectionFactory factory)
    {
        this.factory = factory;
    }

    /// <summary>
    /// This read has side effects: before querying, it marks due notification schedules in scope as
    /// processed and inserts their noticeboard posts.
    /// </summary>
    public async Task<OnlineAssessmentIntelligenceResponse> GetAsync(
        long userId, bool all, CancellationToken token)
    {
        using var db = await factory.CreateOpenConnectionAsync(token);
        // Due schedules are processed first so that the schedule result set read below already
        // shows them as Processed, with ProcessedAt and RecipientCount filled in.
        await ProcessDueNotificationsAsync(db, userId, all, token);
        // @Staff is looked up once for the whole batch. If the user has no staff record it is
        // NULL, so with @All=0 every CreatedByStaffID=@Staff test is unknown and the scoped sets
        // come back empty instead of raising an error. The blueprint rule SELECT has no owner
        // filter; the lookup below only uses rules whose blueprint was returned.
        const string sql = """
DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
SELECT bank.BankQuestionID BankQuestionId,COALESCE(bank.RootQuestionID,bank.BankQuestionID) RootQuestionId,bank.VersionNumber,bank.SubjectID SubjectId,subject.SubjectName,bank.GradeLevelID GradeLevelId,grade.GradeName,bank.StemHtml,bank.ExplanationHtml,bank.Topic,bank.CurriculumOutcome,bank.Difficulty,bank.CognitiveLevel,bank.Marks,bank.NegativeMarks,CAST(bank.TimeLimitSeconds AS int) TimeLimitSeconds,bank.Status
FROM academic.AssessmentQuestionBank bank JOIN academic.Subject subject ON subject.SubjectID=bank.SubjectID LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=bank.GradeLevelID
WHERE bank.Status=N'Active' AND (@All=1 OR bank.CreatedByStaffID=@Staff) ORDER BY bank.CreatedAt DESC;
SELECT optionRow.BankOptionID BankOptionId,optionRow.BankQuestionID,optionRow.ContentHtml,optionRow.IsCorrect,CAST(optionRow.SortOrder AS int) SortOrder,0 SelectedCount,CAST(0 AS decimal(5,2)) SelectionRate FROM academic.AssessmentQuestionBankOption optionRow JOIN academic.AssessmentQuestionBank bank ON bank.BankQuestionID=optionRow.BankQuestionID WHERE bank.Status=N'Active' AND (@All=1 OR bank.CreatedByStaffID=@Staff) ORDER BY optionRow.BankQuestionID,optionRow.SortOrder;
SELECT blueprint.BlueprintID BlueprintId,blueprint.BlueprintName,blueprint.SubjectID SubjectId,subject.SubjectName,blueprint.GradeLevelID GradeLevelId,grade.GradeName,blueprint.TargetQuestionCount,blueprint.TargetMarks,COUNT(DISTINCT blueprintRule.BlueprintRuleID) RuleCount,
       (SELECT COUNT(*) FROM academic.AssessmentQuestionBank bank WHERE bank.SubjectID=blueprint.SubjectID AND (bank.GradeLevelID IS NULL OR bank.GradeLevelID=blueprint.GradeLevelID) AND bank.Status=N'Active') AvailableQuestions,blueprint.Status
FROM academic.AssessmentBlueprint blueprint JOIN academic.Subject subject ON subject.SubjectID=blueprint.SubjectID JOIN core.GradeLevel grade ON grade.GradeLevelID=blueprint.GradeLevelID LEFT JOIN academic.AssessmentBlueprintRule blueprintRule ON blueprintRule.BlueprintID=blueprint.BlueprintID
WHERE @All=1 OR blueprint.CreatedByStaffID=@Staff GROUP BY blueprint.BlueprintID,blueprint.BlueprintName,blueprint.SubjectID,subject.SubjectName,blueprint.GradeLevelID,grade.GradeName,blueprint.TargetQuestionCount,blueprint.TargetMarks,blueprint.Status,blueprint.UpdatedAt ORDER BY blueprint.UpdatedAt DESC;
SELECT BlueprintID,Topic,CurriculumOutcome,Difficulty,CognitiveLevel,QuestionCount,MarksPerQuestion,SortOrder FROM academic.AssessmentBlueprintRule ORDER BY BlueprintID,SortOrder;
SELECT revision.RevisionID RevisionId,assessment.OnlineAssessmentID AssessmentId,assessment.Title AssessmentTitle,revision.RevisionNumber,revision.Status,LTRIM(RTRIM(CONCAT(submitterPerson.FirstName,N' ',ISNULL(submitterPerson.LastName,N'')))) SubmittedBy,revision.SubmittedAt,
       LTRIM(RTRIM(CONCAT(reviewerPerson.FirstName,N' ',ISNULL(reviewerPerson.LastName,N'')))) ReviewerName,decision.DecidedAt,decision.Comments
FROM academic.OnlineAssessmentRevision revision JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=revision.OnlineAssessmentID JOIN core.Staff submitter ON submitter.StaffID=revision.SubmittedByStaffID JOIN core.Person submitterPerson ON submitterPerson.PersonID=submitter.PersonID
LEFT JOIN academic.OnlineAssessmentModerationDecision decision ON decision.RevisionID=revision.RevisionID LEFT JOIN core.Staff reviewer ON reviewer.StaffID=decision.ReviewerStaffID LEFT JOIN core.Person reviewerPerson ON reviewerPerson.PersonID=reviewer.PersonID
WHERE @All=1 OR assessment.CreatedByStaffID=@Staff ORDER BY revision.SubmittedAt DESC;
SELECT remediation.RemediationID RemediationId,remediation.AttemptID AttemptId,student.StudentID StudentId,student.StudentCode,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) StudentName,subject.SubjectName,remediation.Topic,remediation.CurriculumOutcome,remediation.Title,remediation.Instructions,remediation.DueAt,remediation.Status,remediation.CreatedAt
FROM academic.OnlineAssessmentRemediation remediation JOIN core.Student student ON student.StudentID=remediation.StudentID JOIN core.Person person ON person.PersonID=student.PersonID JOIN academic.Subject subject ON subject.SubjectID=remediation.SubjectID JOIN academic.OnlineAssessmentAttempt attempt ON attempt.AttemptID=remediation.AttemptID JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=attempt.OnlineAssessmentID
WHERE @All=1 OR assessment.CreatedByStaffID=@Staff ORDER BY remediation.CreatedAt DESC;
SELECT schedule.NotificationScheduleID NotificationScheduleId,schedule.OnlineAssessmentID AssessmentId,assessment.Title AssessmentTitle,schedule.NotificationType,schedule.ScheduledAt,schedule.Status,schedule.RecipientCount,schedule.ProcessedAt
FROM academic.OnlineAssessmentNotificationSchedule schedule JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=schedule.OnlineAssessmentID WHERE @All=1 OR assessment.CreatedByStaffID=@Staff ORDER BY schedule.ScheduledAt DESC;
;WITH Scope AS
(
 SELECT assessment.OnlineAssessmentID AssessmentId,assessment.Title AssessmentTitle,subject.SubjectName,assessment.AvailableUntil,student.StudentID
 FROM academic.OnlineAssessment assessment JOIN academic.Subject subject ON subject.SubjectID=assessment.SubjectID JOIN core.Student student ON student.CurrentCampusID=assessment.CampusID AND student.CurrentGradeLevelID=assessment.GradeLevelID AND (assessment.SectionID IS NULL OR student.CurrentSectionID=assessment.SectionID)
 WHERE assessment.Status=N'Published' AND (@All=1 OR assessment.CreatedByStaffID=@Staff) AND (NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent assigned WHERE assigned.OnlineAssessmentID=assessment.OnlineAssessmentID) OR EXISTS(SELECT 1 FROM academic.OnlineAssessmentStudent assigned WHERE assigned.OnlineAssessmentID=assessment.OnlineAssessmentID AND assigned.StudentID=student.StudentID))
)
SELECT scope.AssessmentId,scope.AssessmentTitle,scope.SubjectName,scope.AvailableUntil,COUNT(*) EligibleStudents,COUNT(CASE WHEN attempt.AttemptID IS NULL THEN 1 END) NotStarted,COUNT(CASE WHEN attempt.Status=N'InProgress' THEN 1 END) InProgress,COUNT(CASE WHEN attempt.Status=N'Submitted' THEN 1 END) Submitted,COUNT(CASE WHEN scope.AvailableUntil<SYSUTCDATETIME() AND (attempt.AttemptID IS NULL OR attempt.Status<>N'Submitted') THEN 1 END) Overdue,CAST(100.0*COUNT(CASE WHEN attempt.Status=N'Submitted' THEN 1 END)/NULLIF(COUNT(*),0) AS decimal(5,2)) CompletionRate
FROM Scope scope OUTER APPLY(SELECT TOP 1 value.AttemptID,value.Status FROM academic.OnlineAssessmentAttempt value WHERE value.OnlineAssessmentID=scope.AssessmentId AND value.StudentID=scope.StudentID ORDER BY value.AttemptNumber DESC) attempt GROUP BY scope.AssessmentId,scope.AssessmentTitle,scope.SubjectName,scope.AvailableUntil ORDER BY scope.AvailableUntil;
;WITH Responses AS
(
 SELECT question.QuestionID,assessment.OnlineAssessmentID AssessmentId,assessment.Title AssessmentTitle,subject.SubjectName,COALESCE(question.Topic,N'Unclassified') Topic,bank.CurriculumOutcome,question.Difficulty,COALESCE(bank.CognitiveLevel,N'Understand') CognitiveLevel,attempt.Percentage,CAST(CASE WHEN attemptQuestion.IsCorrect=1 THEN 1.0 ELSE 0.0 END AS decimal(5,2)) Correct,DATEDIFF(second,attemptQuestion.PresentedAt,attemptQuestion.AnsweredAt) Seconds
 FROM academic.OnlineAssessmentAttemptQuestion attemptQuestion JOIN academic.OnlineAssessmentAttempt attempt ON attempt.AttemptID=attemptQuestion.AttemptID AND attempt.Status=N'Submitted' JOIN academic.OnlineAssessmentQuestion question ON question.QuestionID=attemptQuestion.QuestionID JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=question.OnlineAssessmentID JOIN academic.Subject subject ON subject.SubjectID=assessment.SubjectID LEFT JOIN academic.AssessmentQuestionBank bank ON bank.BankQuestionID=question.BankQuestionID WHERE @All=1 OR assessment.CreatedByStaffID=@Staff
), AssessmentAverages AS (SELECT AssessmentId,AVG(Percentage) AveragePercentage FROM Responses GROUP BY AssessmentId)
SELECT response.QuestionID QuestionId,response.AssessmentId,response.AssessmentTitle,response.SubjectName,response.Topic,response.CurriculumOutcome,response.Difficulty,response.CognitiveLevel,COUNT(*) ResponseCount,100*AVG(response.Correct) CorrectRate,
       100*(COALESCE(AVG(CASE WHEN response.Percentage>=averageRow.AveragePercentage THEN response.Correct END),0)-COALESCE(AVG(CASE WHEN response.Percentage<averageRow.AveragePercentage THEN response.Correct END),0)) DiscriminationIndex,COALESCE(AVG(CONVERT(decimal(10,2),response.Seconds)),0) AverageSeconds
FROM Responses response JOIN AssessmentAverages averageRow ON averageRow.AssessmentId=response.AssessmentId GROUP BY response.QuestionID,response.AssessmentId,response.AssessmentTitle,response.SubjectName,response.Topic,response.CurriculumOutcome,response.Difficulty,response.CognitiveLevel;
SELECT optionRow.OptionID OptionId,attemptQuestion.QuestionID,optionRow.ContentHtml,optionRow.IsCorrect,COUNT(CASE WHEN attemptQuestion.SelectedOptionID=optionRow.OptionID THEN 1 END) SelectedCount,CAST(100.0*COUNT(CASE WHEN attemptQuestion.SelectedOptionID=optionRow.OptionID THEN 1 END)/NULLIF(COUNT(attemptQuestion.AttemptQuestionID),0) AS decimal(5,2)) SelectionRate
FROM academic.OnlineAssessmentOption optionRow JOIN academic.OnlineAssessmentQuestion question ON question.QuestionID=optionRow.QuestionID JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=question.OnlineAssessmentID LEFT JOIN (academic.OnlineAssessmentAttemptQuestion attemptQuestion JOIN academic.OnlineAssessmentAttempt attempt ON attempt.AttemptID=attemptQuestion.AttemptID AND attempt.Status=N'Submitted') ON attemptQuestion.QuestionID=question.QuestionID
WHERE @All=1 OR assessment.CreatedByStaffID=@Staff GROUP BY optionRow.OptionID,attemptQuestion.QuestionID,optionRow.ContentHtml,optionRow.IsCorrect,optionRow.SortOrder ORDER BY attemptQuestion.QuestionID,optionRow.SortOrder;
""";
        // UserId and All are bound once for every statement in the batch. The grid must be read in
        // the same order as the SELECTs, one ReadAsync per result set.
        using var grid = await db.QueryMultipleAsync(
            new CommandDefinition(sql, new { UserId = userId, All = all }, cancellationToken: token));
        // Only Active bank rows are returned, newest first. An edited question therefore shows
        // only its latest version, because SaveBankQuestionAsync retires the one it replaces.
        var bankRows = (await grid.ReadAsync<BankRow>()).ToArray();
        // A lookup returns an empty sequence for a missing key, so a question without options gets
        // an empty option list. SelectedCount and SelectionRate are constant zeros in this result
        // set.
        var bankOptions = (await grid.ReadAsync<BankOptionRow>()).ToLookup(x => x.BankQuestionId);
        var blueprintRows = (await grid.ReadAsync<BlueprintRow>()).ToArray();
        // Grouped by BlueprintID so each blueprint gets its own rules, in SortOrder order from the
        // SQL.
        var blueprintRules = (await grid.ReadAsync<BlueprintRuleRow>()).ToLookup(x => x.BlueprintId);
        // Decision fields come from LEFT JOINs, so a pending revision has a null DecidedAt and
        // Comments. CONCAT treats NULL as empty, so ReviewerName becomes an empty string after
        // trimming, not null.
        var moderation = (await grid.ReadAsync<AssessmentModerationResponse>()).ToArray();
        var remediation = (await grid.ReadAsync<AssessmentRemediationResponse>()).ToArray();
        var notifications = (await grid.ReadAsync<AssessmentNotificationResponse>()).ToArray();
        // For each published assessment in scope, eligible students match its campus, grade and
        // (if set) section. If any OnlineAssessmentStudent rows exist, only those students count.
        // Only each student's highest AttemptNumber is counted. Example: 30 eligible students with
        // 20 latest attempts submitted gives CompletionRate 66.67.
        var completion = (await grid.ReadAsync<AssessmentCompletionResponse>()).ToArray();
        // Only submitted attempts count. Responses are split by whether the attempt's percentage
        // is at or above the assessment's average. DiscriminationIndex is 100 times the difference
        // between the two groups' correct rates: 0.80 above and 0.30 below gives 50. If a group is
        // empty, its rate counts as 0.
        var qualityRows = (await grid.ReadAsync<QualityRow>()).ToArray();
        // The distractor result set groups by option ID and by the attempt question's QuestionID.
        // An option whose question has no submitted attempt rows comes back with a null QuestionID and a
        // SelectedCount of 0. Keying the lookup by QuestionId means the options end up under the
        // question they were answered on.
        var distractors = (await grid.ReadAsync<DistractorRow>()).ToLookup(x => x.QuestionId);
        // Each bank question and blueprint picks up its own children from the lookups. Moderation,
        // remediation, notifications and completion are passed through exactly as read.
        return new OnlineAssessmentIntelligenceResponse(
            [.. bankRows.Select(x => x.ToResponse(bankOptions[x.BankQuestionId]))],
            [.. blueprintRows.Select(x => x.ToResponse(blueprintRules[x.BlueprintId]))],
            moderation,
            remediation,
            notifications,
            completion,
            [.. qualityRows.Select(x => x.ToResponse(distractors[x.QuestionId]))]);
    }

    /// <summary>
    /// An edit never changes a row in place. The old row is retired and a new row is inserted with
    /// the same root and the next version number across the whole family. Example: editing version
    /// 2 of root 10 when version 3 already exists gives version 4 and retires version 2.
    /// </summary>
    public async Task<AssessmentBankQuestionResponse> SaveBankQuestionAsync(
        SaveAssessmentBankQuestionRequest request, long userId, CancellationToken token)
    {
        // Validation runs before the connection opens, so a bad request costs no database round
        // trip.
        ValidateBankQuestion(request);
        using var db = await factory.CreateOpenConnectionAsync(token);
        // Serializable isolation keeps the locks from the version lookup until commit, so two
        // edits of one root cannot both read the same maximum and commit together.
        using var tx = db.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            long? root = null;
            var version = 1;
            if (request.BankQuestionId is { } oldId)
            {
                // The owner filter means only the staff member who created the item can version
                // it.
                var ancestry = await db.QuerySingleOrDefaultAsync<(long Root, int Version)>(
                    new CommandDefinition("SELECT COALESCE(RootQuestionID,BankQuestionID) RootQuestionId,VersionNumber FROM academic.AssessmentQuestionBank WHERE BankQuestionID=@Id AND CreatedByStaffID=@Staff", new { Id = request.BankQuestionId.Value, Staff = staff }, tx, cancellationToken: token));
                // When no row matches, QuerySingleOrDefaultAsync yields the default tuple (0, 0).
                // A zero root therefore means the item is missing or owned by someone else.
                if (ancestry.Root == 0) throw new InvalidOperationException("Question bank item was not found.");
                root = ancestry.Root;
                // The version comes from the highest version anywhere in the family, not from the
                // edited row. Editing an older version still moves past every newer one.
                version = await db.ExecuteScalarAsync<int>(
                    new CommandDefinition("SELECT ISNULL(MAX(VersionNumber),0)+1 FROM academic.AssessmentQuestionBank WHERE COALESCE(RootQuestionID,BankQuestionID)=@Root", new { Root = root }, tx, cancellationToken: token));
                await db.ExecuteAsync(
                    new CommandDefinition("UPDATE academic.AssessmentQuestionBank SET Status=N'Retired',RetiredAt=SYSUTCDATETIME() WHERE BankQuestionID=@Id", new { Id = request.BankQuestionId.Value }, tx, cancellationToken: token));
            }
            const string questionSql = """
INSERT academic.AssessmentQuestionBank(RootQuestionID,VersionNumber,SubjectID,GradeLevelID,CreatedByStaffID,StemHtml,ExplanationHtml,Topic,CurriculumOutcome,Difficulty,CognitiveLevel,Marks,NegativeMarks,TimeLimitSeconds)
OUTPUT INSERTED.BankQuestionID VALUES(@Root,@Version,@SubjectId,@GradeLevelId,@Staff,@StemHtml,@ExplanationHtml,@Topic,@CurriculumOutcome,@Difficulty,@CognitiveLevel,@Marks,@NegativeMarks,@TimeLimitSeconds)
""";
            // Root stays null for a brand-new question. The reads then use COALESCE to treat the
            // new ID as its own root.
            var id = await db.ExecuteScalarAsync<long>(
                new CommandDefinition(questionSql, new { Root = root, Version = version, request.SubjectId, request.GradeLevelId, Staff = staff, StemHtml = Clean(request.StemHtml), ExplanationHtml = Clean(request.ExplanationHtml), Topic = request.Topic.Trim(), CurriculumOutcome = Trim(request.CurriculumOutcome), request.Difficulty, request.CognitiveLevel, request.Marks, request.NegativeMarks, request.TimeLimitSeconds }, tx, cancellationToken: token));
            // Options are written in SortOrder order. ValidateBankQuestion has already ensured
            // there are 2 to 10 of them, with unique sort orders and exactly one correct.
            foreach (var option in request.Options.OrderBy(x => x.SortOrder))
            {
                await db.ExecuteAsync(
                    new CommandDefinition("INSERT academic.AssessmentQuestionBankOption(BankQuestionID,ContentHtml,SortOrder,IsCorrect) VALUES(@Id,@ContentHtml,@SortOrder,@IsCorrect)", new { Id = id, ContentHtml = Clean(option.ContentHtml), option.SortOrder, option.IsCorrect }, tx, cancellationToken: token));
            }
            // The commit must come before GetAsync, because that call uses a separate connection
            // that would not see rows uncommitted here.
            tx.Commit();
            // The new row is Active and owned by the caller, so it is always in the owned scope
            // (all=false) and Single finds exactly one match.
            return (await GetAsync(userId, false, token)).BankQuestions.Single(x => x.BankQuestionId == id);
        }
        catch
        {
            // After a commit or rollback, Connection is null. If the GetAsync call after commit
            // fails, no second rollback is attempted and the exception still propagates.
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Every call inserts a new blueprint; this method has no path that updates an existing one.
    /// </summary>
    public async Task<AssessmentBlueprintResponse> SaveBlueprintAsync(
        SaveAssessmentBlueprintRequest request, long userId, CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(request.BlueprintName)
            || request.SubjectId <= 0
            || request.GradeLevelId <= 0
            || request.Rules.Count == 0)
        {
            throw new ArgumentException("Blueprint name, subject, grade, and at least one rule are required.");
        }
        // The rules must add up exactly to the targets. Example: rules of 5 questions at 2 marks
        // and 10 at 1 mark need TargetQuestionCount 15 and TargetMarks 20.
        if (request.Rules.Sum(x => x.QuestionCount) != request.TargetQuestionCount
            || request.Rules.Sum(x => x.QuestionCount * x.MarksPerQuestion) != request.TargetMarks)
        {
            throw new ArgumentException("Blueprint rule counts and marks must equal the blueprint targets.");
        }
        using var db = await factory.CreateOpenConnectionAsync(token);
        using var tx = db.BeginTransaction();
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            const string sql = """
INSERT academic.AssessmentBlueprint(BlueprintName,SubjectID,GradeLevelID,CreatedByStaffID,TargetQuestionCount,TargetMarks) OUTPUT INSERTED.BlueprintID VALUES(@Name,@Subject,@Grade,@Staff,@Count,@Marks)
""";
            var id = await db.ExecuteScalarAsync<long>(
                new CommandDefinition(sql, new { Name = request.BlueprintName.Trim(), Subject = request.SubjectId, Grade = request.GradeLevelId, Staff = staff, Count = request.TargetQuestionCount, Marks = request.TargetMarks }, tx, cancellationToken: token));
            foreach (var rule in request.Rules.OrderBy(x => x.SortOrder))
            {
                await db.ExecuteAsync(
                    new CommandDefinition("INSERT academic.AssessmentBlueprintRule(BlueprintID,Topic,CurriculumOutcome,Difficulty,CognitiveLevel,QuestionCount,MarksPerQuestion,SortOrder) VALUES(@Id,@Topic,@Outcome,@Difficulty,@Cognitive,@Count,@Marks,@Order)", new { Id = id, Topic = Trim(rule.Topic), Outcome = Trim(rule.CurriculumOutcome), rule.Difficulty, rule.CognitiveLevel, rule.QuestionCount, rule.MarksPerQuestion, rule.SortOrder }, tx, cancellationToken: token));
            }
            tx.Commit();
            // The new blueprint is owned by the caller, so the owned-scope read returns it.
            return (await GetAsync(userId, false, token)).Blueprints.Single(x => x.BlueprintId == id);
        }
        catch
        {
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Fills an assessment from the bank, one blueprint rule at a time. Each matching question is
    /// copied with its options, and the run is recorded with the seed used.
    /// </summary>
    public async Task<BlueprintGenerationResponse> GenerateAssessmentAsync(
        GenerateBlueprintAssessmentRequest request, long userId, CancellationToken token)
    {
        using var db = await factory.CreateOpenConnectionAsync(token);
        using var tx = db.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            // Only an Active blueprint created by the caller can be used; anything else fails
            // before any write.
            var blueprint = await db.QuerySingleOrDefaultAsync<BlueprintHeader>(new CommandDefinition("SELECT BlueprintID,SubjectID,GradeLevelID,TargetQuestionCount,TargetMarks FROM academic.AssessmentBlueprint WHERE BlueprintID=@Id AND Status=N'Active' AND CreatedByStaffID=@Staff", new { Id = request.BlueprintId, Staff = staff }, tx, cancellationToken: token))
                ?? throw new InvalidOperationException("Active owned blueprint was not found.");
            // Rules are processed in SortOrder order. That order becomes the question order in the
            // generated assessment.
            var rules = (await db.QueryAsync<BlueprintRuleRow>(new CommandDefinition("SELECT BlueprintID,Topic,CurriculumOutcome,Difficulty,CognitiveLevel,QuestionCount,MarksPerQuestion,SortOrder FROM academic.AssessmentBlueprintRule WHERE BlueprintID=@Id ORDER BY SortOrder", new { Id = request.BlueprintId }, tx, cancellationToken: token))).ToArray();
            // A supplied seed is used as given. Otherwise a random seed of 1 or more is drawn and
            // stored with the run.
            var seed = request.RandomSeed ?? Random.Shared.Next(1, int.MaxValue);
            var selected = new List<(BankCandidate Bank, decimal Marks)>();
            foreach (var rule in rules)
            {
                // A null field on a rule matches any value. Questions already picked for earlier
                // rules are excluded, so no bank question is used twice. The order is a shuffle
                // keyed by seed, rule sort order and question ID, and Take keeps the first
                // QuestionCount.
                var candidates = (await db.QueryAsync<BankCandidate>(new CommandDefinition(@"SELECT bank.BankQuestionID,bank.StemHtml,bank.ExplanationHtml,bank.Topic,bank.Difficulty,bank.NegativeMarks,CAST(bank.TimeLimitSeconds AS int) TimeLimitSeconds
FROM academic.AssessmentQuestionBank bank WHERE bank.Status=N'Active' AND bank.SubjectID=@Subject AND (bank.GradeLevelID IS NULL OR bank.GradeLevelID=@Grade)
AND (@Topic IS NULL OR bank.Topic=@Topic) AND (@Outcome IS NULL OR bank.CurriculumOutcome=@Outcome) AND (@Difficulty IS NULL OR bank.Difficulty=@Difficulty) AND (@Cognitive IS NULL OR bank.CognitiveLevel=@Cognitive)", new { Subject = blueprint.SubjectId, Grade = blueprint.GradeLevelId, rule.Topic, Outcome = rule.CurriculumOutcome, rule.Difficulty, Cognitive = rule.CognitiveLevel }, tx, cancellationToken: token))).Where(x => selected.All(y => y.Bank.BankQuestionId != x.BankQuestionId)).OrderBy(x => HashCode.Combine(seed, rule.SortOrder, x.BankQuestionId)).Take(rule.QuestionCount).ToArray();
                // A rule with too few remaining matches aborts the whole generation; the catch
                // block rolls back everything inserted so far.
                if (candidates.Length != rule.QuestionCount) throw new InvalidOperationException($"Blueprint rule {rule.SortOrder} needs {rule.QuestionCount} matching questions but only {candidates.Length} are available.");
                // Each selected question carries the rule's MarksPerQuestion, not the Marks stored
                // on the bank question.
                selected.AddRange(candidates.Select(x => (x, rule.MarksPerQuestion)));
            }
            const string assessmentSql = """
INSERT academic.OnlineAssessment(ExamTermID,CampusID,GradeLevelID,SectionID,SubjectID,CreatedByStaffID,Title,InstructionsHtml,AvailableFrom,AvailableUntil,PassPercentage,ShuffleQuestions,ShuffleOptions,MaxAttempts)
OUTPUT INSERTED.OnlineAssessmentID VALUES(@Term,@Campus,@Grade,@Section,@Subject,@Staff,@Title,@Instructions,@From,@Until,@Pass,1,1,@Attempts)
""";
            // Question and option shuffling are always switched on for generated assessments.
            // Subject and grade come from the blueprint, not the request.
            var assessmentId = await db.ExecuteScalarAsync<long>(new CommandDefinition(assessmentSql, new { Term = request.ExamTermId, Campus = request.CampusId, Grade = blueprint.GradeLevelId, Section = request.SectionId, Subject = blueprint.SubjectId, Staff = staff, Title = request.Title.Trim(), Instructions = Clean(request.InstructionsHtml), From = request.AvailableFrom, Until = request.AvailableUntil, Pass = request.PassPercentage, Attempts = request.MaxAttempts }, tx, cancellationToken: token));
            // Distinct prevents duplicate assignment rows. If no student IDs are given, no rows
            // are written, and the completion query then treats every student on the matching
            // roster as eligible.
            foreach (var studentId in request.StudentIds.Distinct())
            {
                await db.ExecuteAsync(new CommandDefinition("INSERT academic.OnlineAssessmentStudent(OnlineAssessmentID,StudentID) VALUES(@Assessment,@Student)", new { Assessment = assessmentId, Student = studentId }, tx, cancellationToken: token));
            }
            var order = 0;
            foreach (var item in selected)
            {
                const string questionSql = "INSERT academic.OnlineAssessmentQuestion(OnlineAssessmentID,BankQuestionID,StemHtml,ExplanationHtml,Topic,Difficulty,Marks,NegativeMarks,TimeLimitSeconds,SortOrder) OUTPUT INSERTED.QuestionID VALUES(@Assessment,@Bank,@Stem,@Explanation,@Topic,@Difficulty,@Marks,@Negative,@Seconds,@Order)";
                // Negative marks are capped at the question's marks from the rule. Example: bank
                // NegativeMarks 2 with rule marks 1 stores 1. Order runs 1, 2, 3… across all
                // rules.
                var questionId = await db.ExecuteScalarAsync<long>(
                    new CommandDefinition(questionSql, new { Assessment = assessmentId, Bank = item.Bank.BankQuestionId, Stem = item.Bank.StemHtml, Explanation = item.Bank.ExplanationHtml, Topic = item.Bank.Topic, Difficulty = item.Bank.Difficulty, Marks = item.Marks, Negative = Math.Min(item.Bank.NegativeMarks, item.Marks), Seconds = item.Bank.TimeLimitSeconds, Order = ++order }, tx, cancellationToken: token));
                // Options are copied server-side from the bank question, keeping their content,
                // order and correct flag.
                await db.ExecuteAsync(
                    new CommandDefinition("INSERT academic.OnlineAssessmentOption(QuestionID,ContentHtml,SortOrder,IsCorrect) SELECT @Question,ContentHtml,SortOrder,IsCorrect FROM academic.AssessmentQuestionBankOption WHERE BankQuestionID=@Bank", new { Question = questionId, Bank = item.Bank.BankQuestionId }, tx, cancellationToken: token));
            }
            const string runSql = """
INSERT academic.AssessmentBlueprintRun(BlueprintID,OnlineAssessmentID,RandomSeed,SelectedQuestionCount,SelectedMarks,GeneratedByStaffID) OUTPUT INSERTED.BlueprintRunID VALUES(@Blueprint,@Assessment,@Seed,@Count,@Marks,@Staff)
""";
            var runId = await db.ExecuteScalarAsync<long>(
                new CommandDefinition(runSql, new { Blueprint = request.BlueprintId, Assessment = assessmentId, Seed = seed, Count = selected.Count, Marks = selected.Sum(x => x.Marks), Staff = staff }, tx, cancellationToken: token));
            tx.Commit();
            // The response is built from local values without calling GetAsync again.
            return new BlueprintGenerationResponse(assessmentId, runId, seed, selected.Count, selected.Sum(x => x.Marks), "Draft");
        }
        catch
        {
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Captures the draft, its questions and their options as one JSON snapshot. It then stores
    /// that snapshot as a new pending revision, replacing any earlier pending one.
    /// </summary>
    public async Task<AssessmentModerationResponse> SubmitModerationAsync(
        long assessmentId, SubmitAssessmentModerationRequest request, long userId, bool all, CancellationToken token)
    {
        using var db = await factory.CreateOpenConnectionAsync(token);
        using var tx = db.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            // With all set, any creator's draft qualifies; otherwise only the caller's own drafts
            // do.
            var row = await db.QuerySingleOrDefaultAsync<(string Title, long Owner)>(new CommandDefinition("SELECT Title,CreatedByStaffID Owner FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id AND Status=N'Draft' AND (@All=1 OR CreatedByStaffID=@Staff)", new { Id = assessmentId, All = all, Staff = staff }, tx, cancellationToken: token));
            // A missing row yields the default tuple, so an Owner of 0 means no matching draft.
            if (row.Owner == 0) throw new InvalidOperationException("Owned draft was not found.");
            // FOR JSON nests options inside questions inside the assessment. WITHOUT_ARRAY_WRAPPER
            // returns a single object, and the trimmed note is stored in it as SubmissionNote.
            var snapshot = await db.ExecuteScalarAsync<string>(new CommandDefinition("SELECT (SELECT assessment.*, (SELECT question.*, (SELECT optionRow.* FROM academic.OnlineAssessmentOption optionRow WHERE optionRow.QuestionID=question.QuestionID FOR JSON PATH) Options FROM academic.OnlineAssessmentQuestion question WHERE question.OnlineAssessmentID=assessment.OnlineAssessmentID FOR JSON PATH) Questions, @Note SubmissionNote FROM academic.OnlineAssessment assessment WHERE assessment.OnlineAssessmentID=@Id FOR JSON PATH,WITHOUT_ARRAY_WRAPPER)", new { Id = assessmentId, Note = Trim(request.SubmissionNote) }, tx, cancellationToken: token));
            // Any revision still pending is marked Superseded, so at most one pending revision per
            // assessment is left by this method.
            await db.ExecuteAsync(new CommandDefinition("UPDATE academic.OnlineAssessmentRevision SET Status=N'Superseded' WHERE OnlineAssessmentID=@Id AND Status=N'Pending'", new { Id = assessmentId }, tx, cancellationToken: token));
            // The revision number is computed inside the INSERT. Example: existing revisions 1 and
            // 2 make this one 3.
            var revisionId = await db.ExecuteScalarAsync<long>(new CommandDefinition("INSERT academic.OnlineAssessmentRevision(OnlineAssessmentID,RevisionNumber,SnapshotJson,SubmittedByStaffID) OUTPUT INSERTED.RevisionID VALUES(@Id,(SELECT ISNULL(MAX(RevisionNumber),0)+1 FROM academic.OnlineAssessmentRevision WHERE OnlineAssessmentID=@Id),@Snapshot,@Staff)", new { Id = assessmentId, Snapshot = snapshot, Staff = staff }, tx, cancellationToken: token));
            tx.Commit();
            return (await GetAsync(userId, all, token)).Moderation.Single(x => x.RevisionId == revisionId);
        }
        catch
        {
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    public async Task<AssessmentModerationResponse> DecideModerationAsync(
        long revisionId, DecideAssessmentModerationRequest request, long userId, CancellationToken token)
    {
        // The decision must match one of the two strings exactly, including case.
        if (request.Decision is not ("Approved" or "ChangesRequested")) throw new ArgumentException("Decision must be Approved or ChangesRequested.");
        using var db = await factory.CreateOpenConnectionAsync(token);
        using var tx = db.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            // The Pending guard in the UPDATE means a revision can only be decided once. A second
            // attempt changes no rows and throws, rolling back.
            if (await db.ExecuteAsync(new CommandDefinition("UPDATE academic.OnlineAssessmentRevision SET Status=@Decision WHERE RevisionID=@Id AND Status=N'Pending'", new { Id = revisionId, request.Decision }, tx, cancellationToken: token)) == 0) throw new InvalidOperationException("Pending moderation revision was not found.");
            await db.ExecuteAsync(new CommandDefinition("INSERT academic.OnlineAssessmentModerationDecision(RevisionID,ReviewerStaffID,Decision,Comments) VALUES(@Id,@Staff,@Decision,@Comments)", new { Id = revisionId, Staff = staff, request.Decision, Comments = Trim(request.Comments) }, tx, cancellationToken: token));
            tx.Commit();
            // The read uses all=true, so the reviewer gets the revision back even when someone
            // else owns the assessment.
            return (await GetAsync(userId, true, token)).Moderation.Single(x => x.RevisionId == revisionId);
        }
        catch
        {
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    public async Task<IReadOnlyCollection<AssessmentRemediationResponse>> GenerateRemediationAsync(
        long attemptId, GenerateAssessmentRemediationRequest request, long userId, bool all, CancellationToken token)
    {
        // The threshold must be in (0, 100] and the due interval in 1 to 365 days.
        if (request.WeakThreshold <= 0 || request.WeakThreshold > 100 || request.DueInDays is < 1 or > 365) throw new ArgumentException("Weak threshold or due interval is invalid.");
        using var db = await factory.CreateOpenConnectionAsync(token);
        using var tx = db.BeginTransaction();
        try
        {
            var staff = await StaffAsync(db, tx, userId, token);
            // Groups one submitted attempt's answers by question topic, using 'General review' for
            // a null topic, and computes each topic's percentage correct. A remediation row is
            // inserted for each topic below the threshold that has none yet. Example: 2 of 5
            // correct is 40, which is below a threshold of 50. Re-running skips topics that
            // already have a remediation row.
            const string sql = @"
;WITH Weak AS
(
 SELECT attempt.AttemptID,attempt.StudentID,assessment.SubjectID,COALESCE(question.Topic,N'General review') Topic,MAX(bank.CurriculumOutcome) CurriculumOutcome,100.0*SUM(CASE WHEN attemptQuestion.IsCorrect=1 THEN 1 ELSE 0 END)/COUNT(*) SuccessRate,assessment.CreatedByStaffID
 FROM academic.OnlineAssessmentAttempt attempt JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=attempt.OnlineAssessmentID JOIN academic.OnlineAssessmentAttemptQuestion attemptQuestion ON attemptQuestion.AttemptID=attempt.AttemptID JOIN academic.OnlineAssessmentQuestion question ON question.QuestionID=attemptQuestion.QuestionID LEFT JOIN academic.AssessmentQuestionBank bank ON bank.BankQuestionID=question.BankQuestionID
 WHERE attempt.AttemptID=@Attempt AND attempt.Status=N'Submitted' AND (@All=1 OR assessment.CreatedByStaffID=@Staff) GROUP BY attempt.AttemptID,attempt.StudentID,assessment.SubjectID,COALESCE(question.Topic,N'General review'),assessment.CreatedByStaffID
)
INSERT academic.OnlineAssessmentRemediation(AttemptID,StudentID,SubjectID,Topic,CurriculumOutcome,Title,Instructions,DueAt,CreatedByStaffID)
SELECT AttemptID,StudentID,SubjectID,Topic,CurriculumOutcome,CONCAT(N'Remediation: ',Topic),CONCAT(N'Review ',Topic,N', revisit the worked explanation, and complete targeted practice before the due date.'),DATEADD(day,@Days,SYSUTCDATETIME()),@Staff FROM Weak WHERE SuccessRate<@Threshold AND NOT EXISTS(SELECT 1 FROM academic.OnlineAssessmentRemediation existing WHERE existing.AttemptID=Weak.AttemptID AND existing.Topic=Weak.Topic);";
            var inserted = await db.ExecuteAsync(new CommandDefinition(sql, new { Attempt = attemptId, All = all, Staff = staff, Days = request.DueInDays, Threshold = request.WeakThreshold }, tx, cancellationToken: token));
            tx.Commit();
            // If nothing new was inserted, the result is empty even if earlier remediations exist.
            // Otherwise every remediation for the attempt is returned, old and new.
            if (inserted == 0) return [];
            return (await GetAsync(userId, all, token)).Remediation.Where(x => x.AttemptId == attemptId).ToArray();
        }
        catch
        {
            if (tx.Connection is not null) tx.Rollback();
            throw;
        }
    }

    public async Task<AssessmentNotificationResponse> ScheduleNotificationAsync(
        long assessmentId, ScheduleAssessmentNotificationRequest request, long userId, bool all, CancellationToken token)
    {
        if (!NotificationTypes.Contains(request.NotificationType)) throw new ArgumentException("Unknown notification type.");
        using var db = await factory.CreateOpenConnectionAsync(token);
        // This method runs without a transaction, so a null transaction is passed.
        var staff = await StaffAsync(db, null, userId, token);
        // INSERT…SELECT writes nothing when the assessment is missing or not in scope. OUTPUT then
        // returns no row and ExecuteScalarAsync gives 0, which the next check turns into an error.
        const string sql = "INSERT academic.OnlineAssessmentNotificationSchedule(OnlineAssessmentID,NotificationType,ScheduledAt,CreatedByStaffID) OUTPUT INSERTED.NotificationScheduleID SELECT OnlineAssessmentID,@Type,@At,@Staff FROM academic.OnlineAssessment WHERE OnlineAssessmentID=@Id AND (@All=1 OR CreatedByStaffID=@Staff)";
        var id = await db.ExecuteScalarAsync<long>(new CommandDefinition(sql, new { Id = assessmentId, Type = request.NotificationType, At = request.ScheduledAt, Staff = staff, All = all }, cancellationToken: token));
        if (id == 0) throw new InvalidOperationException("Assessment was not found.");
        return (await GetAsync(userId, all, token)).Notifications.Single(x => x.NotificationScheduleId == id);
    }

    /// <summary>
    /// Works in three steps on a single snapshot. It captures due, in-scope schedules in a table
    /// variable, posts one noticeboard entry per schedule, and then marks those same schedules
    /// processed. Schedules that become due while it runs are left for the next call.
    /// </summary>
    private static async Task ProcessDueNotificationsAsync(
        IDbConnection db, long userId, bool all, CancellationToken token)
    {
        // When the assessment has a recipient group, the post targets that group and campus, grade
        // and section are left null. RecipientCount counts roster students matching campus, grade
        // and section, ignoring explicit assignments and recipient groups.
        const string sql = """
DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
DECLARE @Due TABLE(ScheduleID bigint,AssessmentID bigint,NotificationType nvarchar(30),Title nvarchar(200),CampusID bigint,GradeLevelID bigint,SectionID bigint,RecipientGroupID bigint,AvailableUntil datetime2,CreatedByStaffID bigint);
INSERT @Due SELECT schedule.NotificationScheduleID,assessment.OnlineAssessmentID,schedule.NotificationType,assessment.Title,assessment.CampusID,assessment.GradeLevelID,assessment.SectionID,assessment.RecipientGroupID,assessment.AvailableUntil,schedule.CreatedByStaffID FROM academic.OnlineAssessmentNotificationSchedule schedule JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=schedule.OnlineAssessmentID WHERE schedule.Status=N'Scheduled' AND schedule.ScheduledAt<=SYSUTCDATETIME() AND (@All=1 OR assessment.CreatedByStaffID=@Staff);
INSERT content.NoticeboardPost(CampusID,GradeLevelID,SectionID,RecipientGroupID,Title,Body,PublishStart,PublishEnd,IsPinned,IsPublished,CreatedByStaffID,ActionUrl,ActionLabel)
SELECT IIF(RecipientGroupID IS NULL,CampusID,NULL),IIF(RecipientGroupID IS NULL,GradeLevelID,NULL),IIF(RecipientGroupID IS NULL,SectionID,NULL),RecipientGroupID,CONCAT(Title,N' - ',NotificationType),CASE NotificationType WHEN N'Opening' THEN N'The assessment is now available.' WHEN N'DueSoon' THEN N'The assessment deadline is approaching.' WHEN N'Overdue' THEN N'The assessment is overdue. Contact your teacher if support is required.' ELSE N'The assessment completion summary is ready for review.' END,SYSUTCDATETIME(),AvailableUntil,0,1,CreatedByStaffID,N'/online-assessments',N'Open assessment' FROM @Due;
UPDATE schedule SET Status=N'Processed',ProcessedAt=SYSUTCDATETIME(),RecipientCount=(SELECT COUNT(*) FROM core.Student student JOIN academic.OnlineAssessment assessment ON assessment.OnlineAssessmentID=schedule.OnlineAssessmentID WHERE student.CurrentCampusID=assessment.CampusID AND student.CurrentGradeLevelID=assessment.GradeLevelID AND (assessment.SectionID IS NULL OR student.CurrentSectionID=assessment.SectionID)) FROM academic.OnlineAssessmentNotificationSchedule schedule JOIN @Due dueRow ON dueRow.ScheduleID=schedule.NotificationScheduleID;
""";
        await db.ExecuteAsync(new CommandDefinition(
            sql, new { UserId = userId, All = all }, cancellationToken: token));
    }

    /// <summary>
    /// Reading into long? turns "no row" into null, which throws instead of returning a staff ID of
    /// 0. The optional transaction lets callers run the lookup inside their own transaction.
    /// </summary>
    private static async Task<long> StaffAsync(IDbConnection db, IDbTransaction? tx, long userId, CancellationToken token)
    {
        const string sql = "SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId";
        return await db.ExecuteScalarAsync<long?>(new CommandDefinition(sql, new { UserId = userId }, tx, cancellationToken: token))
            ?? throw new InvalidOperationException("User has no staff record.");
    }

    private static void ValidateBankQuestion(SaveAssessmentBankQuestionRequest request)
    {
        // Only subject, topic and stem are required; a null or blank explanation is allowed.
        if (request.SubjectId <= 0 || string.IsNullOrWhiteSpace(request.Topic) || string.IsNullOrWhiteSpace(request.StemHtml))
            throw new ArgumentException("Subject, topic, and question text are required.");
        if (!Difficulties.Contains(request.Difficulty) || !CognitiveLevels.Contains(request.CognitiveLevel))
            throw new ArgumentException("Difficulty or cognitive level is invalid.");
        // Negative marks may equal but not exceed marks. Example: Marks 2 with NegativeMarks 2.5
        // is rejected. The time limit must be between 10 and 3600 seconds.
        if (request.Marks <= 0 || request.NegativeMarks < 0 || request.NegativeMarks > request.Marks || request.TimeLimitSeconds is < 10 or > 3600)
            throw new ArgumentException("Marks or time limit is invalid.");
        if (request.Options.Count is < 2 or > 10 || request.Options.Count(x => x.IsCorrect) != 1)
            throw new ArgumentException("Provide 2 to 10 options with exactly one correct answer.");
        // Duplicate sort orders such as 1, 1, 2 give 2 distinct values for 3 options and are
        // rejected.
        if (request.Options.Select(x => x.SortOrder).Distinct().Count() != request.Options.Count)
            throw new ArgumentException("Option order must be unique.");
    }

    /// <summary>
    /// Null HTML becomes an empty string, so nullable fields such as the explanation are stored as
    /// empty rather than null.
    /// </summary>
    private static string Clean(string html) => Sanitizer.Sanitize(html ?? string.Empty).Trim();
    /// <summary>
    /// Blank or whitespace-only text becomes null, so optional fields are stored as null instead of
    /// empty strings.
    /// </summary>
    private static string? Trim(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Row shape of the first result set. ToResponse attaches the option rows found for this
    /// question in the lookup.
    /// </summary>
    private sealed class BankRow
    {
        public long BankQuestionId { get; set; }
        public long RootQuestionId { get; set; }
        public int VersionNumber { get; set; }
        public long SubjectId { get; set; }
        public string SubjectName { get; set; } = "";
        public long? GradeLevelId { get; set; }
        public string? GradeName { get; set; }
        public string StemHtml { get; set; } = "";
        public string? ExplanationHtml { get; set; }
        public string Topic { get; set; } = "";
        public string? CurriculumOutcome { get; set; }
        public string Difficulty { get; set; } = "";
        public string CognitiveLevel { get; set; } = "";
        public decimal Marks { get; set; }
        public decimal NegativeMarks { get; set; }
        public int TimeLimitSeconds { get; set; }
        public string Status { get; set; } = "";
        public AssessmentBankQuestionResponse ToResponse(IEnumerable<BankOptionRow> options)
            => new(BankQuestionId, RootQuestionId, VersionNumber, SubjectId, SubjectName, GradeLevelId, GradeName, StemHtml, ExplanationHtml, Topic, CurriculumOutcome, Difficulty, CognitiveLevel, Marks, NegativeMarks, TimeLimitSeconds, Status, [.. options.Select(x => new AssessmentBankOptionResponse(x.BankOptionId, x.ContentHtml, x.IsCorrect, x.SortOrder, x.SelectedCount, x.SelectionRate))]);
    }
    /// <summary>
    /// Bank option row; SelectedCount and SelectionRate always come back as zeros from the bank
    /// option query.
    /// </summary>
    private sealed class BankOptionRow
    {
        public long BankOptionId { get; set; }
        public long BankQuestionId { get; set; }
        public string ContentHtml { get; set; } = "";
        public bool IsCorrect { get; set; }
        public int SortOrder { get; set; }
        public int SelectedCount { get; set; }
        public decimal SelectionRate { get; set; }
    }
    /// <summary>
    /// AvailableQuestions counts Active bank questions for the blueprint's subject whose grade is
    /// null or matches. It ignores the individual rule filters, so it can be higher than what
    /// generation can actually use.
    /// </summary>
    private sealed class BlueprintRow
    {
        public long BlueprintId { get; set; }
        public string BlueprintName { get; set; } = "";
        public long SubjectId { get; set; }
        public string SubjectName { get; set; } = "";
        public long GradeLevelId { get; set; }
        public string GradeName { get; set; } = "";
        public int TargetQuestionCount { get; set; }
        public decimal TargetMarks { get; set; }
        public int RuleCount { get; set; }
        public int AvailableQuestions { get; set; }
        public string Status { get; set; } = "";
        public AssessmentBlueprintResponse ToResponse(IEnumerable<BlueprintRuleRow> rules)
            => new(BlueprintId, BlueprintName, SubjectId, SubjectName, GradeLevelId, GradeName, TargetQuestionCount, TargetMarks, RuleCount, AvailableQuestions, Status, [.. rules.Select(x => new AssessmentBlueprintRuleInput(x.Topic, x.CurriculumOutcome, x.Difficulty, x.CognitiveLevel, x.QuestionCount, x.MarksPerQuestion, x.SortOrder))]);
    }
    /// <summary>
    /// Used both for GetAsync rule lists and for generation. A null Topic, CurriculumOutcome,
    /// Difficulty or CognitiveLevel acts as a wildcard when candidates are selected.
    /// </summary>
    private sealed class BlueprintRuleRow
    {
        public long BlueprintId { get; set; }
        public string? Topic { get; set; }
        public string? CurriculumOutcome { get; set; }
        public string? Difficulty { get; set; }
        public string? CognitiveLevel { get; set; }
        public int QuestionCount { get; set; }
        public decimal MarksPerQuestion { get; set; }
        public int SortOrder { get; set; }
    }
    /// <summary>
    /// Columns of the owned, active blueprint read at the start of generation. Only SubjectId and
    /// GradeLevelId are used afterwards.
    /// </summary>
    private sealed class BlueprintHeader
    {
        public long BlueprintId { get; set; }
        public long SubjectId { get; set; }
        public long GradeLevelId { get; set; }
        public int TargetQuestionCount { get; set; }
        public decimal TargetMarks { get; set; }
    }
    /// <summary>
    /// Bank fields copied into a generated question; marks come from the rule instead.
    /// </summary>
    private sealed class BankCandidate
    {
        public long BankQuestionId { get; set; }
        public string StemHtml { get; set; } = "";
        public string? ExplanationHtml { get; set; }
        public string Topic { get; set; } = "";
        public string Difficulty { get; set; } = "";
        public decimal NegativeMarks { get; set; }
        public int TimeLimitSeconds { get; set; }
    }
    /// <summary>
    /// Per-question statistics from submitted attempts. ToResponse adds option statistics and turns
    /// the numbers into warning flags.
    /// </summary>
    private sealed class QualityRow
    {
        public long QuestionId { get; set; }
        public long AssessmentId { get; set; }
        public string AssessmentTitle { get; set; } = "";
        public string SubjectName { get; set; } = "";
        public string Topic { get; set; } = "";
        public string? CurriculumOutcome { get; set; }
        public string Difficulty { get; set; } = "";
        public string CognitiveLevel { get; set; } = "";
        public int ResponseCount { get; set; }
        public decimal CorrectRate { get; set; }
        public decimal DiscriminationIndex { get; set; }
        public decimal AverageSeconds { get; set; }
        public AssessmentQuestionQualityResponse ToResponse(IEnumerable<DistractorRow> options)
        {
            // An option counts as effective if it is the correct answer or at least 5% of
            // responses chose it. Example: 3 of 80 is 3.75%, which is ineffective.
            var distractors = options.Select(x => new AssessmentDistractorQualityResponse(x.OptionId, x.ContentHtml, x.IsCorrect, x.SelectedCount, x.SelectionRate, x.IsCorrect || x.SelectionRate >= 5)).ToArray();
            var flags = new List<string>();
            // No flag is raised below 5 responses, so new questions always read as Healthy
            // evidence.
            if (ResponseCount >= 5 && DiscriminationIndex < 10) flags.Add("low discrimination");
            // Example: a CorrectRate of 97 gives "too easy" and 15 gives "very difficult"; values
            // from 20 to 95 add nothing.
            if (ResponseCount >= 5 && CorrectRate is < 20 or > 95) flags.Add(CorrectRate < 20 ? "very difficult" : "too easy");
            if (ResponseCount >= 5 && distractors.Any(x => !x.IsCorrect && !x.IsEffective)) flags.Add("ineffective distractor");
            // The flags are joined into one summary, for example "low discrimination, too easy";
            // with no flags it reads "Healthy evidence".
            return new(QuestionId, AssessmentId, AssessmentTitle, SubjectName, Topic, CurriculumOutcome, Difficulty, CognitiveLevel, ResponseCount, CorrectRate, DiscriminationIndex, AverageSeconds, flags.Count > 0, flags.Count == 0 ? "Healthy evidence" : string.Join(", ", flags), distractors);
        }
    }
    /// <summary>
    /// Option selection row, grouped by the lookup in GetAsync on QuestionId.
    /// </summary>
    private sealed class DistractorRow
    {
        public long OptionId { get; set; }
        public long QuestionId { get; set; }
        public string ContentHtml { get; set; } = "";
        public bool IsCorrect { get; set; }
        public int SelectedCount { get; set; }
        public decimal SelectionRate { get; set; }
    }
}
