namespace BelbeTro.Web.Client;

/// <summary>
/// SettingValue stays a string whatever ValueType says, and nothing here decrypts it.
/// </summary>
public sealed record SystemSettingResponse(
    string SettingKey,
    string SettingValue,
    string ValueType,
    string Scope,
    bool IsEncrypted);
