/*
 * Stores and reads lesson plans and curriculum standards in SQL Server through Dapper, and carries
 * each plan through a Draft, Submitted, Approved or Returned workflow. Every plan statement except
 * the review update first resolves the caller's staff record into @Staff. SQL then checks rights:
 * @All (the canManageAll flag) opens everything, ownership opens a plan, and an active campus
 * access row lets the caller view it. Reads also compute per-row CanEdit, CanSubmit, CanReview and
 * CanDelete flags. Rule breaks are raised in SQL as errors 51201 to 51208, and catch filters turn
 * those codes and constraint failures into InvalidOperationException carrying the server's
 * message.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// The class has no fields of its own, so each call depends only on its arguments and the database.
/// Every SQL batch runs through the helpers inherited from DapperRepository.
/// </summary>
public sealed class LessonPlannerRepository(IBelbeTroDbConnectionFactory factory)
    : DapperRepository(factory), ILessonPlannerRepository
{
    private const string StaffLookup = """
        DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
        """;

    private const string Visibility = "(@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1))";

    private const string SummarySelect = """
        SELECT plan.LessonPlanID LessonPlanId, plan.Topic, subject.SubjectName, grade.GradeName, section.SectionName,
               LTRIM(RTRIM(CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')))) TeacherName,
               CONVERT(datetime2(0), plan.LessonDate) LessonDate, plan.PeriodLabel, plan.DurationMinutes, plan.Status,
               CAST(CASE WHEN @All=1 OR (plan.StaffID=@Staff AND plan.Status IN (N'Draft', N'Returned')) THEN 1 ELSE 0 END AS bit) CanEdit,
               CAST(CASE WHEN (@All=1 OR plan.StaffID=@Staff) AND plan.Status IN (N'Draft', N'Returned') THEN 1 ELSE 0 END AS bit) CanSubmit,
               CAST(CASE WHEN @CanReview=1 AND plan.Status=N'Submitted' THEN 1 ELSE 0 END AS bit) CanReview,
               CAST(CASE WHEN plan.Status=N'Draft' AND (@All=1 OR plan.StaffID=@Staff) THEN 1 ELSE 0 END AS bit) CanDelete
        FROM academic.LessonPlan plan
        JOIN academic.Subject subject ON subject.SubjectID=plan.SubjectID
        JOIN core.GradeLevel grade ON grade.GradeLevelID=plan.GradeLevelID
        LEFT JOIN core.Section section ON section.SectionID=plan.SectionID
        JOIN core.Staff staff ON staff.StaffID=plan.StaffID
        JOIN core.Person person ON person.PersonID=staff.PersonID
        """;

    public async Task<LessonPlanDashboardResponse> GetDashboardAsync(
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token)
    {
        // The connection and the grid reader below are disposed when the method ends, after both
        // result sets have been read.
        using var connection = await OpenConnectionAsync(token).ConfigureAwait(false);
        // The counting SELECT aggregates without GROUP BY, so it yields one row even when no plan
        // is visible, and COALESCE turns the NULL sums of an empty set into 0. UpcomingThisWeek
        // uses the UTC date: with today as day D it counts lessons dated D through D+6, which is
        // seven days, and excludes D+7.
        using var reader = await connection.QueryMultipleAsync(new CommandDefinition("""
            DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
            SELECT
                COALESCE(SUM(CASE WHEN plan.Status=N'Draft' THEN 1 ELSE 0 END),0) DraftCount,
                COALESCE(SUM(CASE WHEN plan.Status=N'Submitted' THEN 1 ELSE 0 END),0) SubmittedCount,
                COALESCE(SUM(CASE WHEN plan.Status=N'Approved' THEN 1 ELSE 0 END),0) ApprovedCount,
                COALESCE(SUM(CASE WHEN plan.Status=N'Returned' THEN 1 ELSE 0 END),0) ReturnedCount,
                COALESCE(SUM(CASE WHEN plan.LessonDate>=CAST(SYSUTCDATETIME() AS date) AND plan.LessonDate<DATEADD(day,7,CAST(SYSUTCDATETIME() AS date)) THEN 1 ELSE 0 END),0) UpcomingThisWeek
            FROM academic.LessonPlan plan
            WHERE (@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1));

            SELECT plan.LessonPlanID LessonPlanId, plan.Topic, subject.SubjectName, grade.GradeName, section.SectionName,
                   LTRIM(RTRIM(CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')))) TeacherName,
                   CONVERT(datetime2(0), plan.LessonDate) LessonDate, plan.PeriodLabel, plan.DurationMinutes, plan.Status,
                   CAST(CASE WHEN @All=1 OR (plan.StaffID=@Staff AND plan.Status IN (N'Draft', N'Returned')) THEN 1 ELSE 0 END AS bit) CanEdit,
                   CAST(CASE WHEN (@All=1 OR plan.StaffID=@Staff) AND plan.Status IN (N'Draft', N'Returned') THEN 1 ELSE 0 END AS bit) CanSubmit,
                   CAST(CASE WHEN @CanReview=1 AND plan.Status=N'Submitted' THEN 1 ELSE 0 END AS bit) CanReview,
                   CAST(CASE WHEN plan.Status=N'Draft' AND (@All=1 OR plan.StaffID=@Staff) THEN 1 ELSE 0 END AS bit) CanDelete
            FROM academic.LessonPlan plan
            JOIN academic.Subject subject ON subject.SubjectID=plan.SubjectID
            JOIN core.GradeLevel grade ON grade.GradeLevelID=plan.GradeLevelID
            LEFT JOIN core.Section section ON section.SectionID=plan.SectionID
            JOIN core.Staff staff ON staff.StaffID=plan.StaffID
            JOIN core.Person person ON person.PersonID=staff.PersonID
            WHERE (@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1))
            ORDER BY plan.LessonDate DESC, plan.LessonPlanID DESC;
            """, new { UserId = userId, All = canManageAll, CanReview = canReview },
             flags: CommandFlags.Buffered, cancellationToken: token)).ConfigureAwait(false);
        // ReadSingleAsync fits because the aggregate always returns exactly one row. The grids
        // must be read in the same order as the SELECTs in the batch.
        var totals = await reader.ReadSingleAsync<DashboardTotals>().ConfigureAwait(false);
        // The list query returns every visible plan, sorted by LessonDate and then LessonPlanID,
        // both descending, and only the first eight are kept. With 20 visible plans the response
        // holds the 8 newest, and the other 12 are dropped in memory.
        var recent = (await reader.ReadAsync<LessonPlanSummaryResponse>().ConfigureAwait(false)).Take(8).ToArray();
        // Copies the counts out of the private DashboardTotals record into the public response,
        // together with the recent rows.
        return new LessonPlanDashboardResponse(totals.DraftCount, totals.SubmittedCount,
            totals.ApprovedCount, totals.ReturnedCount, totals.UpcomingThisWeek, recent);
    }

    public async Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetPlansAsync(
        long? campusId,
        long? gradeLevelId,
        long? subjectId,
        string? status,
        DateTime? fromDate,
        DateTime? toDate,
        int take,
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token)
    {
        // The string is joined at compile time from the staff lookup, the shared select and this
        // WHERE. OFFSET 0 with FETCH NEXT @Take returns the first take rows of the ordering. SQL
        // Server rejects a FETCH count below one, so take must be positive. fromDate and toDate
        // are both inclusive bounds.
        const string sql = StaffLookup + "\n" + SummarySelect + "\n" + """
            WHERE (@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1))
              AND (@CampusId IS NULL OR plan.CampusID=@CampusId)
              AND (@GradeLevelId IS NULL OR plan.GradeLevelID=@GradeLevelId)
              AND (@SubjectId IS NULL OR plan.SubjectID=@SubjectId)
              AND (@Status IS NULL OR plan.Status=@Status)
              AND (@FromDate IS NULL OR plan.LessonDate>=@FromDate)
              AND (@ToDate IS NULL OR plan.LessonDate<=@ToDate)
            ORDER BY plan.LessonDate DESC, plan.LessonPlanID DESC
            OFFSET 0 ROWS FETCH NEXT @Take ROWS ONLY;
            """;
        // The time of day is dropped before binding, so a toDate at 15:00 on some day compares as
        // midnight of that day. status must equal the stored text to match.
        return (await QueryAsync<LessonPlanSummaryResponse>(sql, new
        {
            UserId = userId, All = canManageAll, CanReview = canReview,
            CampusId = campusId, GradeLevelId = gradeLevelId, SubjectId = subjectId,
            Status = status, FromDate = fromDate?.Date, ToDate = toDate?.Date, Take = take
        }, token).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Loads one plan with all its fields and its linked standards. Returns null when the plan does
    /// not exist or the caller cannot see it.
    /// </summary>
    public async Task<LessonPlanDetailResponse?> GetPlanAsync(long lessonPlanId, long userId,
        bool canManageAll, bool canReview, CancellationToken token)
    {
        using var connection = await OpenConnectionAsync(token).ConfigureAwait(false);
        // The second SELECT lists the linked standards by framework and then code, and it includes
        // standards that are no longer active. It has no visibility test of its own, so only the
        // first query's WHERE controls access.
        using var reader = await connection.QueryMultipleAsync(new CommandDefinition("""
            DECLARE @Staff bigint=(SELECT s.StaffID FROM security.AppUser u JOIN core.Staff s ON s.PersonID=u.PersonID WHERE u.UserID=@UserId);
            SELECT plan.LessonPlanID LessonPlanId, plan.AcademicYearID AcademicYearId, plan.CampusID CampusId, plan.GradeLevelID GradeLevelId, plan.SectionID SectionId,
                   plan.SubjectID SubjectId, plan.StaffID StaffId, plan.CourseCode, plan.Topic, CONVERT(datetime2(0), plan.LessonDate) LessonDate, plan.PeriodLabel,
                   plan.DurationMinutes, plan.Status, plan.Objectives, plan.Materials, plan.ResourceLinks, plan.StandardsNotes, plan.Hook, plan.HookMinutes,
                   plan.DirectInstruction, plan.DirectInstructionMinutes, plan.GuidedPractice, plan.GuidedPracticeMinutes, plan.IndependentPractice,
                   plan.IndependentPracticeMinutes, plan.Closure, plan.ClosureMinutes, plan.Assessment, plan.Differentiation, plan.Reflection, plan.ReviewComments,
                   year.YearName AcademicYearName, campus.CampusName, grade.GradeName, section.SectionName, subject.SubjectName,
                   LTRIM(RTRIM(CONCAT(person.FirstName, N' ', ISNULL(person.LastName, N'')))) TeacherName,
                   CAST(CASE WHEN @All=1 OR (plan.StaffID=@Staff AND plan.Status IN (N'Draft', N'Returned')) THEN 1 ELSE 0 END AS bit) CanEdit,
                   CAST(CASE WHEN (@All=1 OR plan.StaffID=@Staff) AND plan.Status IN (N'Draft', N'Returned') THEN 1 ELSE 0 END AS bit) CanSubmit,
                   CAST(CASE WHEN @CanReview=1 AND plan.Status=N'Submitted' THEN 1 ELSE 0 END AS bit) CanReview,
                   CAST(CASE WHEN plan.Status=N'Draft' AND (@All=1 OR plan.StaffID=@Staff) THEN 1 ELSE 0 END AS bit) CanDelete
            FROM academic.LessonPlan plan
            JOIN core.AcademicYear year ON year.AcademicYearID=plan.AcademicYearID
            JOIN core.Campus campus ON campus.CampusID=plan.CampusID
            JOIN core.GradeLevel grade ON grade.GradeLevelID=plan.GradeLevelID
            LEFT JOIN core.Section section ON section.SectionID=plan.SectionID
            JOIN academic.Subject subject ON subject.SubjectID=plan.SubjectID
            JOIN core.Staff staff ON staff.StaffID=plan.StaffID
            JOIN core.Person person ON person.PersonID=staff.PersonID
            WHERE plan.LessonPlanID=@LessonPlanId AND (@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1));

            SELECT standard.StandardID StandardId, standard.Framework, standard.Code, standard.Title, standard.Description, standard.SubjectID SubjectId, standard.GradeLevelID GradeLevelId, standard.IsActive
            FROM academic.LessonPlanStandard link
            JOIN academic.CurriculumStandard standard ON standard.StandardID=link.StandardID
            WHERE link.LessonPlanID=@LessonPlanId
            ORDER BY standard.Framework, standard.Code;
            """, new { LessonPlanId = lessonPlanId, UserId = userId, All = canManageAll, CanReview = canReview },
             flags: CommandFlags.Buffered, cancellationToken: token)).ConfigureAwait(false);
        // At most one row can match a single LessonPlanID, so a missing or hidden plan reads as
        // null here.
        var row = await reader.ReadSingleOrDefaultAsync<LessonPlanDetailRow>().ConfigureAwait(false);
        var standards = (await reader.ReadAsync<CurriculumStandardResponse>().ConfigureAwait(false)).ToArray();
        // The standards query is unfiltered, so this null check is what keeps a hidden plan's
        // standards from reaching the caller.
        if (row is null) return null;
        return row.ToResponse(standards);
    }

    /// <summary>
    /// Creates a plan when LessonPlanId is null or 0 and updates it otherwise; either way it
    /// replaces the plan's standard links. Returns the plan id and its current status.
    /// </summary>
    public async Task<LessonPlanSaveResponse> SavePlanAsync(
        SaveLessonPlanRequest request,
        long userId,
        bool canManageAll,
        CancellationToken token)
    {
        try
        {
            // The standard IDs travel as one comma-separated string, so the list 4, 9 becomes 4,9,
            // which the SQL splits with STRING_SPLIT.
            var standardIds = string.Join(',', request.StandardIds);
            // The guards run before any write. First, a caller with no staff link and no @All
            // fails with 51201. The owner is the requested teacher only when @All is set and
            // StaffId is positive; otherwise it is @Staff, so RequestedStaffId 42 gives 42 and 0
            // gives @Staff. A section must match both the campus and the grade, or the batch
            // throws 51202. An update needs ownership or @All (51203), so campus access alone
            // cannot edit. Non-admins cannot change Submitted or Approved plans (51204). Only @All
            // can change StaffID.
            const string sql = StaffLookup + "\n" + """
                IF @Staff IS NULL AND @All=0 THROW 51201, 'Your login is not linked to a staff record. Ask an administrator to connect your user to a teacher profile.', 1;
                DECLARE @Owner bigint=CASE WHEN @All=1 AND ISNULL(@RequestedStaffId,0)>0 THEN @RequestedStaffId ELSE @Staff END;
                IF @Owner IS NULL THROW 51201, 'Select a teacher or sign in with a staff-linked account.', 1;
                IF @SectionId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM core.Section WHERE SectionID=@SectionId AND CampusID=@CampusId AND GradeLevelID=@GradeLevelId)
                    THROW 51202, 'Section must belong to the selected campus and grade.', 1;
                DECLARE @Id bigint=@LessonPlanId;
                IF @Id IS NULL OR @Id=0
                BEGIN
                    INSERT INTO academic.LessonPlan
                    (AcademicYearID,CampusID,GradeLevelID,SectionID,SubjectID,StaffID,CourseCode,Topic,LessonDate,PeriodLabel,DurationMinutes,Status,Objectives,Materials,ResourceLinks,StandardsNotes,
                     Hook,HookMinutes,DirectInstruction,DirectInstructionMinutes,GuidedPractice,GuidedPracticeMinutes,IndependentPractice,IndependentPracticeMinutes,Closure,ClosureMinutes,
                     Assessment,Differentiation,Reflection,CreatedByUserID,UpdatedByUserID)
                    VALUES
                    (@AcademicYearId,@CampusId,@GradeLevelId,@SectionId,@SubjectId,@Owner,@CourseCode,@Topic,@LessonDate,@PeriodLabel,@DurationMinutes,N'Draft',@Objectives,@Materials,@ResourceLinks,@StandardsNotes,
                     @Hook,@HookMinutes,@DirectInstruction,@DirectInstructionMinutes,@GuidedPractice,@GuidedPracticeMinutes,@IndependentPractice,@IndependentPracticeMinutes,@Closure,@ClosureMinutes,
                     @Assessment,@Differentiation,@Reflection,@UserId,@UserId);
                    SET @Id=SCOPE_IDENTITY();
                END
                ELSE
                BEGIN
                    IF NOT EXISTS (SELECT 1 FROM academic.LessonPlan WHERE LessonPlanID=@Id AND (@All=1 OR StaffID=@Staff))
                        THROW 51203, 'Lesson plan was not found.', 1;
                    IF EXISTS (SELECT 1 FROM academic.LessonPlan WHERE LessonPlanID=@Id AND Status IN (N'Submitted', N'Approved') AND @All=0)
                        THROW 51204, 'Submitted or approved plans cannot be edited. Duplicate the plan or wait until it is returned.', 1;
                    UPDATE academic.LessonPlan
                    SET AcademicYearID=@AcademicYearId, CampusID=@CampusId, GradeLevelID=@GradeLevelId, SectionID=@SectionId, SubjectID=@SubjectId,
                        StaffID=CASE WHEN @All=1 THEN @Owner ELSE StaffID END, CourseCode=@CourseCode, Topic=@Topic, LessonDate=@LessonDate, PeriodLabel=@PeriodLabel,
                        DurationMinutes=@DurationMinutes, Objectives=@Objectives, Materials=@Materials, ResourceLinks=@ResourceLinks, StandardsNotes=@StandardsNotes,
                        Hook=@Hook, HookMinutes=@HookMinutes, DirectInstruction=@DirectInstruction, DirectInstructionMinutes=@DirectInstructionMinutes,
                        GuidedPractice=@GuidedPractice, GuidedPracticeMinutes=@GuidedPracticeMinutes, IndependentPractice=@IndependentPractice,
                        IndependentPracticeMinutes=@IndependentPracticeMinutes, Closure=@Closure, ClosureMinutes=@ClosureMinutes, Assessment=@Assessment,
                        Differentiation=@Differentiation, Reflection=@Reflection, UpdatedAt=SYSUTCDATETIME(), UpdatedByUserID=@UserId
                    WHERE LessonPlanID=@Id;
                END
                DELETE FROM academic.LessonPlanStandard WHERE LessonPlanID=@Id;
                INSERT INTO academic.LessonPlanStandard(LessonPlanID, StandardID)
                SELECT @Id, CONVERT(bigint, value)
                FROM STRING_SPLIT(@StandardIdsCsv, N',')
                WHERE TRY_CONVERT(bigint, value) IS NOT NULL
                  AND EXISTS (SELECT 1 FROM academic.CurriculumStandard standard WHERE standard.StandardID=TRY_CONVERT(bigint, value) AND standard.IsActive=1);
                SELECT @Id LessonPlanId, Status FROM academic.LessonPlan WHERE LessonPlanID=@Id;
                """;
            // The standard links are replaced wholesale. The old links are deleted, then only
            // tokens that parse as bigint and name an active standard are inserted, so the tokens
            // 4, x and 9 with 9 inactive link only 4. A new plan always starts as Draft, and an
            // update never touches Status. The final SELECT supplies the result, and an empty
            // result becomes InvalidOperationException. LessonDate is cut to midnight, and the
            // request's StaffId binds as @RequestedStaffId.
            return await QuerySingleOrDefaultAsync<LessonPlanSaveResponse>(sql, new
            {
                request.LessonPlanId,
                request.AcademicYearId,
                request.CampusId,
                request.GradeLevelId,
                request.SectionId,
                request.SubjectId,
                RequestedStaffId = request.StaffId,
                request.CourseCode,
                request.Topic,
                LessonDate = request.LessonDate.Date,
                request.PeriodLabel,
                request.DurationMinutes,
                request.Objectives,
                request.Materials,
                request.ResourceLinks,
                request.StandardsNotes,
                request.Hook,
                request.HookMinutes,
                request.DirectInstruction,
                request.DirectInstructionMinutes,
                request.GuidedPractice,
                request.GuidedPracticeMinutes,
                request.IndependentPractice,
                request.IndependentPracticeMinutes,
                request.Closure,
                request.ClosureMinutes,
                request.Assessment,
                request.Differentiation,
                request.Reflection,
                StandardIdsCsv = standardIds,
                UserId = userId,
                All = canManageAll
            }, token).ConfigureAwait(false) ?? throw new InvalidOperationException("Lesson plan could not be saved.");
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // Only planner codes and constraint failures pass the filter; any other SqlException
            // propagates unchanged.
            throw PlannerException(ex);
        }
    }

    public async Task<LessonPlanSaveResponse> DuplicatePlanAsync(
        long lessonPlanId,
        int bumpDays,
        long userId,
        bool canManageAll,
        bool canReview,
        CancellationToken token)
    {
        try
        {
            // Visibility here includes campus access, so a staff-linked teacher who can only view
            // a colleague's plan can still copy it as their own. An unlinked caller without either
            // flag fails with 51201 before anything is written. The topic prefix is added only
            // once: Fractions becomes Copy of Fractions, and Copy of Fractions stays as it is. The
            // source's standard links are copied to the new id taken from SCOPE_IDENTITY.
            const string sql = StaffLookup + "\n" + """
                IF NOT EXISTS (SELECT 1 FROM academic.LessonPlan plan WHERE plan.LessonPlanID=@LessonPlanId AND (@All=1 OR plan.StaffID=@Staff OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=plan.CampusID AND access.IsActive=1)))
                    THROW 51203, 'Lesson plan was not found.', 1;
                DECLARE @Owner bigint=@Staff;
                IF @Owner IS NULL AND (@All=1 OR @CanReview=1)
                    SET @Owner=(SELECT StaffID FROM academic.LessonPlan WHERE LessonPlanID=@LessonPlanId);
                IF @Owner IS NULL THROW 51201, 'Your login is not linked to a staff record.', 1;
                INSERT INTO academic.LessonPlan
                (AcademicYearID,CampusID,GradeLevelID,SectionID,SubjectID,StaffID,CourseCode,Topic,LessonDate,PeriodLabel,DurationMinutes,Status,Objectives,Materials,ResourceLinks,StandardsNotes,
                 Hook,HookMinutes,DirectInstruction,DirectInstructionMinutes,GuidedPractice,GuidedPracticeMinutes,IndependentPractice,IndependentPracticeMinutes,Closure,ClosureMinutes,
                 Assessment,Differentiation,Reflection,SourceLessonPlanID,CreatedByUserID,UpdatedByUserID)
                SELECT AcademicYearID,CampusID,GradeLevelID,SectionID,SubjectID,@Owner,CourseCode,
                       CASE WHEN Topic LIKE N'Copy of %' THEN Topic ELSE CONCAT(N'Copy of ', Topic) END,
                       DATEADD(day, @BumpDays, LessonDate), PeriodLabel, DurationMinutes, N'Draft', Objectives, Materials, ResourceLinks, StandardsNotes,
                       Hook, HookMinutes, DirectInstruction, DirectInstructionMinutes, GuidedPractice, GuidedPracticeMinutes, IndependentPractice, IndependentPracticeMinutes,
                       Closure, ClosureMinutes, Assessment, Differentiation, NULL, LessonPlanID, @UserId, @UserId
                FROM academic.LessonPlan
                WHERE LessonPlanID=@LessonPlanId;
                DECLARE @Id bigint=SCOPE_IDENTITY();
                INSERT INTO academic.LessonPlanStandard(LessonPlanID, StandardID)
                SELECT @Id, StandardID FROM academic.LessonPlanStandard WHERE LessonPlanID=@LessonPlanId;
                SELECT @Id LessonPlanId, Status FROM academic.LessonPlan WHERE LessonPlanID=@Id;
                """;
            // Reviewers can copy only plans they can view, like any other caller.
            // The copy always starts as a Draft, clears Reflection, records
            // SourceLessonPlanID and shifts LessonDate by bumpDays, for example 7 moves a Monday
            // lesson to the next Monday.
            return await QuerySingleOrDefaultAsync<LessonPlanSaveResponse>(sql,
                new { LessonPlanId = lessonPlanId, BumpDays = bumpDays, UserId = userId, All = canManageAll, CanReview = canReview }, token).ConfigureAwait(false)
                ?? throw new InvalidOperationException("The lesson plan could not be duplicated.");
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // Planner codes and constraint failures reach the caller as InvalidOperationException
            // with the server's text.
            throw PlannerException(ex);
        }
    }

    public async Task SubmitPlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token)
    {
        try
        {
            // The checks run in order and the first failure wins, so a plan missing both
            // objectives and an assessment reports the objectives message. A field counts as blank
            // when it is NULL or only spaces, through NULLIF over the trimmed text. The alignment
            // check passes with either a linked standard or StandardsNotes. The activity check
            // passes when any of the three teaching phases has text. Time example: phases of
            // 5+20+15+15+5=60 minutes in a 50-minute lesson throw 51208, while a total of exactly
            // 50 passes.
            await ExecuteAsync(StaffLookup + "\n" + """
                IF NOT EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND plan.Status IN (N'Draft', N'Returned')
                      AND (@All=1 OR plan.StaffID=@Staff)
                )
                    THROW 51205, 'Only an owned draft or returned plan can be submitted.', 1;
                IF EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND NULLIF(LTRIM(RTRIM(plan.Objectives)), N'') IS NULL
                )
                    THROW 51208, 'Add at least one measurable learning objective before submitting.', 1;
                IF NOT EXISTS (SELECT 1 FROM academic.LessonPlanStandard WHERE LessonPlanID=@LessonPlanId)
                   AND EXISTS (
                       SELECT 1 FROM academic.LessonPlan plan
                       WHERE plan.LessonPlanID=@LessonPlanId
                         AND NULLIF(LTRIM(RTRIM(plan.StandardsNotes)), N'') IS NULL
                   )
                    THROW 51208, 'Select a curriculum standard or describe the curriculum alignment before submitting.', 1;
                IF EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND NULLIF(LTRIM(RTRIM(plan.Hook)), N'') IS NULL
                )
                    THROW 51208, 'Add a short hook or warm-up before submitting.', 1;
                IF EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND NULLIF(LTRIM(RTRIM(plan.DirectInstruction)), N'') IS NULL
                      AND NULLIF(LTRIM(RTRIM(plan.GuidedPractice)), N'') IS NULL
                      AND NULLIF(LTRIM(RTRIM(plan.IndependentPractice)), N'') IS NULL
                )
                    THROW 51208, 'Add at least one teaching or practice activity before submitting.', 1;
                IF EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND NULLIF(LTRIM(RTRIM(plan.Assessment)), N'') IS NULL
                )
                    THROW 51208, 'Describe how you will check student learning before submitting.', 1;
                IF EXISTS (
                    SELECT 1 FROM academic.LessonPlan plan
                    WHERE plan.LessonPlanID=@LessonPlanId
                      AND plan.HookMinutes + plan.DirectInstructionMinutes + plan.GuidedPracticeMinutes
                          + plan.IndependentPracticeMinutes + plan.ClosureMinutes > plan.DurationMinutes
                )
                    THROW 51208, 'The teaching phases exceed the total lesson duration. Adjust the time plan before submitting.', 1;
                UPDATE academic.LessonPlan
                SET Status=N'Submitted', SubmittedAt=SYSUTCDATETIME(), SubmittedByUserID=@UserId, ReviewedAt=NULL, ReviewedByUserID=NULL,
                    UpdatedAt=SYSUTCDATETIME(), UpdatedByUserID=@UserId
                WHERE LessonPlanID=@LessonPlanId AND Status IN (N'Draft', N'Returned') AND (@All=1 OR StaffID=@Staff);
                IF @@ROWCOUNT=0 THROW 51205, 'Only an owned draft or returned plan can be submitted.', 1;
                """,
                new { LessonPlanId = lessonPlanId, UserId = userId, All = canManageAll }, token).ConfigureAwait(false);
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // A failed check surfaces here with its own message, such as the missing-hook text.
            throw PlannerException(ex);
        }
    }

    /// <summary>
    /// Approves or returns a submitted plan. The C# check below rejects callers without the review
    /// flag before any SQL runs. The update needs no staff lookup because reviewing does not depend
    /// on ownership.
    /// </summary>
    public async Task ReviewPlanAsync(long lessonPlanId, string action, string? comments, long userId,
        bool canReview, CancellationToken token)
    {
        if (!canReview)
            throw new InvalidOperationException("You do not have permission to review lesson plans.");
        try
        {
            // Any action that does not equal Approve returns the plan, so Return or Reject both
            // give Returned. The Submitted filter together with the @@ROWCOUNT guard turns a
            // missing, draft or already reviewed plan into 51206. ReviewComments is overwritten,
            // and becomes NULL when comments is null.
            await ExecuteAsync("""
                UPDATE academic.LessonPlan
                SET Status=CASE WHEN @Action=N'Approve' THEN N'Approved' ELSE N'Returned' END,
                    ReviewComments=@Comments, ReviewedAt=SYSUTCDATETIME(), ReviewedByUserID=@UserId,
                    UpdatedAt=SYSUTCDATETIME(), UpdatedByUserID=@UserId
                WHERE LessonPlanID=@LessonPlanId AND Status=N'Submitted';
                IF @@ROWCOUNT=0 THROW 51206, 'Only a submitted lesson plan can be reviewed.', 1;
                """,
                new { LessonPlanId = lessonPlanId, Action = action, Comments = comments, UserId = userId }, token).ConfigureAwait(false);
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // Error 51206 becomes an InvalidOperationException with the batch's message.
            throw PlannerException(ex);
        }
    }

    public async Task DeletePlanAsync(long lessonPlanId, long userId, bool canManageAll, CancellationToken token)
    {
        try
        {
            await ExecuteAsync(StaffLookup + "\n" + """
                DELETE FROM academic.LessonPlan
                WHERE LessonPlanID=@LessonPlanId AND Status=N'Draft' AND (@All=1 OR StaffID=@Staff);
                IF @@ROWCOUNT=0 THROW 51207, 'Only an owned draft can be deleted.', 1;
                """,
                new { LessonPlanId = lessonPlanId, UserId = userId, All = canManageAll }, token).ConfigureAwait(false);
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // A 547 constraint failure raised by the DELETE is translated the same way as the
            // 51207 error.
            throw PlannerException(ex);
        }
    }

    /// <summary>
    /// Lists active standards. A standard with a NULL SubjectID or GradeLevelID matches any filter
    /// on that field, so subjectId 3 returns the standards for subject 3 plus those with no
    /// subject. Null filters return every active standard.
    /// </summary>
    public async Task<IReadOnlyCollection<CurriculumStandardResponse>> GetStandardsAsync(
        long? subjectId,
        long? gradeLevelId,
        CancellationToken token) =>
        (await QueryAsync<CurriculumStandardResponse>("""
            SELECT StandardID StandardId, Framework, Code, Title, Description, SubjectID SubjectId, GradeLevelID GradeLevelId, IsActive
            FROM academic.CurriculumStandard
            WHERE IsActive=1
              AND (@SubjectId IS NULL OR SubjectID IS NULL OR SubjectID=@SubjectId)
              AND (@GradeLevelId IS NULL OR GradeLevelID IS NULL OR GradeLevelID=@GradeLevelId)
            ORDER BY Framework, Code;
            """, new { SubjectId = subjectId, GradeLevelId = gradeLevelId }, token).ConfigureAwait(false)).ToArray();

    public async Task<CurriculumStandardResponse> CreateStandardAsync(CreateCurriculumStandardRequest request, CancellationToken token)
    {
        try
        {
            return await QuerySingleOrDefaultAsync<CurriculumStandardResponse>("""
                INSERT INTO academic.CurriculumStandard(Framework, Code, Title, Description, SubjectID, GradeLevelID)
                OUTPUT INSERTED.StandardID StandardId, INSERTED.Framework, INSERTED.Code, INSERTED.Title, INSERTED.Description, INSERTED.SubjectID SubjectId, INSERTED.GradeLevelID GradeLevelId, INSERTED.IsActive
                VALUES (@Framework, @Code, @Title, @Description, @SubjectId, @GradeLevelId);
                """, request, token).ConfigureAwait(false) ?? throw new InvalidOperationException("The curriculum standard could not be created.");
        }
        catch (SqlException ex) when (ex.Number is 2601 or 2627)
        {
            // 2601 and 2627 are SQL Server's duplicate-key errors for a unique index and a unique
            // constraint. The message names framework and code as the duplicated key.
            throw new InvalidOperationException("A curriculum standard with this framework and code already exists.");
        }
        catch (SqlException ex) when (IsPlannerError(ex))
        {
            // This batch throws none of the 51201 to 51208 codes, so only error 547, a foreign key
            // or check constraint failure, matches here.
            throw PlannerException(ex);
        }
    }

    /// <summary>
    /// The and pattern binds tighter than or, so this reads as (51201 to 51208) or 547. For
    /// example, 51205 and 547 match, while 51209 and 2627 do not.
    /// </summary>
    private static bool IsPlannerError(SqlException ex) => ex.Number is >= 51201 and <= 51208 or 547;

    /// <summary>
    /// For a THROW, the first error's message is the text written in the batch, so callers see that
    /// text unchanged. ex.Message is the fallback when the collection is empty.
    /// </summary>
    private static InvalidOperationException PlannerException(SqlException ex) =>
        new(ex.Errors.Count > 0 ? ex.Errors[0].Message : ex.Message);

    /// <summary>
    /// Holds the single aggregate row. Dapper matches each constructor parameter to the column
    /// alias of the same name in the dashboard query.
    /// </summary>
    private sealed record DashboardTotals(int DraftCount, int SubmittedCount, int ApprovedCount, int ReturnedCount, int UpcomingThisWeek);

    /// <summary>
    /// Matches the detail query row one to one, with parameter names equal to the SELECT aliases.
    /// The nullable members cover columns that can be NULL, such as SectionId and SectionName,
    /// which come from the section LEFT JOIN.
    /// </summary>
    private sealed record LessonPlanDetailRow(
        long LessonPlanId,
        long AcademicYearId,
        long CampusId,
        long GradeLevelId,
        long? SectionId,
        long SubjectId,
        long StaffId,
        string? CourseCode,
        string Topic,
        DateTime LessonDate,
        string? PeriodLabel,
        int DurationMinutes,
        string Status,
        string? Objectives,
        string? Materials,
        string? ResourceLinks,
        string? StandardsNotes,
        string? Hook,
        int HookMinutes,
        string? DirectInstruction,
        int DirectInstructionMinutes,
        string? GuidedPractice,
        int GuidedPracticeMinutes,
        string? IndependentPractice,
        int IndependentPracticeMinutes,
        string? Closure,
        int ClosureMinutes,
        string? Assessment,
        string? Differentiation,
        string? Reflection,
        string? ReviewComments,
        string AcademicYearName,
        string CampusName,
        string GradeName,
        string? SectionName,
        string SubjectName,
        string TeacherName,
        bool CanEdit,
        bool CanSubmit,
        bool CanReview,
        bool CanDelete)
    {
        /// <summary>
        /// Adds the standards to the row in two forms: their ids and the full records. Linked
        /// standards 4 and 9 therefore give the id array 4, 9 alongside both records.
        /// </summary>
        public LessonPlanDetailResponse ToResponse(IReadOnlyCollection<CurriculumStandardResponse> standards) =>
            new(
                LessonPlanId, AcademicYearId, CampusId, GradeLevelId, SectionId, SubjectId, StaffId,
                CourseCode, Topic, LessonDate, PeriodLabel, DurationMinutes, Status,
                Objectives, Materials, ResourceLinks, StandardsNotes, Hook, HookMinutes,
                DirectInstruction, DirectInstructionMinutes, GuidedPractice, GuidedPracticeMinutes,
                IndependentPractice, IndependentPracticeMinutes, Closure, ClosureMinutes,
                Assessment, Differentiation, Reflection, ReviewComments, AcademicYearName,
                CampusName, GradeName, SectionName, SubjectName, TeacherName,
                standards.Select(item => item.StandardId).ToArray(), standards,
                CanEdit, CanSubmit, CanReview, CanDelete);
    }
}
