/*
 * Serves the mobile app's screens: the user's profile, a teacher's day view, a parent's home,
 * fees, invoice detail and attendance, plus device registration. Every call takes the caller's
 * ClaimsPrincipal, from which the user is identified.
 */
using BelbeTro.Shared.Contracts;
using System.Security.Claims;

namespace BelbeTro.Api.Services;

public interface IMobileShellService
{
    Task<MobileMeResponse> GetMeAsync(ClaimsPrincipal user, CancellationToken cancellationToken);
    Task<MobileTeacherTodayResponse> GetTeacherTodayAsync(ClaimsPrincipal user, CancellationToken cancellationToken);
    Task<MobileParentHomeResponse> GetParentHomeAsync(ClaimsPrincipal user, CancellationToken cancellationToken);
    Task<MobileParentFeesResponse> GetParentFeesAsync(ClaimsPrincipal user, long? studentId, CancellationToken cancellationToken);

    Task<MobileParentFeeInvoiceDetailResponse> GetParentFeeInvoiceAsync(
        ClaimsPrincipal user,
        long invoiceId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Student, year and month are nullable, so callers may leave any of them out.
    /// </summary>
    Task<MobileParentAttendanceResponse> GetParentAttendanceAsync(
        ClaimsPrincipal user,
        long? studentId,
        int? year,
        int? month,
        CancellationToken cancellationToken);

    Task<MobileDeviceRegistrationResponse> RegisterDeviceAsync(ClaimsPrincipal user, RegisterMobileDeviceRequest request, CancellationToken cancellationToken);
}
