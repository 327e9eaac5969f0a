namespace BelbeTro.Web.Client;

/// <summary>
/// Settings read at start from wwwroot/appsettings.json. ApiBaseUrl is the server the client
/// calls; relative "api/v1/..." paths resolve against it.
/// </summary>
public sealed record RuntimeConfiguration(string ApiBaseUrl);
