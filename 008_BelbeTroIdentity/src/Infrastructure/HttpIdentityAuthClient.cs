/*
 * Implements IIdentityAuthClient by forwarding each call over HTTP to an identity host that serves
 * the routes from MapIdentityAuthEndpoints under the default api/v1 prefix. Login and refresh go
 * through PostAuthAsync, which sends no Authorization header and maps 401 to null. Revoke checks
 * only the status code. The identity-internal calls go through PostEnvelopeAsync and
 * GetCollectionAsync, which attach a freshly signed service token, throw on a non-success status
 * and unwrap the ApiEnvelope.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace BelbeTro.Identity.Infrastructure;

public sealed class HttpIdentityAuthClient : IIdentityAuthClient
{
    /// <summary>
    /// Web defaults write camelCase names and read names case-insensitively. Being static, the
    /// options are built once and shared by every request and response body.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);
    private readonly HttpClient httpClient;
    private readonly JwtOptions jwtOptions;

    public HttpIdentityAuthClient(HttpClient httpClient, IOptions<JwtOptions> jwtOptions)
    {
        this.httpClient = httpClient;
        // The Jwt settings are captured once here and used later to sign every service token.
        this.jwtOptions = jwtOptions.Value;
    }

    public Task<AuthResponse?> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken)
    {
        return PostAuthAsync("api/v1/auth/login", request, cancellationToken);
    }

    public Task<AuthResponse?> RefreshAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        return PostAuthAsync("api/v1/auth/refresh", request, cancellationToken);
    }

    public async Task<bool> RevokeAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        using var response = await httpClient.PostAsJsonAsync(
            "api/v1/auth/revoke",
            request,
            JsonOptions,
            cancellationToken).ConfigureAwait(false);
        // Any non-success status, including the 404 the revoke endpoint returns, gives false
        // rather than an exception. Transport failures and timeouts still throw.
        return response.IsSuccessStatusCode;
    }

    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetRoleOptionsAsync(CancellationToken cancellationToken)
    {
        return await GetCollectionAsync<IdentityOptionResponse>("api/v1/identity-internal/roles/options", cancellationToken).ConfigureAwait(false);
    }

    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetUserOptionsAsync(CancellationToken cancellationToken)
    {
        return await GetCollectionAsync<IdentityOptionResponse>("api/v1/identity-internal/users/options", cancellationToken).ConfigureAwait(false);
    }

    public async Task<IdentityAdminEntityCreatedResponse> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken)
    {
        // PostEnvelopeAsync yields null when the body is JSON null or the envelope carries no
        // data. That case becomes an InvalidOperationException, so callers get a created response
        // or an exception, never null.
        return await PostEnvelopeAsync<IdentityAdminEntityCreatedResponse>("api/v1/identity-internal/users", request, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Identity host did not return a created user.");
    }

    public async Task<IdentityAdminEntityCreatedResponse> AssignUserRoleAsync(AssignUserRoleRequest request, CancellationToken cancellationToken)
    {
        return await PostEnvelopeAsync<IdentityAdminEntityCreatedResponse>("api/v1/identity-internal/user-roles", request, cancellationToken).ConfigureAwait(false)
            ?? throw new InvalidOperationException("Identity host did not return a user-role assignment.");
    }

    private async Task<AuthResponse?> PostAuthAsync<TRequest>(
        string path,
        TRequest body,
        CancellationToken cancellationToken)
    {
        using var response = await httpClient.PostAsJsonAsync(path, body, JsonOptions, cancellationToken).ConfigureAwait(false);
        // 401 is tested before EnsureSuccessStatusCode so a rejected login or refresh comes back
        // as null, the same value the endpoints map to 401. Every other non-success status throws
        // HttpRequestException.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();

        var envelope = await response.Content
            .ReadFromJsonAsync<ApiEnvelope<AuthResponse>>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);

        // A success body that deserializes to null also yields null, which an endpoint in front of
        // this client reports as 401.
        return envelope?.Data;
    }

    /// <summary>
    /// The identity-internal routes require SuperAdmin. Server code calls them on its own behalf
    /// (installation bootstrap has no signed-in caller), so a short-lived service token signed
    /// with the shared Jwt settings is sent.
    /// </summary>
    private AuthenticationHeaderValue ServiceAuthorization() => new("Bearer", JwtTokenFactory.CreateAccessToken(
        new IdentityUserRecord(0, null, "identity-internal", "", "", "", "", null, null, null, ["SuperAdmin"], [], null),
        jwtOptions,
        DateTime.UtcNow.AddMinutes(5)));

    private async Task<T?> PostEnvelopeAsync<T>(string path, object body, CancellationToken cancellationToken)
    {
        // Setting the token on this request rather than on the client's default headers keeps the
        // login, refresh and revoke posts on the same HttpClient free of it.
        using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = JsonContent.Create(body, options: JsonOptions) };
        // A new token is signed for every call, each expiring five minutes after creation, so
        // nothing is cached or renewed.
        request.Headers.Authorization = ServiceAuthorization();
        using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var envelope = await response.Content
            .ReadFromJsonAsync<ApiEnvelope<T>>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);
        // A missing envelope gives default; the public callers turn a null here into an exception.
        return envelope is null ? default : envelope.Data;
    }

    private async Task<IReadOnlyCollection<T>> GetCollectionAsync<T>(string path, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, path);
        request.Headers.Authorization = ServiceAuthorization();
        using var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        var envelope = await response.Content
            .ReadFromJsonAsync<ApiEnvelope<IReadOnlyCollection<T>>>(JsonOptions, cancellationToken)
            .ConfigureAwait(false);
        // A missing envelope or null Data falls back to an empty array, so callers never receive
        // null. Error statuses have already thrown above.
        return envelope?.Data ?? Array.Empty<T>();
    }
}
