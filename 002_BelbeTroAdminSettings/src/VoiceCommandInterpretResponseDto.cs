namespace BelbeTro.AdminSettings;

/// <summary>
/// Runtime interpret response envelope. <see cref="IVoiceCommandInterpreter"/> returns this directly.
/// </summary>
/// <param name="UnderstandingEnabled">
/// When <c>false</c>, <paramref name="Actions"/> is always empty and <paramref name="Confidence"/> is <c>0</c>.
/// Dictation in the voice-first UI must still work — do not treat this as a fatal error.
/// </param>
public sealed record VoiceCommandInterpretResponseDto(
    string PlanId,
    IReadOnlyList<string> SummaryLines,
    IReadOnlyList<VoiceCommandActionDto> Actions,
    double Confidence,
    IReadOnlyList<string> Warnings,
    bool UnderstandingEnabled);
