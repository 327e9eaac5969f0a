/*
 * Builds and sends the API client's requests. The send helpers first run EnsureSessionAsync, which
 * loads the persisted session under _sessionLock and refreshes it when the access token is within
 * two minutes of expiry. SendWithRetryAsync then builds the request from a factory and, after a
 * 401 while a session exists, refreshes and sends once more. CreateRequest attaches the current
 * bearer token, ReadEnvelopeAsync unwraps ApiEnvelope data, and ReadErrorMessageAsync turns a
 * failed body into one message. Built on these are template downloads, JSON-valued settings read
 * with fallbacks, a workbook import, the staff list and voice-command interpretation.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace BelbeTro.Web.Client;

public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. The same options serve
    /// envelopes, request bodies and the JSON stored in settings, so what is saved reads back with
    /// the same names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Login outcome carrying the raw HTTP status and body.
    /// </summary>
    public sealed record LoginAttemptResult(bool Succeeded, int StatusCode, string ResponseBody);

    /// <summary>
    /// The bytes are read only after a success status. A failure throws InvalidOperationException
    /// with the server's message, or a fixed text when none can be read.
    /// </summary>
    public async Task<(string FileName, string ContentType, byte[] Content)> DownloadMasterDataExcelTemplateAsync(string entityKey)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/master-data/excel/{entityKey}/template");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The Excel template could not be downloaded.");
        }

        var content = await response.Content.ReadAsByteArrayAsync();
        // The name comes from the encoded filename* value first, then from the plain FileName with
        // quotes trimmed, then from the entity key. For example, key grades with neither header
        // gives grades-import-template.xlsx.
        var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
                       ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
                       ?? $"{entityKey}-import-template.xlsx";
        // A missing content type falls back to the spreadsheet media type.
        var contentType = response.Content.Headers.ContentType?.MediaType
                          ?? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        return (fileName, contentType, content);
    }

    /// <summary>
    /// Same flow as the master-data download, with a fixed route and default file name.
    /// </summary>
    public async Task<(string FileName, string ContentType, byte[] Content)> DownloadStudentRegistrationExcelTemplateAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/excel/registration/template");
        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = await ReadErrorMessageAsync(response);
            throw new InvalidOperationException(errorMessage ?? "The Excel template could not be downloaded.");
        }

        var templateBytes = await response.Content.ReadAsByteArrayAsync();
        var disposition = response.Content.Headers.ContentDisposition;
        var templateName = disposition?.FileNameStar
                           ?? disposition?.FileName?.Trim('"')
                           ?? "student-registration-import-template.xlsx";
        var mediaType = response.Content.Headers.ContentType?.MediaType
                        ?? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        return (templateName, mediaType, templateBytes);
    }

    public async Task<StudentCodeGenerationConfiguration> GetStudentCodeGenerationConfigurationAsync()
    {
        // A failed status returns Default without reading the body, so callers cannot tell a
        // failure from an unset setting.
        var response = await SendAsync(HttpMethod.Get, "api/v1/settings/StudentCode.Generation");
        if (!response.IsSuccessStatusCode)
        {
            return StudentCodeGenerationConfiguration.Default;
        }

        var setting = await ReadEnvelopeAsync<SystemSettingResponse>(response);
        if (string.IsNullOrWhiteSpace(setting?.SettingValue))
        {
            return StudentCodeGenerationConfiguration.Default;
        }

        try
        {
            // A stored JSON literal null deserialises to null and also falls back to Default.
            var configuration = JsonSerializer.Deserialize<StudentCodeGenerationConfiguration>(setting.SettingValue, JsonOptions)
                                ?? StudentCodeGenerationConfiguration.Default;
            // A zero or negative slot size is replaced through the SlotSize alias, which writes
            // only CurrentSlotSizeInDigits. For example, a stored slotSize of 0 returns a copy
            // with 100, and the pending slot size is not checked.
            return configuration.SlotSize <= 0
                ? configuration with { SlotSize = 100 }
                : configuration;
        }
        catch (JsonException)
        {
            // Malformed JSON gives Default, while other exception types still propagate.
            return StudentCodeGenerationConfiguration.Default;
        }
    }

    /// <summary>
    /// Written to the StudentCode.Generation setting as JSON, the form the getter reads back.
    /// </summary>
    public async Task<bool> SaveStudentCodeGenerationConfigurationAsync(StudentCodeGenerationConfiguration configuration)
    {
        // The upsert body takes the key, the serialised value, the type Json and the scope Global,
        // followed by a positional null and false. Serialising through JsonOptions writes both the
        // Current/Pending names and the alias names.
        var response = await SendAsync(HttpMethod.Post, "api/v1/settings", new UpsertSystemSettingRequest(
            "StudentCode.Generation",
            JsonSerializer.Serialize(configuration, JsonOptions),
            "Json",
            "Global",
            null,
            false));
        // Only the status is reported; the envelope and any error text are discarded.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The server has no catalog route of its own, so the catalog lives in the
    /// Application.FormCatalog setting, stored as JSON like the sidebar menu. A missing, empty or
    /// unreadable setting gives the built-in default catalog.
    /// </summary>
    public async Task<IReadOnlyList<ApplicationFormCatalogEntry>> GetApplicationFormCatalogAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/settings/Application.FormCatalog");
        if (!response.IsSuccessStatusCode)
        {
            return ApplicationFormCatalog.CreateDefault();
        }

        var setting = await ReadEnvelopeAsync<SystemSettingResponse>(response);
        if (string.IsNullOrWhiteSpace(setting?.SettingValue))
        {
            return ApplicationFormCatalog.CreateDefault();
        }

        try
        {
            // A JSON null gives the default catalog, but an empty array gives an empty list rather
            // than the default.
            return JsonSerializer.Deserialize<List<ApplicationFormCatalogEntry>>(setting.SettingValue, JsonOptions)
                   ?? ApplicationFormCatalog.CreateDefault();
        }
        catch (JsonException)
        {
            return ApplicationFormCatalog.CreateDefault();
        }
    }

    public async Task<bool> SaveApplicationFormCatalogAsync(IReadOnlyCollection<ApplicationFormCatalogEntry> entries)
    {
        // Same upsert shape as the code-generation save.
        var response = await SendAsync(HttpMethod.Post, "api/v1/settings", new UpsertSystemSettingRequest(
            "Application.FormCatalog",
            JsonSerializer.Serialize(entries, JsonOptions),
            "Json",
            "Global",
            null,
            false));
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Uploads the workbook as the single file of a multipart form. A failed status gives null;
    /// rows the server rejected come back in the response with Succeeded false.
    /// </summary>
    public async Task<MasterDataExcelImportResponse?> ImportMasterDataExcelAsync(string entityKey, string fileName, byte[] content)
    {
        // The session is checked once. The factory builds a fresh message and content on each call
        // because SendWithRetryAsync may send twice, and an HttpRequestMessage cannot be sent a
        // second time.
        await EnsureSessionAsync();
        var response = await SendWithRetryAsync(() =>
        {
            var request = CreateRequest(HttpMethod.Post, $"api/v1/master-data/excel/{entityKey}/import");
            var file = new ByteArrayContent(content);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet");
            // The form field is named file and carries the caller's file name.
            request.Content = new MultipartFormDataContent { { file, "file", fileName } };
            return request;
        });
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<MasterDataExcelImportResponse>(response)
            : null;
    }

    /// <summary>
    /// The staff register from master data; empty when the call fails.
    /// </summary>
    public async Task<IReadOnlyCollection<StaffMemberResponse>> GetStaffMembersAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/staff");
        // The [] fallback turns a successful reply with null Data into an empty collection, and
        // the next line also turns a failed status into one.
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StaffMemberResponse>>(response, [])
            : null;
        return result ?? [];
    }

    /// <summary>
    /// Posts straight through _httpClient without EnsureSessionAsync or SendWithRetryAsync, so a
    /// refresh does not take the session lock or retry. This method adds no Authorization header
    /// itself.
    /// </summary>
    private async Task<AuthResponse?> RequestRefreshedSessionAsync(string refreshToken)
    {
        var response = await _httpClient.PostAsJsonAsync(
            "api/v1/auth/refresh",
            new RefreshTokenRequest(refreshToken));

        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // A failed status returns null before parsing, and a success with null Data also gives
        // null.
        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<AuthResponse>>(JsonOptions);
        return envelope?.Data;
    }

    private void NotifySessionChanged()
    {
        // The null-conditional call makes having no subscribers harmless.
        SessionChanged?.Invoke();
    }

    private async Task<T?> ReadEnvelopeAsync<T>(HttpResponseMessage response, T? fallback = null)
        where T : class
    {
        // ReadFromJsonAsync throws if the body is not valid JSON for the envelope. The fallback
        // covers only a null envelope or null Data.
        var envelope = await response.Content.ReadFromJsonAsync<ApiEnvelope<T>>(JsonOptions);
        return envelope?.Data ?? fallback;
    }

    /// <summary>
    /// A failed response is not parsed as an envelope, so the caller gets null without the
    /// server's message.
    /// </summary>
    private async Task<T?> GetAsync<T>(string requestUri) where T : class
    {
        var response = await SendAsync(HttpMethod.Get, requestUri);
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        return await ReadEnvelopeAsync<T>(response);
    }

    private async Task<(T? Data, string? ErrorMessage)> SendWithStatusAsync<T>(HttpMethod method, string requestUri,
        object? payload = null)
        where T : class
    {
        // The result holds either data or an error message. A success whose envelope has null Data
        // gives (null, null).
        var response = await SendAsync(method, requestUri, payload);

        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = await ReadErrorMessageAsync(response);
            return (null, errorMessage);
        }

        var data = await ReadEnvelopeAsync<T>(response);
        return (data, null);
    }

    private async Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUri)
    {
        await EnsureSessionAsync();
        return await SendWithRetryAsync(() => CreateRequest(method, requestUri));
    }

    /// <summary>
    /// The background key is set inside the factory, so a retried request carries it too.
    /// </summary>
    private async Task<HttpResponseMessage> SendBackgroundAsync(HttpMethod method, string requestUri)
    {
        await EnsureSessionAsync();
        return await SendWithRetryAsync(() =>
        {
            var request = CreateRequest(method, requestUri);
            request.Options.Set(LoadingHttpMessageHandler.BackgroundRequestKey, true);
            return request;
        });
    }

    private async Task<HttpResponseMessage> SendBackgroundAsync<TPayload>(HttpMethod method, string requestUri,
        TPayload payload)
    {
        await EnsureSessionAsync();
        return await SendWithRetryAsync(() =>
        {
            var request = CreateRequest(method, requestUri, payload);
            request.Options.Set(LoadingHttpMessageHandler.BackgroundRequestKey, true);
            return request;
        });
    }

    private async Task<HttpResponseMessage> SendAsync<TPayload>(HttpMethod method, string requestUri,
        TPayload payload)
    {
        await EnsureSessionAsync();
        return await SendWithRetryAsync(() => CreateRequest(method, requestUri, payload));
    }

    /// <summary>
    /// Joins name=value pairs with &amp;, skipping nulls and blank strings, formatting values with
    /// the invariant culture and escaping them; names are not escaped. For example, ("query", "a
    /// b"), ("gradeId", null), ("take", 250) gives path?query=a%20b&amp;take=250, and with nothing
    /// to include the bare path is returned.
    /// </summary>
    private static string BuildUrl(string path, params (string Name, object? Value)[] queryParameters)
    {
        var query = string.Join("&", queryParameters
            .Where(parameter => ShouldIncludeQueryValue(parameter.Value))
            .Select(parameter =>
                $"{parameter.Name}={Uri.EscapeDataString(Convert.ToString(parameter.Value, CultureInfo.InvariantCulture) ?? string.Empty)}"));

        return string.IsNullOrWhiteSpace(query) ? path : $"{path}?{query}";
    }

    private static bool ShouldIncludeQueryValue(object? value)
    {
        if (value is null)
        {
            return false;
        }

        // Every non-string value is kept, including 0 and false; only strings are tested for
        // blankness.
        return value is not string textValue || !string.IsNullOrWhiteSpace(textValue);
    }

    private async Task EnsureSessionAsync()
    {
        // The lock makes loading and refreshing run one caller at a time, so concurrent calls do
        // not refresh at once.
        await _sessionLock.WaitAsync();
        try
        {
            if (_session is null)
            {
                var persistedSession = await _authStore.LoadAsync();
                // ??= fills only an empty session and leaves one that is already set in place.
                _session ??= persistedSession;
            }

            await RefreshSessionIfNeededAsync();
        }
        finally
        {
            _sessionLock.Release();
        }
    }

    private async Task RefreshSessionIfNeededAsync()
    {
        // Returns while more than two minutes of access-token life remain. With expiry at 10:05
        // UTC, a check at 10:02:30 returns, while one at 10:03 or later goes on, because the
        // comparison is strict.
        if (_session is null || _session.AccessTokenExpiresAt > DateTime.UtcNow.AddMinutes(2))
        {
            return;
        }

        // An expired refresh token ends the session: it is cleared from memory and from the store,
        // and listeners are notified.
        if (_session.RefreshTokenExpiresAt <= DateTime.UtcNow)
        {
            await ClearSessionLockedAsync();
            return;
        }

        var refreshedSession = await RefreshAsync(_session.RefreshToken);
        // If the refresh fails, a session whose access token is still within its last two minutes
        // is kept, so calls continue with the old token. Only one that has already expired is
        // cleared.
        if (refreshedSession is null && _session.AccessTokenExpiresAt <= DateTime.UtcNow)
        {
            await ClearSessionLockedAsync();
        }
    }

    /// <summary>
    /// Unlike RefreshSessionIfNeededAsync, this refreshes only once the access token has actually
    /// expired, with no two-minute margin, and it ignores the refresh result.
    /// </summary>
    private async Task ActivateSessionLockedAsync()
    {
        if (_session is null)
        {
            return;
        }

        if (_session.AccessTokenExpiresAt > DateTime.UtcNow)
        {
            return;
        }

        if (_session.RefreshTokenExpiresAt <= DateTime.UtcNow)
        {
            await ClearSessionLockedAsync();
            return;
        }

        await RefreshAsync(_session.RefreshToken);
    }

    private async Task ClearSessionLockedAsync()
    {
        // Memory is cleared before awaiting the store, so a failing ClearAsync still leaves the
        // session empty in memory but skips the notification.
        _session = null;
        await _authStore.ClearAsync();
        NotifySessionChanged();
    }

    private async Task<HttpResponseMessage> SendWithRetryAsync(Func<HttpRequestMessage> requestFactory)
    {
        var response = await _httpClient.SendAsync(requestFactory());

        // Any status other than 401, or a 401 with no session, goes back to the caller unchanged.
        if (response.StatusCode != System.Net.HttpStatusCode.Unauthorized || _session is null)
        {
            return response;
        }

        // The first response is disposed because only the retry's response is returned.
        response.Dispose();

        await _sessionLock.WaitAsync();
        try
        {
            // A 401 while more than two minutes of token life remain triggers no refresh here, so
            // the retry goes out with the same token.
            if (_session is not null)
            {
                await RefreshSessionIfNeededAsync();
                if (_session is not null && _session.AccessTokenExpiresAt <= DateTime.UtcNow)
                {
                    await RefreshAsync(_session.RefreshToken);
                }
            }
        }
        finally
        {
            _sessionLock.Release();
        }

        // If the session was cleared during refresh, a synthetic 401 is returned without sending
        // again.
        if (_session is null)
        {
            return new HttpResponseMessage(System.Net.HttpStatusCode.Unauthorized);
        }

        // The factory builds a new message carrying the token as it stands after the refresh.
        return await _httpClient.SendAsync(requestFactory());
    }

    private HttpRequestMessage CreateRequest(HttpMethod method, string requestUri)
    {
        var request = new HttpRequestMessage(method, requestUri);
        if (_session is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _session.AccessToken);
        }

        return request;
    }

    private HttpRequestMessage CreateRequest<TPayload>(HttpMethod method, string requestUri, TPayload payload)
    {
        // The body is serialised with JsonOptions, so property names go out in camelCase.
        var request = new HttpRequestMessage(method, requestUri)
        {
            Content = JsonContent.Create(payload, options: JsonOptions)
        };

        if (_session is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _session.AccessToken);
        }

        return request;
    }

    public async Task<(bool Succeeded, string? ErrorMessage, VoiceCommandInterpretResponse? Result)>
        InterpretVoiceCommandAsync(VoiceCommandInterpretRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/voice-commands/interpret", request);
        if (!response.IsSuccessStatusCode)
        {
            var errorMessage = await ReadErrorMessageAsync(response);
            return (false, errorMessage, null);
        }

        var result = await ReadEnvelopeAsync<VoiceCommandInterpretResponse>(response);
        // A success with no Data is reported as a failure with a fixed message.
        return result is null
            ? (false, "Voice command response was empty.", null)
            : (true, null, result);
    }

    private async Task<bool> PostMasterDataAsync<TRequest>(string path, TRequest request)
    {
        // Resetting LastMasterDataError first means a success in these helpers does not leave an
        // earlier failure's message behind.
        LastMasterDataError = null;
        var response = await SendAsync(HttpMethod.Post, path, request);
        if (response.IsSuccessStatusCode)
        {
            return true;
        }

        LastMasterDataError = await ReadErrorMessageAsync(response);
        return false;
    }

    private async Task<bool> PutMasterDataAsync<TRequest>(string path, TRequest request)
    {
        LastMasterDataError = null;
        var response = await SendAsync(HttpMethod.Put, path, request);
        if (response.IsSuccessStatusCode)
        {
            return true;
        }

        LastMasterDataError = await ReadErrorMessageAsync(response);
        return false;
    }

    /// <summary>
    /// Same error handling as the post helper, but on success it returns the created id and name
    /// from the envelope.
    /// </summary>
    private async Task<CreatedEntityResponse?> PostMasterDataEntityAsync<TRequest>(string path, TRequest request)
    {
        LastMasterDataError = null;
        var response = await SendAsync(HttpMethod.Post, path, request);
        if (!response.IsSuccessStatusCode)
        {
            LastMasterDataError = await ReadErrorMessageAsync(response);
            return null;
        }

        return await ReadEnvelopeAsync<CreatedEntityResponse>(response);
    }

    private async Task<string?> ReadErrorMessageAsync(HttpResponseMessage response)
    {
        try
        {
            var rawBody = await response.Content.ReadAsStringAsync();
            // An empty body becomes a status message, for example "Request failed with status
            // 404."
            if (string.IsNullOrWhiteSpace(rawBody))
            {
                return $"Request failed with status {(int)response.StatusCode}.";
            }

            using var document = JsonDocument.Parse(rawBody);
            // Checks the top-level message, then detail, then title; the first non-blank string
            // wins.
            foreach (var propertyName in new[] { "message", "detail", "title" })
            {
                if (document.RootElement.TryGetProperty(propertyName, out var property))
                {
                    var value = property.GetString();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        return value;
                    }
                }
            }

            // A JSON body with none of those properties returns the raw text cut to its first 300
            // characters.
            return rawBody.Length > 300 ? rawBody[..300] : rawBody;
        }
        catch
        {
            // Non-JSON bodies, non-string properties, a root that is not an object, and read
            // failures all end here with the status message.
            return $"Request failed with status {(int)response.StatusCode}.";
        }
    }
}
