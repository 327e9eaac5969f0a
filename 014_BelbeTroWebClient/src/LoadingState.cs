namespace BelbeTro.Web.Client;

/// <summary>
/// Counts the foreground API requests in flight; the layout shows its loading indicator while any
/// is running.
/// </summary>
public sealed class LoadingState
{
    private int pendingRequests;

    public event Action? Changed;

    public bool IsVisible => Volatile.Read(ref pendingRequests) > 0;

    public void Begin()
    {
        if (Interlocked.Increment(ref pendingRequests) == 1)
        {
            Changed?.Invoke();
        }
    }

    public void End()
    {
        if (Interlocked.Decrement(ref pendingRequests) == 0)
        {
            Changed?.Invoke();
        }
    }
}
