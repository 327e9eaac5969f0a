/*
 * Exposes the attendance, absence-type and leave endpoints of the shared client through one
 * constructor-injected instance. Each member hands its arguments over untouched and returns the
 * shared client's task directly, so nothing is inspected or cached here. Some operations exist in
 * two forms: one returns a plain value or flag, and the other pairs a nullable response or flag
 * with a message. Callers pick a form by whether they need that message text.
 */
namespace BelbeTro.Web.Client.Api;

/// <summary>
/// Forwards attendance, absence-type and leave calls to BelbeTroApiClient without changing any
/// argument.
/// </summary>
public sealed class AttendanceApiClient
{
    private readonly BelbeTroApiClient _api;

    public AttendanceApiClient(BelbeTroApiClient api) => _api = api;

    public Task<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>> GetAttendanceMarkingOptionsAsync() =>
        _api.GetAttendanceMarkingOptionsAsync();

    public Task<AttendanceDashboardSummaryResponse?> GetAttendanceDashboardSummaryAsync() =>
        _api.GetAttendanceDashboardSummaryAsync();

    /// <summary>
    /// The range uses DateOnly, so no time of day or time zone is sent. Whether start may follow
    /// end is left to the shared client.
    /// </summary>
    public Task<AttendanceCrosstabResponse> GetAttendanceCrosstabAsync(long campusId, DateOnly startDate, DateOnly endDate) =>
        _api.GetAttendanceCrosstabAsync(campusId, startDate, endDate);

    public Task<IReadOnlyCollection<AbsenceTypeResponse>> GetAbsenceTypesAsync() =>
        _api.GetAbsenceTypesAsync();

    public Task<bool> CreateAbsenceTypeAsync(CreateAbsenceTypeRequest request) =>
        _api.CreateAbsenceTypeAsync(request);

    /// <summary>
    /// All three ids and the date are non-nullable, so a caller must settle campus, grade and
    /// section before calling.
    /// </summary>
    public Task<SectionAttendanceResponse> GetSectionAttendanceAsync(long campusId, long gradeLevelId, long sectionId, DateOnly attendanceDate) =>
        _api.GetSectionAttendanceAsync(campusId, gradeLevelId, sectionId, attendanceDate);

    public Task<SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(long sectionId, SaveSectionAttendanceRequest request) =>
        _api.SaveSectionAttendanceAsync(sectionId, request);

    /// <summary>
    /// Takes the same inputs as SaveSectionAttendanceAsync, but the response is nullable and paired
    /// with a message, which gives the caller text to show when no response comes back.
    /// </summary>
    public Task<(SaveSectionAttendanceResponse? Response, string Message)> SaveSectionAttendanceWithStatusAsync(long sectionId, SaveSectionAttendanceRequest request) =>
        _api.SaveSectionAttendanceWithStatusAsync(sectionId, request);

    /// <summary>
    /// take defaults to 100 and is always forwarded.
    /// </summary>
    public Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(int take = 100) =>
        _api.GetLeaveRequestsAsync(take);

    public Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync() =>
        _api.GetLeaveTypesAsync();

    public Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync() =>
        _api.GetLeaveTypeSettingsAsync();

    /// <summary>
    /// leaveTypeId is nullable and forwarded as is. How a null id is treated differently from a set
    /// one is decided by the shared client.
    /// </summary>
    public Task<(LeaveTypeResponse? Response, string Message)> SaveLeaveTypeAsync(long? leaveTypeId, SaveLeaveTypeRequest request) =>
        _api.SaveLeaveTypeAsync(leaveTypeId, request);

    public Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(int year) =>
        _api.GetStaffLeaveEntitlementsAsync(year);

    public Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(long? staffId = null) =>
        _api.GetLeaveBalancesAsync(staffId);

    /// <summary>
    /// module is a required string while the other filters may be null. year is a plain int with no
    /// range check here.
    /// </summary>
    public Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(string module, long? gradeLevelId, long? sectionId, string? search, long? targetId, int year) =>
        _api.GetLeaveBalanceReportAsync(module, gradeLevelId, sectionId, search, targetId, year);

    public Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(long leaveRequestId) =>
        _api.GetLeaveDocumentsAsync(leaveRequestId);

    public Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(long leaveRequestId) =>
        _api.GetLeaveHistoryAsync(leaveRequestId);

    /// <summary>
    /// Returns a flag with a message, whereas the plain overload below returns only the flag.
    /// </summary>
    public Task<(bool Success, string Message)> CreateLeaveRequestWithStatusAsync(CreateLeaveRequestRequest request) =>
        _api.CreateLeaveRequestWithStatusAsync(request);

    public Task<bool> CreateLeaveRequestAsync(CreateLeaveRequestRequest request) =>
        _api.CreateLeaveRequestAsync(request);

    public Task<(bool Success, string Message)> DecideLeaveRequestWithStatusAsync(long leaveRequestId, DecideLeaveRequestRequest request) =>
        _api.DecideLeaveRequestWithStatusAsync(leaveRequestId, request);

    public Task<(bool Success, string Message)> RespondLeaveProxyAsync(long leaveRequestId, RespondLeaveProxyRequest request) =>
        _api.RespondLeaveProxyAsync(leaveRequestId, request);

    /// <summary>
    /// Deletion here returns only a flag, with no message to show the user.
    /// </summary>
    public Task<bool> DeleteLeaveRequestAsync(long leaveRequestId) =>
        _api.DeleteLeaveRequestAsync(leaveRequestId);

    public Task<(StaffLeaveEntitlementResponse? Response, string Message)> SaveStaffLeaveEntitlementAsync(SaveStaffLeaveEntitlementRequest request) =>
        _api.SaveStaffLeaveEntitlementAsync(request);
}
