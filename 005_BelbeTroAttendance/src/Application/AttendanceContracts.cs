/*
 * Declares the two asynchronous contracts for attendance work: a repository and a service. Each
 * has eight methods, and the two interfaces match in names, parameters and return types. Because
 * the signatures match, a service implementation can pass each call straight to a repository,
 * though nothing here requires that. The read operations take the caller's user id and a
 * super-admin flag next to their filters. The create, save and mark operations take one request
 * object instead. Every method takes a CancellationToken as its last parameter.
 */
namespace BelbeTro.Attendance.Application;

/// <summary>
/// Data-access contract; its members line up one-to-one with IAttendanceService below.
/// </summary>
public interface IAttendanceRepository
{
    /// <summary>
    /// Takes no campus, grade or date arguments, so the user id and super-admin flag are its only
    /// inputs besides cancellation.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyCollection<BelbeTro.Attendance.Contracts.AttendanceSectionFilterOptionResponse>> GetMarkingSectionOptionsAsync(System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// The current day comes in as a parameter, so the caller, not the implementation, decides
    /// which date counts as today.
    /// </summary>
    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceDashboardSummaryResponse> GetDashboardSummaryAsync(System.DateOnly today, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Covers one campus over a period given as two DateOnly values, along with the caller's
    /// identity.
    /// </summary>
    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceCrosstabResponse> GetCrosstabAsync(System.Int64 campusId, System.DateOnly startDate, System.DateOnly endDate, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Takes no user or filter arguments, so every caller gets the same call shape.
    /// </summary>
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyCollection<BelbeTro.Attendance.Contracts.AbsenceTypeResponse>> GetAbsenceTypesAsync(System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AbsenceTypeResponse> CreateAbsenceTypeAsync(BelbeTro.Attendance.Contracts.CreateAbsenceTypeRequest request, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Campus, grade level, section and date together name one section on one day.
    /// </summary>
    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.SectionAttendanceResponse> GetSectionAttendanceAsync(System.Int64 campusId, System.Int64 gradeLevelId, System.Int64 sectionId, System.DateOnly attendanceDate, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    /// <summary>
    /// Unlike the reads, it takes no separate user id or flag; everything it uses arrives in the
    /// request.
    /// </summary>
    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(BelbeTro.Attendance.Contracts.SaveSectionAttendanceRequest request, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceResultResponse> MarkStudentAttendanceAsync(BelbeTro.Attendance.Contracts.MarkAttendanceRequest request, System.Threading.CancellationToken cancellationToken);
}

/// <summary>
/// Application-facing contract with the same eight signatures as IAttendanceRepository, so a change
/// to one usually means the same change to the other.
/// </summary>
public interface IAttendanceService
{
    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyCollection<BelbeTro.Attendance.Contracts.AttendanceSectionFilterOptionResponse>> GetMarkingSectionOptionsAsync(System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceDashboardSummaryResponse> GetDashboardSummaryAsync(System.DateOnly today, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceCrosstabResponse> GetCrosstabAsync(System.Int64 campusId, System.DateOnly startDate, System.DateOnly endDate, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyCollection<BelbeTro.Attendance.Contracts.AbsenceTypeResponse>> GetAbsenceTypesAsync(System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AbsenceTypeResponse> CreateAbsenceTypeAsync(BelbeTro.Attendance.Contracts.CreateAbsenceTypeRequest request, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.SectionAttendanceResponse> GetSectionAttendanceAsync(System.Int64 campusId, System.Int64 gradeLevelId, System.Int64 sectionId, System.DateOnly attendanceDate, System.Int64 userId, System.Boolean isSuperAdmin, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(BelbeTro.Attendance.Contracts.SaveSectionAttendanceRequest request, System.Threading.CancellationToken cancellationToken);

    System.Threading.Tasks.Task<BelbeTro.Attendance.Contracts.AttendanceResultResponse> MarkStudentAttendanceAsync(BelbeTro.Attendance.Contracts.MarkAttendanceRequest request, System.Threading.CancellationToken cancellationToken);
}
