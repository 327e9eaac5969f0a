using System.Text.Json;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client;

/// <summary>
/// Keeps the signed-in session, and the administrator session held while impersonating, in the
/// browser's localStorage through the belbeTroAuth script.
/// </summary>
public sealed class AuthStore(IJSRuntime js)
{
    private const string SessionKey = "belbetro.auth.session";
    private const string AdministratorSessionKey = "belbetro.auth.administrator";
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public Task<AuthResponse?> LoadAsync() => ReadAsync(SessionKey);

    public Task<AuthResponse?> LoadAdministratorAsync() => ReadAsync(AdministratorSessionKey);

    public Task SaveAsync(AuthResponse session) => WriteAsync(SessionKey, session);

    public Task SaveAdministratorAsync(AuthResponse session) => WriteAsync(AdministratorSessionKey, session);

    public Task ClearAsync() => js.InvokeVoidAsync("belbeTroAuth.remove", SessionKey).AsTask();

    public Task ClearAdministratorAsync() => js.InvokeVoidAsync("belbeTroAuth.remove", AdministratorSessionKey).AsTask();

    /// <summary>
    /// Gives a session the shape the pages read: Roles and Permissions never null, a display name
    /// (the username when the server sent none) and a null SchoolName when it is blank, since a
    /// non-blank school name marks a trial session. administrator is true for a session from the
    /// server (login, impersonation, refresh) that may be kept as the administrator session, false
    /// for a stored one put back as the current session; the same rules apply to both.
    /// </summary>
    public static AuthResponse NormalizeSession(AuthResponse session, bool administrator)
    {
        var roles = session.Roles ?? Array.Empty<string>();
        var permissions = session.Permissions ?? Array.Empty<string>();
        return session with
        {
            Roles = roles,
            Permissions = permissions,
            DisplayName = string.IsNullOrWhiteSpace(session.DisplayName) ? session.Username : session.DisplayName,
            SchoolName = string.IsNullOrWhiteSpace(session.SchoolName) ? null : session.SchoolName.Trim()
        };
    }

    private async Task<AuthResponse?> ReadAsync(string key)
    {
        var raw = await js.InvokeAsync<string?>("belbeTroAuth.get", key);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        try
        {
            var session = JsonSerializer.Deserialize<AuthResponse>(raw, JsonOptions);
            return session is null ? null : NormalizeSession(session, administrator: false);
        }
        catch (JsonException)
        {
            // A value this version cannot read counts as no saved session.
            return null;
        }
    }

    private Task WriteAsync(string key, AuthResponse session)
        => js.InvokeVoidAsync("belbeTroAuth.set", key, JsonSerializer.Serialize(session, JsonOptions)).AsTask();
}
