namespace BelbeTro.AdminSettings;

/// <summary>
/// One spoken instruction as the client's voice dialog posts it; the server reads only its text.
/// </summary>
public sealed record VoiceCommandInterpretRequestDto(string Text);

/// <summary>
/// One step of an interpreted plan, in the shape the client's ApplyPlan reads.
/// </summary>
public sealed record VoiceCommandActionDto(
    string Type,
    string? FieldKey = null,
    string? Value = null,
    IReadOnlyDictionary<string, string>? Values = null,
    string? Label = null);
