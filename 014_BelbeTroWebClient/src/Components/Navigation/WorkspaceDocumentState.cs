/*
 * Keeps per-route snapshots of a component's instance fields, read and written by reflection, so
 * the object's state can be put back when the same route is shown again. Routes go through
 * WorkspaceTabState.NormalizeRoute and keys match case-insensitively, and a key also covers
 * variants that add a "__part=" query parameter. Capture and Restore handle field snapshots, while
 * Set and TryGet keep a single object under the "$value" entry in the same dictionary. Discard
 * drops snapshots and blocks later Capture calls for the route until a Restore on a matching route
 * lifts the block.
 */
using System.Collections;
using System.Reflection;

namespace BelbeTro.Web.Client.Components.Navigation;

public sealed class WorkspaceDocumentState
{
    private readonly Dictionary<string, DocumentSnapshot> _documents = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _discardedRoutes = new(StringComparer.OrdinalIgnoreCase);

    public void Capture(string route, object owner)
    {
        var normalizedRoute = WorkspaceTabState.NormalizeRoute(route);
        // Capture for a discarded route, or for any of its "__part=" variants, stores nothing
        // until Restore clears the mark.
        if (_discardedRoutes.Any(discarded => IsDocumentKey(normalizedRoute, discarded)))
        {
            return;
        }

        // Only fields declared on the owner's own runtime type are read, not inherited ones.
        // Reference-type values are kept as references, so a captured list is the same object the
        // owner keeps using.
        var values = owner.GetType()
            .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(ShouldCapture)
            .ToDictionary(field => field.Name, field => field.GetValue(owner), StringComparer.Ordinal);

        _documents[normalizedRoute] = new DocumentSnapshot(values, DateTimeOffset.UtcNow);
    }

    public bool Restore(string route, object owner, TimeSpan? maximumAge = null)
    {
        var key = WorkspaceTabState.NormalizeRoute(route);
        // The discard mark is lifted in both directions. For example, with "/app/x" discarded,
        // restoring "/app/x?__part=a" removes the mark because IsDocumentKey(key, discarded) is
        // true.
        _discardedRoutes.RemoveWhere(discarded => IsDocumentKey(key, discarded) || IsDocumentKey(discarded, key));
        // When maximumAge is given, an older snapshot counts as absent, but it stays in the
        // dictionary.
        if (!_documents.TryGetValue(key, out var snapshot) ||
            (maximumAge is { } age && DateTimeOffset.UtcNow - snapshot.CapturedAt > age))
        {
            return false;
        }

        var fieldsByName = owner.GetType()
            .GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
            .Where(ShouldCapture)
            .ToDictionary(field => field.Name, StringComparer.Ordinal);

        foreach (var value in snapshot.Values)
        {
            if (!fieldsByName.TryGetValue(value.Key, out var field))
            {
                continue;
            }

            // Readonly fields are refilled in place instead of reassigned. A readonly field that
            // is neither a dictionary nor a list keeps its current value.
            if (field.IsInitOnly)
            {
                RestoreCollection(field.GetValue(owner), value.Value);
            }
            else
            {
                field.SetValue(owner, value.Value);
            }
        }

        return true;
    }

    /// <summary>
    /// Overwrites any field snapshot at the same key, because both kinds share _documents. TryGet
    /// sees only entries stored here.
    /// </summary>
    public void Set<T>(string route, T value) where T : class
    {
        _documents[WorkspaceTabState.NormalizeRoute(route)] = new DocumentSnapshot(
            new Dictionary<string, object?> { ["$value"] = value },
            DateTimeOffset.UtcNow);
    }

    public bool TryGet<T>(string route, out T? value, TimeSpan? maximumAge = null) where T : class
    {
        value = null;
        var key = WorkspaceTabState.NormalizeRoute(route);
        if (!_documents.TryGetValue(key, out var snapshot) ||
            (maximumAge is { } age && DateTimeOffset.UtcNow - snapshot.CapturedAt > age) ||
            !snapshot.Values.TryGetValue("$value", out var stored))
        {
            return false;
        }

        // A stored object of another type makes TryGet return false instead of throwing.
        value = stored as T;
        return value is not null;
    }

    public void Remove(string route)
    {
        var key = WorkspaceTabState.NormalizeRoute(route);
        // Drops the exact key and its part keys: "/app/x" also removes "/app/x?__part=a", and
        // "/app/x?y=1" removes "/app/x?y=1&__part=a". ToArray collects the matches first, so the
        // dictionary is not changed while it is being enumerated.
        foreach (var candidate in _documents.Keys
                     .Where(candidate => candidate.Equals(key, StringComparison.OrdinalIgnoreCase) ||
                                         candidate.StartsWith(key + (key.Contains('?') ? '&' : '?') + "__part=", StringComparison.OrdinalIgnoreCase))
                     .ToArray())
        {
            _documents.Remove(candidate);
        }
    }

    public void Discard(string route)
    {
        var key = WorkspaceTabState.NormalizeRoute(route);
        Remove(key);
        _discardedRoutes.Add(key);
    }

    public void Clear()
    {
        _documents.Clear();
        _discardedRoutes.Clear();
    }

    /// <summary>
    /// Skips static fields, delegates, render fragments, the listed services and both state
    /// classes, plus fields matching the listed names. These keep their live values across Restore.
    /// </summary>
    private static bool ShouldCapture(FieldInfo field)
    {
        if (field.IsStatic ||
            typeof(Delegate).IsAssignableFrom(field.FieldType) ||
            typeof(Microsoft.AspNetCore.Components.RenderFragment).IsAssignableFrom(field.FieldType) ||
            typeof(BelbeTroApiClient).IsAssignableFrom(field.FieldType) ||
            typeof(Microsoft.AspNetCore.Components.NavigationManager).IsAssignableFrom(field.FieldType) ||
            typeof(Microsoft.JSInterop.IJSRuntime).IsAssignableFrom(field.FieldType) ||
            typeof(WorkspaceDocumentState).IsAssignableFrom(field.FieldType) ||
            typeof(WorkspaceTabState).IsAssignableFrom(field.FieldType))
        {
            return false;
        }

        return !field.Name.Contains("DocumentState", StringComparison.Ordinal) &&
               !field.Name.Contains("TabState", StringComparison.Ordinal) &&
               !field.Name.Contains("_documentRoute", StringComparison.Ordinal) &&
               !field.Name.Contains("_restoredFromWorkspace", StringComparison.Ordinal) &&
               !field.Name.Equals("initialized", StringComparison.Ordinal) &&
               !field.Name.Equals("loadingRecords", StringComparison.Ordinal) &&
               !field.Name.Equals("statusMessage", StringComparison.Ordinal);
    }

    private static void RestoreCollection(object? target, object? snapshot)
    {
        // If the field still holds the captured instance, clearing it would also empty the source,
        // so nothing is done.
        if (ReferenceEquals(target, snapshot))
        {
            return;
        }

        if (target is IDictionary dictionary && snapshot is IDictionary source)
        {
            dictionary.Clear();
            foreach (DictionaryEntry entry in source)
            {
                dictionary[entry.Key] = entry.Value;
            }

            return;
        }

        // Any enumerable snapshot is copied into a list target. Mismatched types leave the target
        // unchanged.
        if (target is IList list && snapshot is IEnumerable items)
        {
            list.Clear();
            foreach (var item in items)
            {
                list.Add(item);
            }
        }
    }

    /// <summary>
    /// True when candidate equals route, or is route plus a "__part=" parameter joined with '&amp;'
    /// if route already has a query and with '?' otherwise.
    /// </summary>
    private static bool IsDocumentKey(string candidate, string route)
    {
        return candidate.Equals(route, StringComparison.OrdinalIgnoreCase) ||
               candidate.StartsWith(route + (route.Contains('?') ? '&' : '?') + "__part=", StringComparison.OrdinalIgnoreCase);
    }

    private sealed record DocumentSnapshot(IReadOnlyDictionary<string, object?> Values, DateTimeOffset CapturedAt);
}
