namespace BelbeTro.AdminSettings.Contracts;

/// <summary>
/// SettingValue stays a string whatever ValueType says, and nothing here decrypts it.
/// </summary>
public sealed record SystemSettingResponse(
    string SettingKey,
    string SettingValue,
    string ValueType,
    string Scope,
    bool IsEncrypted);

/// <summary>
/// One setting as the settings screen posts it; CampusId is null for a setting not tied to a campus.
/// </summary>
public sealed record UpsertSystemSettingRequest(
    string SettingKey,
    string SettingValue,
    string ValueType,
    string Scope,
    long? CampusId,
    bool IsEncrypted);

/// <summary>
/// Only SchoolName is required; every other field defaults to null when a caller omits it.
/// </summary>
public sealed record SchoolBrandingResponse(
    string SchoolName,
    string? SchoolAddress = null,
    string? LogoUrl = null,
    string? ThemeKey = null,
    string? ContactName = null,
    string? Email = null,
    string? Phone = null);
