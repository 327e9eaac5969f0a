namespace BelbeTro.Shared.Infrastructure.Time;

public interface IClock
{
    DateTime UtcNow { get; }
}

/// <summary>The system clock: UtcNow is the machine's current UTC time.</summary>
public sealed class SystemClock : IClock
{
    public DateTime UtcNow => DateTime.UtcNow;
}
