/*
 * Edits and publishes exam schedules, saves subject-teacher assignments and plans a proposed
 * datesheet, all through SQL run with Dapper on connections from OpenConnectionAsync. Each write
 * sends its rule checks to SQL Server in the same batch as the change, so a THROW stops the batch
 * before the UPDATE or INSERT runs. The planner loads the term, sections, mandatory subjects,
 * teacher assignments and existing exams in one round trip. It then places each section-subject
 * pair on the earliest free working date, adding every placed paper to a shared occupied list so
 * later placements avoid it.
 */
using System.Data;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    public async Task<AcademicEntityCreatedResponse> UpdateScheduleAsync(long examId, CreateExamScheduleRequest request, CancellationToken cancellationToken)
    {
        // Checks run in order: the exam must exist (51020), be unpublished Draft (51021), and not
        // clash (51000). The clash test excludes this exam itself, uses strict comparisons so
        // back-to-back exams such as 09:00-10:00 and 10:00-11:00 do not clash, and skips the
        // section or teacher test when that parameter is NULL.
        ValidateSchedule(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        await connection.ExecuteAsync(new CommandDefinition("""
IF NOT EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId)
    THROW 51020, 'The scheduled exam was not found.', 1;
IF EXISTS (SELECT 1 FROM academic.Exam WHERE ExamID = @ExamId AND (IsPublished = 1 OR Status <> N'Draft'))
    THROW 51021, 'Only draft scheduled exams can be edited.', 1;
IF EXISTS (
    SELECT 1 FROM academic.Exam
    WHERE ExamID <> @ExamId AND CampusID = @CampusId AND ExamDate = @ExamDate
      AND StartTime < @EndTime AND EndTime > @StartTime
      AND ((@SectionId IS NOT NULL AND SectionID = @SectionId)
        OR (@TeacherStaffId IS NOT NULL AND TeacherStaffID = @TeacherStaffId)))
    THROW 51000, 'The section or teacher already has an exam in this time range.', 1;
UPDATE academic.Exam
SET ExamTermID = @ExamTermId, GradeLevelID = @GradeLevelId, CampusID = @CampusId,
    SectionID = @SectionId, SubjectID = @SubjectId, TeacherStaffID = @TeacherStaffId,
    ExamName = @ExamName, ExamDate = @ExamDate, StartTime = @StartTime, EndTime = @EndTime,
    MaxMarks = @MaxMarks, WeightagePercent = @WeightagePercent
WHERE ExamID = @ExamId;
""", ScheduleParameters(examId, request), cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Returns the id that was passed in, since the UPDATE does not create a row.
        return new AcademicEntityCreatedResponse(examId, "Exam");
    }

    public async Task<AcademicEntityCreatedResponse> SaveSubjectTeacherAssignmentAsync(SaveSubjectTeacherAssignmentRequest request, CancellationToken cancellationToken)
    {
        if (request.AcademicYearId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0
            || request.SectionId <= 0 || request.SubjectId <= 0 || request.StaffId <= 0)
        {
            throw new ArgumentException("Academic year, campus, grade, section, subject, and teacher are required.");
        }
        // A null ToDate means an open-ended assignment and skips this check.
        if (request.ToDate is { } endDate && endDate < request.FromDate)
        {
            throw new ArgumentException("Assignment end date cannot be before its start date.");
        }
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The transaction makes delete-then-insert atomic, so a failed insert rolls back and the
        // previous assignment is not lost.
        using var transaction = connection.BeginTransaction();
        try
        {
            // Every existing row for this year, campus, grade, section and subject is deleted
            // before the new teacher is inserted, so saving replaces the current assignment.
            const string sql = """
DELETE FROM academic.SubjectTeacherAssignment
WHERE AcademicYearID=@AcademicYearId AND CampusID=@CampusId AND GradeLevelID=@GradeLevelId
  AND SectionID=@SectionId AND SubjectID=@SubjectId;
INSERT INTO academic.SubjectTeacherAssignment (AcademicYearID,CampusID,GradeLevelID,SectionID,SubjectID,StaffID,FromDate,ToDate)
OUTPUT INSERTED.AssignmentID
VALUES (@AcademicYearId,@CampusId,@GradeLevelId,@SectionId,@SubjectId,@StaffId,@FromDate,@ToDate);
""";
            // ExecuteScalarAsync returns the AssignmentID emitted by the OUTPUT clause; dates are
            // sent as midnight DateTime values.
            var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql,
                new
                {
                    request.AcademicYearId,
                    request.CampusId,
                    request.GradeLevelId,
                    request.SectionId,
                    request.SubjectId,
                    request.StaffId,
                    FromDate = request.FromDate.ToDateTime(TimeOnly.MinValue),
                    ToDate = request.ToDate?.ToDateTime(TimeOnly.MinValue)
                }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            transaction.Commit();
            return new AcademicEntityCreatedResponse(id, "SubjectTeacherAssignment");
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Builds the proposal without writing anything, so callers can preview it or reuse it inside
    /// their own transaction. plannedOccupancy lets a caller pass slots it has already planned, for
    /// example for other grades, so they are treated as taken.
    /// </summary>
    private static async Task<IntelligentDatesheetResponse> BuildIntelligentDatesheetAsync(
        IDbConnection connection,
        IntelligentDatesheetRequest request,
        CancellationToken cancellationToken,
        IDbTransaction? transaction = null,
        IReadOnlyCollection<IntelligentOccupiedSlot>? plannedOccupancy = null)
    {
        // An empty SectionIds list means every active section of the grade, signalled by
        // AllSections so the IN list is not relied on.
        var baseParameters = new
        {
            request.ExamTermId,
            request.CampusId,
            request.GradeLevelId,
            SectionIds = request.SectionIds.ToArray(),
            AllSections = request.SectionIds.Count == 0,
            StartDate = request.StartDate.ToDateTime(TimeOnly.MinValue),
            EndDate = request.EndDate.ToDateTime(TimeOnly.MinValue),
            StartTime = request.StartTime.ToTimeSpan(),
            EndTime = request.EndTime.ToTimeSpan()
        };
        // The five result sets must be read below in this exact order. Assignment rows with a NULL
        // SectionID apply to the whole grade. Existing exams count as occupied if they belong to
        // this term, or fall in the date window and overlap the daily time window.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT TOP (1) et.AcademicYearID AS AcademicYearId, et.TermName
FROM academic.ExamTerm et
WHERE et.ExamTermID=@ExamTermId AND (et.CampusID IS NULL OR et.CampusID=@CampusId);

SELECT sec.SectionID AS SectionId, sec.SectionName
FROM core.Section sec
WHERE sec.CampusID=@CampusId AND sec.GradeLevelID=@GradeLevelId AND sec.IsActive=1
    AND (@AllSections=1 OR sec.SectionID IN @SectionIds)
ORDER BY sec.SectionName;

SELECT cs.SubjectID AS SubjectId, sub.SubjectName, sub.DefaultMaxMarks AS MaxMarks, cs.SortOrder
FROM academic.ClassSubject cs
INNER JOIN academic.Subject sub ON sub.SubjectID=cs.SubjectID
WHERE cs.GradeLevelID=@GradeLevelId AND (cs.CampusID IS NULL OR cs.CampusID=@CampusId)
  AND cs.IsMandatory=1 AND sub.IsActive=1
ORDER BY cs.SortOrder, sub.SubjectName;

SELECT sta.SectionID AS SectionId, sta.SubjectID AS SubjectId, sta.StaffID AS StaffId,
       CONCAT(p.FirstName,CASE WHEN p.LastName IS NULL THEN N'' ELSE N' '+p.LastName END) AS StaffName,
       sta.FromDate, sta.ToDate
FROM academic.SubjectTeacherAssignment sta
INNER JOIN core.Staff st ON st.StaffID=sta.StaffID AND st.IsActive=1
INNER JOIN core.Person p ON p.PersonID=st.PersonID
WHERE sta.AcademicYearID=(SELECT AcademicYearID FROM academic.ExamTerm WHERE ExamTermID=@ExamTermId)
  AND sta.CampusID=@CampusId AND sta.GradeLevelID=@GradeLevelId
    AND (sta.SectionID IS NULL OR @AllSections=1 OR sta.SectionID IN @SectionIds);

SELECT e.SectionID AS SectionId,e.SubjectID AS SubjectId,e.TeacherStaffID AS TeacherStaffId,e.ExamDate,e.StartTime,e.EndTime,e.ExamTermID AS ExamTermId
FROM academic.Exam e
WHERE e.CampusID=@CampusId
    AND (e.ExamTermID=@ExamTermId OR (e.ExamDate BETWEEN @StartDate AND @EndDate
        AND e.StartTime < @EndTime AND e.EndTime > @StartTime));
""", baseParameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Null when the term does not exist or belongs to another campus.
        var term = await grid.ReadSingleOrDefaultAsync<IntelligentTermInfo>().ConfigureAwait(false);
        var sections = (await grid.ReadAsync<IntelligentSectionInfo>().ConfigureAwait(false)).ToArray();
        var subjects = (await grid.ReadAsync<IntelligentSubjectInfo>().ConfigureAwait(false)).ToArray();
        var assignments = (await grid.ReadAsync<IntelligentTeacherAssignment>().ConfigureAwait(false)).ToArray();
        // Kept as a list because planned slots and each newly placed paper are appended to it.
        var occupied = (await grid.ReadAsync<IntelligentOccupiedSlot>().ConfigureAwait(false)).ToList();
        if (plannedOccupancy is not null)
        {
            occupied.AddRange(plannedOccupancy);
        }
        var issues = new List<string>();
        if (term is null)
        {
            issues.Add("The selected exam term does not belong to this campus.");
        }
        if (sections.Length == 0)
        {
            issues.Add("No active sections were found for the selected scope.");
        }
        if (subjects.Length == 0)
        {
            issues.Add("No mandatory subjects are configured for the selected campus and grade.");
        }
        // All scope problems are gathered first so the caller sees every one in a single response.
        if (issues.Count > 0)
        {
            return new IntelligentDatesheetResponse(false, 0, Array.Empty<IntelligentDatesheetItemResponse>(),
                Array.Empty<MissingTeacherAssignmentResponse>(), issues);
        }
        var holidays = request.Holidays.ToHashSet();
        var workingDays = request.WorkingDays.ToHashSet();
        // The range is inclusive: 1st to 5th gives 5 - 1 + 1 = 5 dates. (int)DayOfWeek runs from
        // Sunday = 0 to Saturday = 6, the same range validated for WorkingDays.
        var dates = Enumerable.Range(0, request.EndDate.DayNumber - request.StartDate.DayNumber + 1)
            .Select(request.StartDate.AddDays)
            .Where(date => workingDays.Contains((int)date.DayOfWeek) && !holidays.Contains(date))
            .ToArray();
        if (dates.Length == 0)
        {
            return new IntelligentDatesheetResponse(false, 0, Array.Empty<IntelligentDatesheetItemResponse>(),
                Array.Empty<MissingTeacherAssignmentResponse>(), ["No working dates remain after weekends and holidays are excluded."]);
        }
        var missingAssignments = new List<MissingTeacherAssignmentResponse>();
        var items = new List<IntelligentDatesheetItemResponse>();
        // Holds the last placed date per section. Because subjects form the outer loop, ordered by
        // SortOrder, each subject is placed for all sections before the next subject.
        var nextAllowedDateBySection = new Dictionary<long, DateOnly>();
        foreach (var subject in subjects)
        {
            foreach (var section in sections)
            {
                // A pair that already has an exam, or a planned slot, is not scheduled again.
                if (occupied.Any(slot => slot.SectionId == section.SectionId && slot.SubjectId == subject.SubjectId))
                {
                    continue;
                }
                // The configured free-day count is the number of free days between
                // papers. Paper two for the same section therefore starts exactly
                // N + 1 calendar days after paper one.
                var earliest = nextAllowedDateBySection.TryGetValue(section.SectionId, out var previousDate)
                    ? previousDate.AddDays(request.FreeDaysBetweenPapers + 1)
                    : request.StartDate;
                IntelligentTeacherAssignment? selectedAssignment = null;
                DateOnly? selectedDate = null;
                // Only working dates are tried, so the free-day gap can stretch. With
                // FreeDaysBetweenPapers = 1 and a paper on Monday, the earliest date is Wednesday;
                // if Wednesday is a holiday, Thursday is tried next.
                foreach (var date in dates.Where(candidate => candidate >= earliest))
                {
                    // The teacher is looked up for each date because the date is passed to
                    // IsAssignmentApplicable. Sorting by "SectionId is not null" descending puts
                    // section-specific assignments ahead of grade-wide ones.
                    selectedAssignment = assignments
                        .Where(item => item.SubjectId == subject.SubjectId && IsAssignmentApplicable(item, section.SectionId, date))
                        .OrderByDescending(item => item.SectionId is not null)
                        .FirstOrDefault();
                    // A date is rejected when any occupied slot on that date shares the section or
                    // the teacher and OverlapsTime reports an overlap. After the loop,
                    // selectedAssignment holds the result for the last date tried.
                    if (selectedAssignment is not null && !occupied.Any(slot =>
                        (slot.SectionId == section.SectionId || slot.TeacherStaffId == selectedAssignment.StaffId)
                        && slot.ExamDate == date.ToDateTime(TimeOnly.MinValue)
                        && OverlapsTime(slot, request.StartTime, request.EndTime, date.ToDateTime(TimeOnly.MinValue), request.ExamTermId)))
                    {
                        selectedDate = date;
                        break;
                    }
                }
                // With no applicable teacher the pair is reported as a missing assignment rather
                // than as an issue, so the caller can ask for the teacher to be assigned. When no
                // date is left on or after the earliest one, the pair is reported as having no date.
                if (selectedAssignment is null && dates.Any(candidate => candidate >= earliest))
                {
                    missingAssignments.Add(new MissingTeacherAssignmentResponse(section.SectionId, section.SectionName,
                        subject.SubjectId, subject.SubjectName));
                    continue;
                }
                // Reached when a teacher was found but every remaining date clashed, or when no
                // working date is left on or after the earliest one.
                if (selectedAssignment is null || selectedDate is null)
                {
                    issues.Add($"No conflict-free date is available for {section.SectionName} - {subject.SubjectName}.");
                    continue;
                }
                // term is non-null here because a missing term returned early above.
                var examName = $"{term.TermName} - {section.SectionName} - {subject.SubjectName}";
                items.Add(new IntelligentDatesheetItemResponse(section.SectionId, section.SectionName,
                    subject.SubjectId, subject.SubjectName, selectedAssignment.StaffId, selectedAssignment.StaffName, examName,
                    selectedDate.Value, request.StartTime, request.EndTime, subject.MaxMarks, 100m));
                // Recording the date pushes this section's next paper back by the free-day gap.
                // Adding the slot makes later sections that share the teacher avoid the same time.
                nextAllowedDateBySection[section.SectionId] = selectedDate.Value;
                occupied.Add(new IntelligentOccupiedSlot(section.SectionId, subject.SubjectId, selectedAssignment.StaffId,
                    selectedDate.Value.ToDateTime(TimeOnly.MinValue), request.StartTime.ToTimeSpan(), request.EndTime.ToTimeSpan(),
                    request.ExamTermId));
            }
        }
        // Distinct removes repeated entries using the response type's equality.
        var uniqueMissing = missingAssignments.Distinct().ToArray();
        // Success requires no issues, no missing teachers and at least one item. If every pair was
        // already scheduled, items is empty and the result is not a success. Items are sorted by
        // date and then section name.
        return new IntelligentDatesheetResponse(issues.Count == 0 && uniqueMissing.Length == 0 && items.Count > 0,
            items.Count, items.OrderBy(item => item.ExamDate).ThenBy(item => item.SectionName).ToArray(),
            uniqueMissing, issues);
    }

    private static void ValidateIntelligentDatesheet(IntelligentDatesheetRequest request)
    {
        if (request.ExamTermId <= 0 || request.CampusId <= 0 || SelectedGradeIds(request).Count == 0)
        {
            throw new ArgumentException("Term, campus, and at least one grade are required.");
        }
        if (request.StartDate > request.EndDate || request.EndTime <= request.StartTime)
        {
            throw new ArgumentException("The date or time range is invalid.");
        }
        // The range bounds the gap added to each section's next earliest date.
        if (request.FreeDaysBetweenPapers is < 0 or > 30)
        {
            throw new ArgumentException("Free days between papers must be between 0 and 30.");
        }
        // Values must be DayOfWeek numbers (0-6) because the planner compares them with
        // (int)date.DayOfWeek.
        if (request.WorkingDays.Count == 0 || request.WorkingDays.Any(x => x is < 0 or > 6))
        {
            throw new ArgumentException("Select at least one valid working day.");
        }
    }

    private static IReadOnlyList<long> SelectedGradeIds(IntelligentDatesheetRequest request)
    {
        // A non-empty GradeLevelIds list takes precedence over the single GradeLevelId. For
        // example, [3, 0, 3, 5] yields [3, 5]. An empty list with GradeLevelId 0 yields nothing,
        // which makes validation fail.
        var selected = request.GradeLevelIds?.Count > 0
            ? request.GradeLevelIds
            : [request.GradeLevelId];
        return selected.Where(gradeLevelId => gradeLevelId > 0).Distinct().ToArray();
    }

    public async Task<ExamWorkflowResponse> PublishDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken)
    {
        ValidateDatesheetScope(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // One UPDATE publishes every unpublished draft in the term, campus and grade scope.
        // @@ROWCOUNT is copied at once because the next statement would reset it. Zero rows raises
        // 51021 instead of returning 0, and the final SELECT supplies the count read by
        // ExecuteScalarAsync.
        var rows = await connection.ExecuteScalarAsync<int>(new CommandDefinition("""
UPDATE academic.Exam SET Status=N'Published', IsPublished=1
WHERE ExamTermID=@ExamTermId AND CampusID=@CampusId AND Status=N'Draft' AND IsPublished=0
  AND (@AllGrades=1 OR GradeLevelID IN @GradeLevelIds);
DECLARE @AffectedRows int=@@ROWCOUNT;
IF @AffectedRows=0 THROW 51021, 'No draft datesheet entries were found in the selected scope.', 1;
SELECT @AffectedRows;
""", ScopeParameters(request), cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The count comes from the database and is at least 1, since zero rows throws before this
        // point.
        return new ExamWorkflowResponse(rows, "Published", $"{rows} datesheet entries published successfully.");
    }
}
