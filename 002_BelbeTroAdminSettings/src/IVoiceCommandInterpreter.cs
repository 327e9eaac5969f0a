/*
 * Interprets a voice command request on behalf of a given user into a response.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BelbeTro.AdminSettings;

public interface IVoiceCommandInterpreter
{
  Task<VoiceCommandInterpretResponseDto> InterpretAsync(VoiceCommandInterpretRequestDto request, long userId, CancellationToken cancellationToken);
}
