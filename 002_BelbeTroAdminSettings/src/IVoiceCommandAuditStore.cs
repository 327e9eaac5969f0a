/*
 * Writes per-user voice command audit entries and answers whether a user is rate limited against
 * an hourly maximum.
 */
using System.Threading;
using System.Threading.Tasks;

namespace BelbeTro.AdminSettings;

public interface IVoiceCommandAuditStore
{
  /// <summary>
  /// formId, planJson and accepted are nullable, so an entry can be written without them.
  /// </summary>
  Task WriteAsync(long userId, string route, string? formId, string language, string text, string? planJson, bool? accepted, CancellationToken cancellationToken);
  Task<bool> IsRateLimitedAsync(long userId, int maxPerHour, CancellationToken cancellationToken);
}
