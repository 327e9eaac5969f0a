/*
 * Declares private immutable records that carry exam, candidate and hall rows for seating work
 * inside the repository, alongside another part of the printable result subject row record.
 */
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// ExamManagementRepository. Handles persistence and retrieval operations for the Academics module.
/// </summary>
public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    private sealed partial record PrintableResultSubjectRow;

    /// <summary>
    /// The subject, date and times are nullable, so an exam row may have no subject or schedule.
    /// </summary>
    private sealed record SeatingExamInfo(long ExamId, long ExamTermId, long CampusId, long? SubjectId, DateTime? ExamDate, TimeSpan? StartTime, TimeSpan? EndTime, string ExamName, string GradeName, string SubjectName, bool IsPublished);
    private sealed record SeatingCandidate(long ExamId, long? SubjectId, long StudentId, string StudentCode, string StudentName);
    /// <summary>
    /// SeatRows and SeatColumns describe the hall's seat grid, so 5 rows by 8 columns gives 40
    /// positions.
    /// </summary>
    private sealed record SeatingHallInfo(long ExamHallId, string HallName, int SeatRows, int SeatColumns);
}
