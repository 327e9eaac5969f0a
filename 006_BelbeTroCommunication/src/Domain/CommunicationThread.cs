/*
 * Thread with an init-only id and subject, whose status starts as Open and can be set only inside
 * the class.
 */
namespace BelbeTro.Communication.Domain;

public sealed class CommunicationThread
{
    public long? CommunicationThreadId { get; init; }

    public string Subject { get; init; } = string.Empty;

    public string Status { get; private set; } = "Open";
}
