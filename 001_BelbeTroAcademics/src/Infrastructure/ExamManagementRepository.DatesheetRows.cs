/*
 * Declares four private positional records nested in the repository, typed row shapes visible only
 * inside this class.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// ToDate is nullable, so an assignment may lack an end date.
    /// </summary>
    private sealed record IntelligentTeacherAssignment(long? SectionId, long SubjectId, long StaffId, string StaffName, DateTime FromDate, DateTime? ToDate);
    /// <summary>
    /// Section, subject and teacher are each optional; times are TimeSpans paired with ExamDate.
    /// </summary>
    private sealed record IntelligentOccupiedSlot(long? SectionId, long? SubjectId, long? TeacherStaffId, DateTime ExamDate, TimeSpan StartTime, TimeSpan EndTime, long ExamTermId);
    private sealed record AdmitCardInfo(long StudentId, string StudentCode, string StudentName, decimal AttendancePercent, decimal OutstandingFees, string EligibilityStatus, string CardNumber, string BarcodeValue, bool IsReissued);
    /// <summary>
    /// Hall and seat fields are nullable, allowing rows without a seat.
    /// </summary>
    private sealed record AdmitCardSubjectInfo(long StudentId, long ExamId, DateTime ExamDate, string SubjectName, bool IsEligible, string Reason, string? HallName, int? SeatRow, int? SeatColumn, string? SeatNumber);
}
