namespace BelbeTro.SharedKernel;

/// <summary>
/// Marks a domain class as the root of an aggregate: the one entry point through which its state
/// changes.
/// </summary>
public abstract class AggregateRoot
{
}
