/*
 * Validates attendance requests and hands them to the injected repository, which does all data
 * access. Most methods pass their arguments straight through. The crosstab report, absence-type
 * creation and section-save paths check their input first and throw ArgumentException on bad
 * values, so a rejected request never reaches the repository. Saving section attendance reads the
 * absence types first and builds the set of permitted statuses from them, so that read must
 * succeed before any write is attempted.
 */
using BelbeTro.Attendance.Contracts;

namespace BelbeTro.Attendance.Application;

public sealed class AttendanceService(IAttendanceRepository repository) : IAttendanceService
{
    /// <summary>
    /// Present and Absent are accepted by SaveSectionAttendanceAsync whether or not the
    /// repository's absence-type list contains them.
    /// </summary>
    private const string PresentStatus = "Present";
    private const string AbsentStatus = "Absent";

    public Task<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>> GetMarkingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        return repository.GetMarkingSectionOptionsAsync(userId, isSuperAdmin, cancellationToken);
    }

    public Task<AttendanceDashboardSummaryResponse> GetDashboardSummaryAsync(DateOnly today, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        return repository.GetDashboardSummaryAsync(today, userId, isSuperAdmin, cancellationToken);
    }

    public Task<AttendanceCrosstabResponse> GetCrosstabAsync(
        long campusId,
        DateOnly startDate,
        DateOnly endDate,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        // Zero passes this check, while SaveSectionAttendanceAsync requires a positive campus id.
        if (campusId < 0)
            throw new ArgumentException("Campus selection is invalid.", nameof(campusId));

        if (endDate < startDate)
            throw new ArgumentException("End date cannot be before start date.", nameof(endDate));

        // DayNumber subtraction gives the gap in days, and the range includes both ends. For
        // example, a gap of 366 is allowed and covers 367 calendar days, while a gap of 367
        // throws.
        if (endDate.DayNumber - startDate.DayNumber > 366)
            throw new ArgumentException("Attendance reports are limited to a 367-day range.", nameof(endDate));

        return repository.GetCrosstabAsync(campusId, startDate, endDate, userId, isSuperAdmin, cancellationToken);
    }

    public Task<IReadOnlyCollection<AbsenceTypeResponse>> GetAbsenceTypesAsync(CancellationToken cancellationToken)
    {
        return repository.GetAbsenceTypesAsync(cancellationToken);
    }

    public async Task<AbsenceTypeResponse> CreateAbsenceTypeAsync(CreateAbsenceTypeRequest request, CancellationToken cancellationToken)
    {
        // Null, empty and whitespace-only names are rejected before the repository is called.
        if (string.IsNullOrWhiteSpace(request.AbsenceTypeName))
            throw new ArgumentException("Absence type name is required.", nameof(request));

        return await repository.CreateAbsenceTypeAsync(request, cancellationToken).ConfigureAwait(false);
    }
    public Task<SectionAttendanceResponse> GetSectionAttendanceAsync(long campusId, long gradeLevelId, long sectionId, DateOnly attendanceDate, long userId, bool isSuperAdmin,
        CancellationToken cancellationToken)
    {
        return repository.GetSectionAttendanceAsync(
            campusId,
            gradeLevelId,
            sectionId,
            attendanceDate,
            userId,
            isSuperAdmin,
            cancellationToken);
    }

    public async Task<SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(SaveSectionAttendanceRequest request, CancellationToken cancellationToken)
    {
        if (request.CampusId <= 0 || request.GradeLevelId <= 0 || request.SectionId <= 0)
        {
            throw new ArgumentException("Campus, grade, and section are required.", nameof(request));
        }

        if (request.Students.Count == 0)
        {
            throw new ArgumentException("At least one student attendance row is required.", nameof(request));
        }

        var absenceTypes = await repository.GetAbsenceTypesAsync(cancellationToken).ConfigureAwait(false);
        // Only active absence types become valid statuses. The set ignores case, so "present" and
        // "PRESENT" both match, and duplicate names collapse into one entry.
        var allowedStatuses = absenceTypes
            .Where(type => type.IsActive)
            .Select(type => type.AbsenceTypeName)
            .Append(PresentStatus)
            .Append(AbsentStatus)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Every row is checked before the save, so a single unknown status rejects the whole
        // request and no rows are written.
        foreach (var student in request.Students)
        {
            if (!allowedStatuses.Contains(student.Status))
            {
                throw new ArgumentException($"Invalid attendance status '{student.Status}'.", nameof(request));
            }
        }

        return await repository.SaveSectionAttendanceAsync(request, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Unlike the section save, this passes the request to the repository without any status or id
    /// checks.
    /// </summary>
    public Task<AttendanceResultResponse> MarkStudentAttendanceAsync(MarkAttendanceRequest request, CancellationToken cancellationToken)
    {
        return repository.MarkStudentAttendanceAsync(request, cancellationToken);
    }
}
