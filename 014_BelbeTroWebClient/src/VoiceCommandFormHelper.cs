/*
 * Applies a plan of voice-command actions to a form through setter callbacks keyed by field key,
 * and resolves a spoken value to an option id. ApplyPlan walks the actions in order and writes to
 * fields only through the setters it is given. A "save" action is only reported back through
 * saveRequested, so the caller decides when to save. ResolveOptionId overloads turn both option
 * response types into (Id, Label) pairs and share one matching rule.
 */
namespace BelbeTro.Web.Client;

public static class VoiceCommandFormHelper
{
    public static void ApplyPlan(
        VoiceCommandInterpretResponse plan,
        IReadOnlyDictionary<string, Action<string>> setters,
        out bool saveRequested)
    {
        // Starts false so it becomes true only if some action is "save"; the actions after it are
        // still applied.
        saveRequested = false;
        foreach (var action in plan.Actions)
        {
            // A null type becomes empty and matches no branch, so that action is skipped; leading
            // and trailing spaces and letter case are ignored.
            var type = action.Type?.Trim() ?? string.Empty;
            if (type.Equals("save", StringComparison.OrdinalIgnoreCase))
            {
                saveRequested = true;
                continue;
            }

            if (type.Equals("clear_fields", StringComparison.OrdinalIgnoreCase))
            {
                // Only the keys of a non-empty Values are cleared, and their values are ignored; a
                // null or empty Values clears every field that has a setter.
                var keys = action.Values is { Count: > 0 } ? action.Values.Keys : setters.Keys;
                foreach (var key in keys)
                {
                    if (setters.TryGetValue(key, out var set))
                    {
                        set(string.Empty);
                    }
                }
                continue;
            }

            // A set_field with a blank FieldKey fails this check and also the set_fields check
            // below, so it does nothing.
            if (type.Equals("set_field", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(action.FieldKey))
            {
                if (setters.TryGetValue(action.FieldKey, out var setter))
                {
                    setter(action.Value);
                }
                continue;
            }

            if (type.Equals("set_fields", StringComparison.OrdinalIgnoreCase) && action.Values is not null)
            {
                foreach (var pair in action.Values)
                {
                    if (setters.TryGetValue(pair.Key, out var setter))
                    {
                        setter(pair.Value);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A number counts as an id only if some option has it; otherwise a label that equals the value
    /// wins, then the first label that contains it. With (1, "Class 10A") listed before
    /// (2, "Class 10"), "class 10" gives 2 and "class" gives 1.
    /// </summary>
    public static long ResolveOptionId(IEnumerable<(long Id, string Label)> options, string? value, long fallback = 0)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return fallback;
        }

        var trimmed = value.Trim();
        // Copied to an array so the options are enumerated once, although they are searched twice
        // below.
        var materialized = options.ToArray();
        // A number that is not any option's id, such as "7", still goes on to label matching.
        if (long.TryParse(trimmed, out var asId) && materialized.Any(option => option.Id == asId))
        {
            return asId;
        }

        // Sorting on the exact-match flag puts exact labels first, and the stable sort keeps input
        // order among ties.
        foreach (var option in materialized.OrderByDescending(option => option.Label.Equals(trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            if (option.Label.Equals(trimmed, StringComparison.OrdinalIgnoreCase) ||
                option.Label.Contains(trimmed, StringComparison.OrdinalIgnoreCase))
            {
                return option.Id;
            }
        }

        return fallback;
    }

    public static long ResolveOptionId(IEnumerable<IdentityOptionResponse> options, string? value, long fallback = 0)
        => ResolveOptionId(options?.Select(option => (option.Id, option.Name)) ?? Array.Empty<(long Id, string Label)>(), value, fallback);

    public static long ResolveOptionId(IEnumerable<MasterDataOptionResponse> options, string? value, long fallback = 0)
        => ResolveOptionId(options?.Select(option => (option.Id, option.Name)) ?? Array.Empty<(long Id, string Label)>(), value, fallback);

    public static VoiceFormField Field(string key, string label, string valueType, string? current, IEnumerable<string>? allowed = null)
        => new(key, label, valueType, current, allowed?.ToArray());
}
