namespace BelbeTro.Shared.Contracts;

/// <summary>
/// One field of a partial update. IsSet false (the default) leaves the field as it is; IsSet true
/// writes Value, which may be null to clear the field.
/// </summary>
public readonly record struct NullableFieldPatch<T>(bool IsSet, T Value);
