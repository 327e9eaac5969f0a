/*
 * Declares the asynchronous contract for leave management: leave types and settings, yearly staff
 * entitlements, leave requests with balances, reports, documents and history, and the decision and
 * proxy-response steps. Scope comes from the caller, including a LeaveReviewAccess value for
 * decisions and a canCreateForOthers flag for creation.
 */
using BelbeTro.Communication.Contracts;

namespace BelbeTro.Communication.Application;

public interface ILeaveClient
{
    Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync(CancellationToken cancellationToken);
    Task<LeaveTypeResponse> SaveLeaveTypeAsync(long? leaveTypeId, SaveLeaveTypeRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(int year, CancellationToken cancellationToken);
    Task<StaffLeaveEntitlementResponse> SaveStaffLeaveEntitlementAsync(SaveStaffLeaveEntitlementRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// userId is nullable here, unlike most methods, so this list can be requested with no user
    /// attached.
    /// </summary>
    Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(int take, long? userId, bool canViewAll, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(long userId, long? staffId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// module is a required string and year a required int; grade level, section, search text and
    /// target id are optional filters.
    /// </summary>
    Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(string module, long userId, bool canViewAll, long? gradeLevelId, long? sectionId, string? search, long? targetId, int year, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// This is the only nullable result in the contract, so callers have to handle null content.
    /// </summary>
    Task<LeaveDocumentContentResponse?> GetLeaveDocumentContentAsync(long leaveDocumentId, long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// Deletion takes only the request id, with no user or scope argument.
    /// </summary>
    Task<bool> DeleteLeaveRequestAsync(long leaveRequestId, CancellationToken cancellationToken);
    /// <summary>
    /// Decisions take a LeaveReviewAccess value rather than a bool flag.
    /// </summary>
    Task<LeaveDecisionResponse> DecideLeaveRequestAsync(long leaveRequestId, DecideLeaveRequestRequest request, long userId, LeaveReviewAccess access, CancellationToken cancellationToken);
    Task<LeaveDecisionResponse> RespondLeaveProxyAsync(long leaveRequestId, RespondLeaveProxyRequest request, long userId, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateLeaveRequestAsync(CreateLeaveRequestRequest request, long? userId, bool canCreateForOthers, CancellationToken cancellationToken);
}
