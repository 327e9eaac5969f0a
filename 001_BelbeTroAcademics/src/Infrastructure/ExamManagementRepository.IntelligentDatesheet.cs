/*
 * Plans exam datesheets grade by grade, either as a read-only preview or as draft rows written to
 * academic.Exam. Both entry points validate the request, open a connection and run
 * BuildIntelligentDatesheetAsync once per grade from SelectedGradeIds, narrowing the request to
 * that single grade. The preview merges every grade's items, missing teacher assignments and
 * problems into one response. Generation does the same work inside one serializable transaction
 * and inserts each planned item, so either every grade's rows are stored or none are.
 */
using System.Data;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    public async Task<IntelligentDatesheetResponse> PreviewIntelligentDatesheetAsync(
        IntelligentDatesheetRequest request,
        CancellationToken cancellationToken)
    {
        ValidateIntelligentDatesheet(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        var items = new List<IntelligentDatesheetItemResponse>();
        var missing = new List<MissingTeacherAssignmentResponse>();
        var problems = new List<string>();
        // Slots already planned for earlier grades are passed to each later build, so those later
        // grades see what earlier grades have taken.
        var occupied = new List<IntelligentOccupiedSlot>();

        foreach (var gradeLevelId in SelectedGradeIds(request))
        {
            // Only the grade matching request.GradeLevelId keeps the caller's section filter;
            // every other grade gets an empty array.
            var gradeRequest = request with
            {
                GradeLevelId = gradeLevelId,
                GradeLevelIds = null,
                SectionIds = request.GradeLevelId == gradeLevelId
                    ? request.SectionIds
                    : Array.Empty<long>()
            };
            var result = await BuildIntelligentDatesheetAsync(connection, gradeRequest, cancellationToken, plannedOccupancy: occupied)
                .ConfigureAwait(false);
            items.AddRange(result.Items);
            missing.AddRange(result.MissingAssignments);
            // The grade prefix shows which grade each problem came from once all grades are merged
            // into one list.
            problems.AddRange(result.Problems.Select(problem => $"Grade {gradeLevelId}: {problem}"));
            // The date becomes midnight of that day, and the times become TimeSpan values for the
            // occupancy record.
            occupied.AddRange(result.Items.Select(item => new IntelligentOccupiedSlot(
                item.SectionId, item.SubjectId, item.TeacherStaffId, item.ExamDate.ToDateTime(TimeOnly.MinValue), item.StartTime.ToTimeSpan(), item.EndTime.ToTimeSpan(), request.ExamTermId)));
        }

        // Duplicate missing assignments from different grades are collapsed using that type's
        // equality.
        var distinctMissing = missing.Distinct().ToArray();
        // The preview can only be generated when there are no problems, no missing teachers and at
        // least one item; for example, 12 items with 1 missing assignment gives false.
        return new IntelligentDatesheetResponse(
            problems.Count == 0 && distinctMissing.Length == 0 && items.Count > 0,
            items.Count,
            items.OrderBy(item => item.ExamDate).ThenBy(item => item.SectionName).ToArray(),
            distinctMissing,
            problems);
    }

    public async Task<ExamWorkflowResponse> GenerateIntelligentDatesheetAsync(
        IntelligentDatesheetRequest request,
        CancellationToken cancellationToken)
    {
        ValidateIntelligentDatesheet(request);
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Serializable isolation together with UPDLOCK and HOLDLOCK keeps the term's range of Exam
        // rows locked until commit, so a concurrent generation for the same term waits instead of
        // also passing the count check.
        using var transaction = connection.BeginTransaction(IsolationLevel.Serializable);
        try
        {
            var existing = await connection.ExecuteScalarAsync<int>(new CommandDefinition("""
                SELECT COUNT(*) FROM academic.Exam WITH (UPDLOCK, HOLDLOCK) WHERE ExamTermID=@ExamTermId;
                """, new { request.ExamTermId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Any existing row for the term blocks generation, whatever its status.
            if (existing > 0)
            {
                throw new InvalidOperationException("A datesheet already exists for this exam term. Delete its draft entries before generating a replacement.");
            }

            var created = 0;
            foreach (var gradeLevelId in SelectedGradeIds(request))
            {
                var generated = await BuildIntelligentDatesheetAsync(
                    connection,
                    request with
                    {
                        GradeLevelId = gradeLevelId,
                        GradeLevelIds = null,
                        SectionIds = request.GradeLevelId == gradeLevelId
                            ? request.SectionIds
                            : Array.Empty<long>()
                    },
                    cancellationToken,
                    transaction).ConfigureAwait(false);
                // One grade that cannot be generated aborts the whole run; the catch block rolls
                // back rows already inserted for earlier grades.
                if (!generated.CanGenerate)
                {
                    throw new InvalidOperationException(string.Join(" ",
                        generated.Problems.Concat(generated.MissingAssignments.Select(x =>
                            $"Assign a teacher for {x.SectionName} - {x.SubjectName}."))));
                }
                foreach (var item in generated.Items)
                {
                    // created adds up the affected-row counts, one per insert.
                    created += await connection.ExecuteAsync(new CommandDefinition("""
                        INSERT INTO academic.Exam (ExamTermID, GradeLevelID, CampusID, SectionID, SubjectID, TeacherStaffID, ExamName, ExamDate, StartTime, EndTime, MaxMarks, WeightagePercent, Status, IsPublished)
                        VALUES (@ExamTermId, @GradeLevelId, @CampusId, @SectionId, @SubjectId, @TeacherStaffId, @ExamName, @ExamDate, @StartTime, @EndTime, @MaxMarks, @WeightagePercent, N'Draft', 0);
                        """, new
                    {
                        request.ExamTermId,
                        GradeLevelId = gradeLevelId,
                        request.CampusId,
                        item.SectionId,
                        item.SubjectId,
                        item.TeacherStaffId,
                        item.ExamName,
                        ExamDate = item.ExamDate.ToDateTime(TimeOnly.MinValue),
                        StartTime = item.StartTime.ToTimeSpan(),
                        EndTime = item.EndTime.ToTimeSpan(),
                        item.MaxMarks,
                        item.WeightagePercent
                    }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                }
            }
            transaction.Commit();
            return new ExamWorkflowResponse(created, "Draft",
                $"{created} draft datesheet entries generated successfully for {SelectedGradeIds(request).Count} grade(s).");
        }
        catch
        {
            // The rollback undoes every insert and releases the locks, and the bare throw rethrows
            // the original exception with its stack trace.
            transaction.Rollback();
            throw;
        }
    }
}
