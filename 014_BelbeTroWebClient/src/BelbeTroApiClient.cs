/*
 * Keeps the signed-in session for the browser client and wraps the web API calls for leave
 * documents, trial sign-up and workspaces, customer account management, the trial journey and
 * implementer guides, test-user impersonation and exams. The active session, and the administrator
 * session that is saved during impersonation, live in two fields that are mirrored to AuthStore.
 * InitializeAsync restores them once per instance. Login, impersonation, returning to the
 * administrator and logout each replace them, refresh school branding and call
 * NotifySessionChanged. Sign-in, trial and revoke calls use the raw HttpClient, while the other
 * calls go through SendAsync or SendBackgroundAsync. Most methods turn a failed status into null,
 * an empty collection or an error message instead of throwing.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace BelbeTro.Web.Client;

public sealed partial class BelbeTroApiClient
{
    public const string TrialSchoolName = "Demo School and College";
    public const string TrialLogoUrl = "/product-media/demo-school-and-college-logo.png";

    private readonly HttpClient _httpClient;
    private readonly AuthStore _authStore;
    /// <summary>
    /// The session used for API calls; null when signed out. Initialization reads it from
    /// AuthStore, and login, impersonation, returning to the administrator and logout each persist
    /// or clear it there.
    /// </summary>
    private AuthResponse? _session;
    /// <summary>
    /// Non-null only while a test user is impersonated: it holds the session that was active before
    /// ImpersonateTestUserAsync swapped in the test user, and IsImpersonating reports exactly this.
    /// </summary>
    private AuthResponse? _administratorSession;
    private Task<SchoolBrandingResponse>? _schoolBrandingTask;

    public BelbeTroApiClient(HttpClient httpClient, AuthStore authStore)
    {
        _httpClient = httpClient;
        _authStore = authStore;
    }

    public event Action? SessionChanged;
    public event Action? NoticeStateChanged;
    public event Action? SidebarMenuChanged;
    public event Action<string>? SchoolNameChanged;
    public event Action<SchoolBrandingResponse?>? SchoolBrandingChanged;
    public AuthResponse? Session => _session;
    public bool IsImpersonating => _administratorSession is not null;
    /// <summary>
    /// Set by PostImplementerAsync: cleared before each guide-step update and filled with the
    /// server's message or a status-code fallback when the update fails.
    /// </summary>
    public string? LastImplementerError { get; private set; }
    public string? LastMasterDataError { get; private set; }

    /// <summary>Downloads a leave evidence file from the API.</summary>
    public async Task<(bool Succeeded, string? FileName, string? ContentType, byte[]? Bytes, string? Error)> DownloadLeaveDocumentAsync(long leaveDocumentId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/leave/documents/{leaveDocumentId}");
        if (!response.IsSuccessStatusCode)
        {
            var message = await ReadErrorMessageAsync(response);
            return (false, null, null, null, message);
        }

        // Prefers the encoded filename* value, then the plain filename with its surrounding quotes
        // removed, then a generated name; for example, document 42 with no Content-Disposition
        // header is named leave-evidence-42.
        var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
            ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
            ?? $"leave-evidence-{leaveDocumentId}";
        // Without a Content-Type header the bytes are labelled as generic binary data.
        var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
        var bytes = await response.Content.ReadAsByteArrayAsync();
        return (true, fileName, contentType, bytes, null);
    }
    /// <summary>
    /// One-at-a-time lock around reading and writing the session in EnsureSessionActiveAsync,
    /// InitializeCoreAsync and the login write. It is not reentrant, so code holding it must not
    /// call InitializeAsync, which takes it again.
    /// </summary>
    private readonly SemaphoreSlim _sessionLock = new(1, 1);

    /// <summary>
    /// Checks only the in-memory session and neither loads nor refreshes, so it reads false until
    /// InitializeAsync has restored a saved session.
    /// </summary>
    public bool IsAuthenticated => HasUsableSession(_session);

    /// <summary>
    /// Task of the first InitializeAsync call, cached so initialization runs once per client
    /// instance.
    /// </summary>
    private Task? _initializeTask;

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Reports whether API calls can go ahead with the current session, refreshing it when the
    /// access token has expired but the refresh token has not.
    /// </summary>
    public async Task<bool> EnsureSessionActiveAsync()
    {
        // Initialization is awaited before the lock is taken because InitializeCoreAsync acquires
        // the same semaphore; awaiting it while holding the lock would wait forever.
        if (_session is null || !IsInitialized)
        {
            await InitializeAsync();
        }

        await _sessionLock.WaitAsync();
        try
        {
            // Reads storage again if the session is still empty, for example when an earlier load
            // failed and was swallowed during initialization.
            _session ??= await _authStore.LoadAsync();
            if (_session is null || string.IsNullOrWhiteSpace(_session.AccessToken))
            {
                return false;
            }

            if (_session.AccessTokenExpiresAt > DateTime.UtcNow)
            {
                return true;
            }

            // A refresh is tried only with a non-empty, unexpired refresh token; a refresh that
            // returns null falls through to the grace check below.
            if (!string.IsNullOrWhiteSpace(_session.RefreshToken) && _session.RefreshTokenExpiresAt > DateTime.UtcNow)
            {
                var refreshed = await RefreshAsync(_session.RefreshToken);
                if (refreshed is not null)
                {
                    return true;
                }
            }

            // Accepts an access token that expired less than an hour ago: with an expiry of 10:30
            // UTC this returns true at 11:00, because 10:30 is after 10:00, and false at 11:45.
            return _session.AccessTokenExpiresAt > DateTime.UtcNow.AddHours(-1);
        }
        finally
        {
            _sessionLock.Release();
        }
    }

    /// <summary>
    /// A session counts as usable when it has an access token and either that token is unexpired or
    /// a non-empty refresh token is unexpired. A session whose access token expired yesterday but
    /// whose refresh token runs until next week still counts.
    /// </summary>
    private static bool HasUsableSession(AuthResponse? session)
        => session is not null
            && !string.IsNullOrWhiteSpace(session.AccessToken)
            && (session.AccessTokenExpiresAt > DateTime.UtcNow
                || (!string.IsNullOrWhiteSpace(session.RefreshToken) && session.RefreshTokenExpiresAt > DateTime.UtcNow));

    /// <summary>
    /// The first call starts InitializeCoreAsync and every later call gets the same task, so
    /// callers share one initialization.
    /// </summary>
    public Task InitializeAsync() => _initializeTask ??= InitializeCoreAsync();

    private async Task InitializeCoreAsync()
    {
        // The outer try also covers the lock wait, so any failure while loading or refreshing
        // leaves the client signed out instead of throwing to the caller.
        try
        {
            await _sessionLock.WaitAsync();
            try
            {
                if (_session is null)
                {
                    var persistedSession = await _authStore.LoadAsync();
                    // Assigns the loaded value only if no session was set while the load was being
                    // awaited.
                    _session ??= persistedSession;
                }

                if (_administratorSession is null)
                {
                    var persistedAdministratorSession = await _authStore.LoadAdministratorAsync();
                    _administratorSession = persistedAdministratorSession;
                }

                await RefreshSessionIfNeededAsync();
            }
            finally
            {
                _sessionLock.Release();
            }
        }
        catch
        {
            // Stay signed out if local browser storage is unavailable or the saved session cannot be refreshed.
        }
        finally
        {
            // Runs even after a failure, so IsInitialized and the change notification always
            // follow the first initialization attempt.
            IsInitialized = true;
            NotifySessionChanged();
        }

        // Branding is fetched after the lock is released, and only when a session was restored.
        if (_session is null)
        {
            return;
        }

        try
        {
            await RefreshSchoolBrandingAsync();
        }
        catch
        {
            // The session is already restored; keep using the last known school name when branding is temporarily unavailable.
        }
    }

    /// <summary>
    /// Reduces the result of LoginWithDebugAsync to its success flag.
    /// </summary>
    public async Task<bool> LoginAsync(string username, string password)
    {
        var attempt = await LoginWithDebugAsync(username, password);
        return attempt.Succeeded;
    }

    /// <summary>Self-serve trial provisioning. Returns the created trial or null + error.</summary>
    public async Task<(CreateTrialResponse? Response, string? ErrorMessage)> CreateTrialAsync(CreateTrialRequest request)
    {
        var response = await _httpClient.PostAsJsonAsync("api/v1/auth/trial", request);
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            response = await _httpClient.PostAsJsonAsync("/api/v1/auth/trial", request);
        }

        if (!response.IsSuccessStatusCode)
        {
            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<CreateTrialResponse>>(JsonOptions);
        // A success status with no Data in the envelope is still reported as a failure, with a
        // fixed message.
        return envelope?.Data is null
            ? (null, "The trial account response was incomplete.")
            : (envelope.Data, null);
    }

    /// <summary>Resumes an existing trial workspace.</summary>
    public async Task<(TrialWorkspaceResponse? Response, string? ErrorMessage)> ResumeTrialAsync(ResumeTrialRequest request)
    {
        // Uses the same 404 retry against the root-relative path as CreateTrialAsync.
        var response = await _httpClient.PostAsJsonAsync("api/v1/auth/trial/resume", request);
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            response = await _httpClient.PostAsJsonAsync("/api/v1/auth/trial/resume", request);
        }

        if (!response.IsSuccessStatusCode)
        {
            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<TrialWorkspaceResponse>>(JsonOptions);
        return envelope?.Data is null
            ? (null, "The trial resume response was incomplete.")
            : (envelope.Data, null);
    }

    public async Task<TrialWorkspaceResponse?> GetTrialWorkspaceAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/trial/workspace");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<TrialWorkspaceResponse>(response)
            : null;
    }

    public async Task<IReadOnlyCollection<TrialLeadResponse>?> GetTrialLeadsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/trial-leads");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<TrialLeadResponse>>(response, Array.Empty<TrialLeadResponse>())
            : null;
    }

    public async Task<(TrialLeadResponse? Lead, string? ErrorMessage)> ExtendTrialAsync(long leadId, ExtendTrialRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/trial-leads/{leadId}/extend", request);
        if (!response.IsSuccessStatusCode)
        {
            var message = await ReadErrorMessageAsync(response);
            return (null, message);
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<TrialLeadResponse>>(JsonOptions);
        // Returns whatever Data was read, plus an error message only when Data is missing, so
        // exactly one of the two is non-null.
        return (envelope?.Data, envelope?.Data is null ? "The updated trial response was incomplete." : null);
    }

    // ── Super Admin customer management ─────────────────────────────────────

    /// <summary>The Super Admin portfolio of customer accounts.</summary>
    public async Task<IReadOnlyCollection<CustomerAccountSummaryResponse>?> GetCustomerAccountsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/customer-management/accounts");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<CustomerAccountSummaryResponse>>(response, Array.Empty<CustomerAccountSummaryResponse>())
            : null;
    }

    /// <summary>One account with its detail.</summary>
    public Task<CustomerAccountDetailResponse?> GetCustomerAccountAsync(string accountKey)
        => GetCustomerAccountAsync(HttpMethod.Get, $"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}");

    /// <summary>Set an account lifecycle status.</summary>
    public Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> SetCustomerAccountStatusAsync(string accountKey, SetCustomerStatusRequest request)
        => PostCustomerAccountAsync($"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}/status", request);

    /// <summary>Enable/disable access.</summary>
    public Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> SetCustomerAccountEnabledAsync(string accountKey, SetSchoolEnabledRequest request)
        => PostCustomerAccountAsync($"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}/enabled", request);

    /// <summary>Reset the school root / school admin password.</summary>
    public Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> SetCustomerRootPasswordAsync(string accountKey, SetRootPasswordRequest request)
        => PostCustomerAccountAsync($"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}/root-password", request);

    /// <summary>Save the account's billing details.</summary>
    public Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> SaveCustomerAccountBillingAsync(string accountKey, SaveCustomerBillingRequest request)
        => PostCustomerAccountAsync($"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}/billing", request);

    /// <summary>Record a payment.</summary>
    public Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> RecordCustomerAccountPaymentAsync(string accountKey, RecordCustomerPaymentRequest request)
        => PostCustomerAccountAsync($"api/v1/customer-management/accounts/{Uri.EscapeDataString(accountKey)}/payments", request);

    /// <summary>
    /// Shared POST path for the customer-account actions above. It is generic so each request
    /// record is serialized as its own type. Callers escape account keys with Uri.EscapeDataString,
    /// so a key such as "a b/c" stays one path segment, a%20b%2Fc. A failed status returns the
    /// server's error message, and a success without Data returns a fixed message with a null
    /// account.
    /// </summary>
    private async Task<(CustomerAccountDetailResponse? Account, string? ErrorMessage)> PostCustomerAccountAsync<TRequest>(string url, TRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, url, request);
        if (!response.IsSuccessStatusCode)
        {
            return (null, await ReadErrorMessageAsync(response));
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<CustomerAccountDetailResponse>>(JsonOptions);
        return (envelope?.Data, envelope?.Data is null ? "The customer account response was incomplete." : null);
    }

    /// <summary>
    /// Private overload behind the public GetCustomerAccountAsync; any failed status returns null.
    /// </summary>
    private async Task<CustomerAccountDetailResponse?> GetCustomerAccountAsync(HttpMethod method, string url)
    {
        var response = await SendAsync(method, url);
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<CustomerAccountDetailResponse>(response)
            : null;
    }

    public async Task<TrialJourneyResponse?> GetTrialJourneyAsync()
    {
        var response = await SendBackgroundAsync(HttpMethod.Get, "api/v1/trial-journey");
        // Any failure → null so the panel stays hidden rather than broken.
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<TrialJourneyResponse>(response)
            : null;
    }

    /// <summary>
    /// Each trial-journey update puts the step or work-item keys both in the escaped URL and in the
    /// JSON body, and then goes through PostTrialJourneyAsync.
    /// </summary>
    public Task<TrialJourneyResponse?> HeartbeatTrialJourneyAsync(string stepKey)
        => PostTrialJourneyAsync("api/v1/trial-journey/heartbeat", new TrialJourneyStepRequest(stepKey));

    public Task<TrialJourneyResponse?> StartTrialJourneyStepAsync(string stepKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/steps/{Uri.EscapeDataString(stepKey)}/start", new TrialJourneyStepRequest(stepKey));

    public Task<TrialJourneyResponse?> CompleteTrialJourneyStepAsync(string stepKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/steps/{Uri.EscapeDataString(stepKey)}/complete", new TrialJourneyStepRequest(stepKey));

    public Task<TrialJourneyResponse?> SkipTrialJourneyStepAsync(string stepKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/steps/{Uri.EscapeDataString(stepKey)}/skip", new TrialJourneyStepRequest(stepKey));

    public Task<TrialJourneyResponse?> StartTrialJourneyWorkItemAsync(string moduleKey, string workItemKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/work-items/{Uri.EscapeDataString(moduleKey)}/{Uri.EscapeDataString(workItemKey)}/start", new TrialJourneyWorkItemRequest(moduleKey, workItemKey));

    public Task<TrialJourneyResponse?> CompleteTrialJourneyWorkItemAsync(string moduleKey, string workItemKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/work-items/{Uri.EscapeDataString(moduleKey)}/{Uri.EscapeDataString(workItemKey)}/complete", new TrialJourneyWorkItemRequest(moduleKey, workItemKey));

    public Task<TrialJourneyResponse?> SkipTrialJourneyWorkItemAsync(string moduleKey, string workItemKey)
        => PostTrialJourneyAsync($"api/v1/trial-journey/work-items/{Uri.EscapeDataString(moduleKey)}/{Uri.EscapeDataString(workItemKey)}/skip", new TrialJourneyWorkItemRequest(moduleKey, workItemKey));

    /// <summary>
    /// Any failed status becomes null, matching GetTrialJourneyAsync.
    /// </summary>
    private async Task<TrialJourneyResponse?> PostTrialJourneyAsync(string url, object body)
    {
        var response = await SendBackgroundAsync(HttpMethod.Post, url, body);
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<TrialJourneyResponse>(response)
            : null;
    }

    // ── Implementer guide ───────────────────────────────────────────────────

    public async Task<ImplementerHubResponse?> GetImplementerHubAsync()
    {
        var response = await SendBackgroundAsync(HttpMethod.Get, "api/v1/implementer");
        return await ReadEnvelopeAsync<ImplementerHubResponse>(response);
    }

    /// <summary>
    /// The three step actions differ only in the last path segment; track and step keys are escaped
    /// into the URL, and the body carries no fields.
    /// </summary>
    public Task<ImplementerHubResponse?> StartImplementerStepAsync(string trackKey, string stepKey)
        => PostImplementerAsync($"api/v1/implementer/tracks/{Uri.EscapeDataString(trackKey)}/steps/{Uri.EscapeDataString(stepKey)}/start");

    public Task<ImplementerHubResponse?> CompleteImplementerStepAsync(string trackKey, string stepKey)
        => PostImplementerAsync($"api/v1/implementer/tracks/{Uri.EscapeDataString(trackKey)}/steps/{Uri.EscapeDataString(stepKey)}/complete");

    public Task<ImplementerHubResponse?> SkipImplementerStepAsync(string trackKey, string stepKey)
        => PostImplementerAsync($"api/v1/implementer/tracks/{Uri.EscapeDataString(trackKey)}/steps/{Uri.EscapeDataString(stepKey)}/skip");

    private async Task<ImplementerHubResponse?> PostImplementerAsync(string url)
    {
        // Cleared first so that a message from an earlier failed update is not shown after this
        // one.
        LastImplementerError = null;
        // An empty anonymous object is serialized as the JSON body {}.
        var response = await SendAsync(HttpMethod.Post, url, new { });
        if (response.IsSuccessStatusCode)
        {
            return await ReadEnvelopeAsync<ImplementerHubResponse>(response);
        }

        // Surface the server's message so the operator sees *why* a step did not update
        // instead of a blank failure.
        try
        {
            // Failure bodies are read as an envelope with a string payload, and only its Message
            // is used. A blank Message, or a body that is not valid JSON, gives a status-code
            // message such as "Could not update guide step (409)."
            var error = await response.Content.ReadFromJsonAsync<ApiEnvelope<string>>(JsonOptions);
            LastImplementerError = string.IsNullOrWhiteSpace(error?.Message)
                ? $"Could not update guide step ({(int)response.StatusCode})."
                : error.Message;
        }
        catch (System.Text.Json.JsonException)
        {
            LastImplementerError = $"Could not update guide step ({(int)response.StatusCode}).";
        }

        return null;
    }

    /// <summary>
    /// Signs in and reports success, the HTTP status and diagnostic text; a status of 0 means no
    /// HTTP response was received.
    /// </summary>
    public async Task<LoginAttemptResult> LoginWithDebugAsync(string username, string password)
    {
        // Only the username is trimmed; the password is sent exactly as typed.
        var payload = new LoginRequest(username.Trim(), password);
        HttpResponseMessage? response;

        try
        {
            // Uses the raw HttpClient, with the same 404 retry against the root-relative path as
            // the trial calls.
            response = await _httpClient.PostAsJsonAsync("api/v1/auth/login", payload, JsonOptions);

            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                response = await _httpClient.PostAsJsonAsync("/api/v1/auth/login", payload, JsonOptions);
            }
        }
        catch (HttpRequestException ex)
        {
            // Network failures and cancellations, including an HttpClient timeout, return status 0
            // with the exception message instead of throwing.
            return new LoginAttemptResult(false, 0, ex.Message);
        }
        catch (TaskCanceledException ex)
        {
            return new LoginAttemptResult(false, 0, ex.Message);
        }

        // After a retry this is the URL of the second request, so the diagnostics show which path
        // actually answered.
        var requestUri = response.RequestMessage?.RequestUri?.ToString() ?? "(unknown request url)";

        if (!response.IsSuccessStatusCode)
        {
            // The diagnostic text is the request URL on one line followed by the raw body, or
            // "(empty body)" when the server sent nothing.
            var raw = await response.Content.ReadAsStringAsync();
            var debug = string.IsNullOrWhiteSpace(raw)
                ? $"RequestUrl: {requestUri}\n(empty body)"
                : $"RequestUrl: {requestUri}\n{raw}";

            return new LoginAttemptResult(
                false,
                (int)response.StatusCode,
                debug);
        }

        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<AuthResponse>>(JsonOptions);
        // A success status whose envelope lacks Data is reported like an HTTP failure, with the
        // same diagnostic text.
        if (envelope?.Data is null)
        {
            var raw = await response.Content.ReadAsStringAsync();
            var debug = string.IsNullOrWhiteSpace(raw)
                ? $"RequestUrl: {requestUri}\n(empty body)"
                : $"RequestUrl: {requestUri}\n{raw}";

            return new LoginAttemptResult(
                false,
                (int)response.StatusCode,
                debug);
        }

        var session = AuthStore.NormalizeSession(envelope.Data, administrator: true);
        // A normalized session with no access token is rejected before anything is stored.
        if (string.IsNullOrWhiteSpace(session.AccessToken))
        {
            return new LoginAttemptResult(false, (int)response.StatusCode, "Login response did not include an access token.");
        }

        // The new session is assigned, persisted and announced under the session lock, so these
        // steps cannot interleave with EnsureSessionActiveAsync or initialization reading the
        // session.
        await _sessionLock.WaitAsync();
        try
        {
            _session = session;
            await _authStore.SaveAsync(_session);
            NotifySessionChanged();
        }
        finally
        {
            _sessionLock.Release();
        }

        try
        {
            await RefreshSchoolBrandingAsync();
        }
        catch
        {
            // The authenticated API already succeeded; keep the last known school name if this optional request is momentarily unavailable.
        }

        // Success is judged again by HasUsableSession, so a response whose tokens have already
        // expired is reported as failed even though the session was saved.
        return new LoginAttemptResult(HasUsableSession(_session), (int)response.StatusCode, null);
    }

    public async Task LogoutAsync()
    {
        try
        {
            // Revocation is attempted only when a session exists, and its response is not
            // inspected.
            if (_session is not null)
            {
                await _httpClient.PostAsJsonAsync(
                    "api/v1/auth/revoke",
                    new RefreshTokenRequest(_session.RefreshToken));
            }
        }
        finally
        {
            // The finally block clears both sessions from memory and storage even when the revoke
            // request throws; that exception still reaches the caller once the block finishes.
            _session = null;
            _administratorSession = null;
            await _authStore.ClearAsync();
            await _authStore.ClearAdministratorAsync();
            await RefreshSchoolBrandingAsync();
            NotifySessionChanged();
        }
    }

    public async Task<IReadOnlyCollection<TestUserPersonaResponse>> GetTestUserPersonasAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/security-admin/test-users");
        var personas = await ReadEnvelopeAsync<IReadOnlyCollection<TestUserPersonaResponse>>(response, Array.Empty<TestUserPersonaResponse>());
        // Never returns null: a missing payload becomes an empty array.
        return personas ?? Array.Empty<TestUserPersonaResponse>();
    }

    public async Task<(bool Succeeded, string? RecommendedRoute)> ImpersonateTestUserAsync(TestUserPersonaResponse persona)
    {
        // Allowed only for a current session with the SuperAdmin role or a TestUsers permission,
        // matched either by prefix or by one of three exact view permissions; otherwise it returns
        // (false, null) without calling the API.
        if (_session is null
            || !(RoleAccessMatrix.HasAnyRole(_session.Roles, ["SuperAdmin"])
                || RoleAccessMatrix.HasPermissionPrefix(_session.Permissions, "Administration.Security.TestUsers.")
                || RoleAccessMatrix.HasPermissionPrefix(_session.Permissions, "Security.TestUsers.")
                || RoleAccessMatrix.HasAnyPermission(_session.Permissions, ["Administration.Security.TestUsers.View", "Security.TestUsers.View", "TestUsers.View"])))
        {
            return (false, null);
        }

        var response = await SendAsync(HttpMethod.Post, $"api/v1/security-admin/test-users/{persona.UserId}/impersonate");
        // A failed status and a success without Data both end as (false, null) and leave the
        // current session untouched.
        var envelope = response.IsSuccessStatusCode
            ? await response.Content.ReadFromJsonAsync<ApiEnvelope<AuthResponse>>(JsonOptions)
            : null;
        if (envelope?.Data is null)
        {
            return (false, null);
        }

        // The current session is saved as the administrator session before it is replaced, and
        // from here IsImpersonating is true. Because that session is persisted,
        // InitializeCoreAsync can restore it after a reload and ReturnToSuperAdminAsync still
        // works.
        _administratorSession = _session;
        await _authStore.SaveAdministratorAsync(_administratorSession);

        // The test user's session becomes the active one and is persisted like a normal sign-in.
        _session = AuthStore.NormalizeSession(envelope.Data, administrator: true);
        await _authStore.SaveAsync(_session);
        await RefreshSchoolBrandingAsync();
        NotifySessionChanged();
        return (true, persona.RecommendedRoute);
    }

    public async Task<bool> ReturnToSuperAdminAsync()
    {
        // Falls back to storage when the in-memory administrator session is gone.
        _administratorSession ??= await _authStore.LoadAdministratorAsync();
        if (_administratorSession is null)
        {
            return false;
        }

        // An expired administrator access token is refreshed with the administrator's refresh
        // token. If that fails, the stored administrator session is cleared and false is returned,
        // leaving the test user's session active.
        if (_administratorSession.AccessTokenExpiresAt <= DateTime.UtcNow)
        {
            var refreshed = await RequestRefreshedSessionAsync(_administratorSession.RefreshToken);
            if (refreshed is null)
            {
                await _authStore.ClearAdministratorAsync();
                return false;
            }

            _administratorSession = AuthStore.NormalizeSession(refreshed, administrator: true);
        }

        // The administrator session becomes the active one, normalized with administrator set to
        // false, and its saved copy is removed, so IsImpersonating becomes false.
        _session = AuthStore.NormalizeSession(_administratorSession, administrator: false);
        _administratorSession = null;
        await _authStore.SaveAsync(_session);
        await _authStore.ClearAdministratorAsync();
        await RefreshSchoolBrandingAsync();
        NotifySessionChanged();
        return true;
    }

    /// <summary>
    /// A failed status or a missing payload yields an empty collection rather than null.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/exams/terms",
            ("campusId", campusId)));
        var terms = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<ExamTermResponse>>(response, Array.Empty<ExamTermResponse>())
            : null;
        return terms ?? Array.Empty<ExamTermResponse>();
    }

    public async Task<ExamOverviewResponse?> GetExamOverviewAsync(long? campusId, long? gradeLevelId, long? examTermId)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/exams/overview",
            ("campusId", campusId),
            ("gradeLevelId", gradeLevelId),
            ("examTermId", examTermId)));
        return await ReadEnvelopeAsync<ExamOverviewResponse>(response);
    }

    /// <summary>
    /// As with test-user personas, a null payload becomes an empty array.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamGradeScaleResponse>> GetExamGradeScalesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/exams/grade-scales");
        var scales = await ReadEnvelopeAsync<IReadOnlyCollection<ExamGradeScaleResponse>>(response, Array.Empty<ExamGradeScaleResponse>());
        return scales ?? Array.Empty<ExamGradeScaleResponse>();
    }

    public async Task<IReadOnlyCollection<ExamGradeSchemeResponse>> GetExamGradeSchemesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/exams/grade-schemes");
        var schemes = await ReadEnvelopeAsync<IReadOnlyCollection<ExamGradeSchemeResponse>>(response, Array.Empty<ExamGradeSchemeResponse>());
        return schemes ?? Array.Empty<ExamGradeSchemeResponse>();
    }

    /// <summary>
    /// The status alone decides success; the body is read only to get an error message.
    /// </summary>
    public async Task<(bool Succeeded, string? ErrorMessage)> CreateExamGradeSchemeAsync(CreateExamGradeSchemeRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/exams/grade-schemes", request);
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    public async Task<(bool Succeeded, string? ErrorMessage)> ReplaceExamGradeScaleAsync(long gradeSchemeId, ReplaceExamGradeScaleRequest request)
    {
        // Uses PUT on the bands path of the scheme, addressed by the scheme id.
        var response = await SendAsync(HttpMethod.Put, $"api/v1/exams/grade-schemes/{gradeSchemeId}/bands", request);
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }
}
