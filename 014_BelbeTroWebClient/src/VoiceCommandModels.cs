/*
 * Records for the voice-command exchange. A form describes itself through its fields, allowed
 * actions and AllowSave. The request carries the spoken text and language along with that
 * description. Each action returns a type plus either one field key and value or a map of keys to
 * values.
 */
namespace BelbeTro.Web.Client;

public sealed record VoiceFormField(
    string Key,
    string Label,
    string ValueType,
    string? CurrentValue = null,
    IReadOnlyList<string>? AllowedValues = null);

public sealed record VoiceFormContext(
    string FormId,
    string Route,
    string Title,
    IReadOnlyList<VoiceFormField> Fields,
    IReadOnlyList<string> AllowedActions,
    bool AllowSave = false);

public sealed record VoiceCommandInterpretRequest(
    string Text,
    string Language,
    string FormId,
    string Route,
    string Title,
    IReadOnlyList<VoiceFormField> Fields,
    IReadOnlyList<string> AllowedActions,
    IReadOnlyList<string>? RoleHints = null);

/// <summary>
/// ApplyPlan handles the Type values save, clear_fields, set_field and set_fields, ignoring case;
/// any other Type is skipped.
/// </summary>
public sealed record VoiceCommandAction(
    string Type,
    string? FieldKey = null,
    string? Value = null,
    IReadOnlyDictionary<string, string>? Values = null,
    string? Label = null);
