/*
 * Holds the ordered list of open workspace tabs and the active route, raises Changed on each
 * mutation, and mirrors the tabs to browser sessionStorage through JS interop. RestoreAsync runs
 * at most once, and PersistAsync writes nothing until it has started, so the stored set is not
 * overwritten before it is read and merged. Dirty flags are never persisted and are reset on
 * restore. Routes are compared after NormalizeRoute, ignoring case and any '#' fragment.
 */
using System.Text.Json;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Components.Navigation;

public sealed class WorkspaceTabState
{
    private const string StorageKey = "belbetro.workspace.tabs";
    private IJSRuntime js;
    private readonly List<WorkspaceTab> _tabs;
    private bool _restored;

    public event Action? Changed;

    public IReadOnlyList<WorkspaceTab> Tabs => _tabs;
    public string? ActiveRoute { get; private set; }
    public bool HasDirtyTabs => _tabs.Any(tab => tab.IsDirty);

    public WorkspaceTabState(IJSRuntime js)
    {
        this.js = js;
        _tabs = [];
    }

    public async Task RestoreAsync()
    {
        if (_restored)
        {
            return;
        }

        // The flag is set before any await, so a concurrent second call returns at once and a
        // failed read is never retried.
        _restored = true;

        try
        {
            var storedTabs = await js.InvokeAsync<string?>("sessionStorage.getItem", StorageKey);
            var snapshot = string.IsNullOrWhiteSpace(storedTabs) ? null : JsonSerializer.Deserialize<WorkspaceTabsSnapshot>(storedTabs);
            if (snapshot is null)
            {
                return;
            }

            // Tabs opened before restore that are missing from the stored set are kept, after the
            // stored tabs, which keep their stored order.
            var opened = _tabs.Where(tab => !snapshot.Tabs.Any(stored => RoutesEqual(stored.Route, tab.Route))).ToList();
            _tabs.Clear();
            _tabs.AddRange(snapshot.Tabs
                .Where(tab => !string.IsNullOrWhiteSpace(tab.Route))
                .Select(tab => tab with { Route = NormalizeRoute(tab.Route), IsDirty = false }));
            _tabs.AddRange(opened);

            // An active route already set by Open or Activate wins over the stored one.
            ActiveRoute ??= snapshot.ActiveRoute is null ? null : NormalizeRoute(snapshot.ActiveRoute);
            // Raises Changed directly instead of calling NotifyChanged, so the merged set is not
            // written back here.
            Changed?.Invoke();
        }
        catch (JSException)
        {
        }
        catch (JsonException)
        {
            // Unparseable stored JSON is removed, so the next restore starts empty.
            await ClearPersistedAsync();
        }
    }

    public void Open(string route, string title, string icon = "bi-file-earmark")
    {
        var normalizedRoute = NormalizeRoute(route);
        var existing = _tabs.FirstOrDefault(tab => RoutesEqual(tab.Route, normalizedRoute));
        if (existing is null)
        {
            // Only the "/app" tab is created pinned, and Close never removes a pinned tab.
            _tabs.Add(new WorkspaceTab(normalizedRoute, title, icon, normalizedRoute == "/app"));
        }
        else if (!string.Equals(existing.Title, title, StringComparison.Ordinal) ||
                 !string.Equals(existing.Icon, icon, StringComparison.Ordinal))
        {
            var index = _tabs.IndexOf(existing);
            // Records are immutable, so the entry is replaced at the same index to keep the tab
            // order.
            _tabs[index] = existing with { Title = title, Icon = icon };
        }

        ActiveRoute = normalizedRoute;
        NotifyChanged();
    }

    public void MarkDirty(string route, bool isDirty = true)
    {
        var index = _tabs.FindIndex(tab => RoutesEqual(tab.Route, route));
        // A missing tab or an unchanged flag causes no notification and no persist.
        if (index < 0 || _tabs[index].IsDirty == isDirty)
        {
            return;
        }

        _tabs[index] = _tabs[index] with { IsDirty = isDirty };
        NotifyChanged();
    }

    public bool IsDirty(string route) => _tabs.FirstOrDefault(tab => RoutesEqual(tab.Route, route))?.IsDirty == true;

    public void Activate(string route)
    {
        ActiveRoute = NormalizeRoute(route);
        NotifyChanged();
    }

    public string? Close(string route)
    {
        var closeIndex = _tabs.FindIndex(tab => RoutesEqual(tab.Route, route));
        if (closeIndex < 0 || _tabs[closeIndex].Pinned)
        {
            return ActiveRoute;
        }

        var closingActive = RoutesEqual(ActiveRoute, _tabs[closeIndex].Route);
        _tabs.RemoveAt(closeIndex);

        if (closingActive)
        {
            // The tab that moved into the closed slot becomes active, or the new last tab if the
            // closed tab was last. For example, closing index 2 of 3 activates index 1. With no
            // tabs left, the active route falls back to "/app".
            ActiveRoute = _tabs.Count == 0 ? "/app" : _tabs[Math.Min(closeIndex, _tabs.Count - 1)].Route;
        }

        NotifyChanged();
        return ActiveRoute;
    }

    public void Clear()
    {
        _tabs.Clear();
        ActiveRoute = null;
        NotifyChanged();
        // Not awaited, so Clear returns before storage is emptied. _restored stays true, so later
        // changes persist again.
        _ = ClearPersistedAsync();
    }

    public static string NormalizeRoute(string route)
    {
        // Only the fragment is dropped and the query is kept. For example, "x?y=1#top" becomes
        // "/x?y=1", while "", "/" and "#a" all become "/app".
        var normalized = route.Split('#')[0];
        if (string.IsNullOrWhiteSpace(normalized) || normalized == "/")
        {
            return "/app";
        }

        return normalized.StartsWith('/') ? normalized : "/" + normalized;
    }

    private static bool RoutesEqual(string? left, string? right) =>
        string.Equals(NormalizeRoute(left ?? string.Empty), NormalizeRoute(right ?? string.Empty), StringComparison.OrdinalIgnoreCase);

    private void NotifyChanged()
    {
        Changed?.Invoke();
        // Not awaited, so callers stay synchronous. Interop failures during the write are ignored.
        _ = PersistAsync();
    }

    private async Task PersistAsync()
    {
        if (!_restored)
        {
            return;
        }

        try
        {
            var snapshot = new WorkspaceTabsSnapshot(
                _tabs.Select(tab => tab with { IsDirty = false }).ToArray(),
                ActiveRoute);
            var json = JsonSerializer.Serialize(snapshot);
            await js.InvokeVoidAsync("sessionStorage.setItem", StorageKey, json);
        }
        catch (JSException)
        {
        }
    }

    private async Task ClearPersistedAsync()
    {
        try
        {
            await js.InvokeVoidAsync("sessionStorage.removeItem", StorageKey);
        }
        catch (JSException)
        {
        }
    }
}

public sealed record WorkspaceTab(string Route, string Title, string Icon, bool Pinned, bool IsDirty = false);
public sealed record WorkspaceTabsSnapshot(IReadOnlyList<WorkspaceTab> Tabs, string? ActiveRoute);
