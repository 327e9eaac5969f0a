/*
 * Answers every voice-command interpret request with a fixed reply: a fresh plan ID, no actions,
 * zero confidence, UnderstandingEnabled set to false, and set summary and warning text.
 */
namespace BelbeTro.AdminSettings;

public sealed class NullVoiceCommandInterpreter : IVoiceCommandInterpreter
{
    public Task<VoiceCommandInterpretResponseDto> InterpretAsync(
        VoiceCommandInterpretRequestDto request,
        long userId,
        CancellationToken cancellationToken)
    {
        // The request, userId and cancellationToken are never read, and each call gets a new
        // PlanId, so identical requests get different IDs.
        return Task.FromResult(new VoiceCommandInterpretResponseDto(
            PlanId: Guid.NewGuid().ToString("N"),
            SummaryLines:
            [
                "Voice understanding is not configured on the server. Dictation still works in the editor."
            ],
            Actions: Array.Empty<VoiceCommandActionDto>(),
            Confidence: 0,
            Warnings:
            [
                "Set VoiceCommands:Enabled and provider credentials to enable preview and Accept."
            ],
            UnderstandingEnabled: false));
    }
}
