using System.Net.Http.Json;

namespace BelbeTro.Web.Client;

public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// Exchanges the refresh token for a new session and stores it. Callers hold _sessionLock. A
    /// failed refresh returns null and leaves the current session as it is.
    /// </summary>
    private async Task<AuthResponse?> RefreshAsync(string refreshToken)
    {
        var refreshed = await RequestRefreshedSessionAsync(refreshToken);
        if (refreshed is null)
        {
            return null;
        }

        _session = AuthStore.NormalizeSession(refreshed, administrator: true);
        await _authStore.SaveAsync(_session);
        NotifySessionChanged();
        return _session;
    }

    /// <summary>
    /// Branding for a trial session, built from the session alone: the trial's school name (the
    /// demo school when it carries none), the demo logo and the signed-in user's contact details.
    /// </summary>
    private static SchoolBrandingResponse CreateTrialBranding(AuthResponse? session)
        => new(
            string.IsNullOrWhiteSpace(session?.SchoolName) ? TrialSchoolName : session.SchoolName.Trim(),
            LogoUrl: TrialLogoUrl,
            ContactName: session?.DisplayName,
            Email: session?.Email,
            Phone: session?.Phone);

    /// <summary>
    /// The sidebar the server builds from the Application.SidebarMenu setting. Null when the call
    /// fails or the payload cannot be parsed, so callers keep their built-in menu.
    /// </summary>
    public async Task<IReadOnlyList<SidebarMenuEntry>?> GetSidebarMenuAsync()
    {
        var response = await SendBackgroundAsync(HttpMethod.Get, "api/v1/navigation/sidebar");
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return ParseSidebarMenuPayload(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Unread notices for the signed-in user; 0 when the call fails. background keeps the
    /// layout's polling off the loading indicator.
    /// </summary>
    public async Task<int> GetUnreadNoticeCountAsync(bool background = false)
    {
        var response = background
            ? await SendBackgroundAsync(HttpMethod.Get, "api/v1/notices/unread-count")
            : await SendAsync(HttpMethod.Get, "api/v1/notices/unread-count");
        if (!response.IsSuccessStatusCode)
        {
            return 0;
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<int>>(JsonOptions);
        return envelope?.Data ?? 0;
    }

    /// <summary>
    /// A null leaveTypeId creates the leave type, otherwise the one with that id is updated.
    /// </summary>
    public Task<(LeaveTypeResponse? Data, string? Error)> SaveLeaveTypeAsync(long? leaveTypeId, SaveLeaveTypeRequest request) =>
        SendWithStatusAsync<LeaveTypeResponse>(leaveTypeId is null ? HttpMethod.Post : HttpMethod.Put, leaveTypeId is null ? "api/v1/communication-admin/leave-types" : $"api/v1/communication-admin/leave-types/{leaveTypeId}", request);
}
