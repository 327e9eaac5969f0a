namespace BelbeTro.Shared.Contracts;

/// <summary>
/// Common wrapper for API responses. Success defaults to true; failures pass false with a short
/// code or detail object as Data. Data may be null even when Success is true.
/// </summary>
public sealed record ApiEnvelope<T>(
    T? Data,
    string Message,
    bool Success = true);
