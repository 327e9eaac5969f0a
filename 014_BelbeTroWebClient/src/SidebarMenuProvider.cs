/*
 * Copies sidebar menu entries and hangs certain module entries that have no parent under an
 * existing top-level group found by its menu name. CloneAndNormalize copies every entry first, so
 * the caller's objects are untouched, then AttachOrphanModules changes ParentMenuId on the copies
 * in place. Group ids are looked up once per call before any entry moves, and each module tries an
 * ordered list of groups, taking the first one found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace BelbeTro.Web.Client;

public sealed class SidebarMenuEntry
{
    [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
    [JsonPropertyName("menuName")] public string MenuName { get; set; } = string.Empty;
    /// <summary>
    /// A null or blank value marks a top-level entry; only such entries can be found as groups or
    /// moved by AttachModule.
    /// </summary>
    [JsonPropertyName("parentMenuId")] public string ParentMenuId { get; set; }
    [JsonPropertyName("route")] public string Route { get; set; }
    /// <summary>
    /// When the JSON has no icon property, this default stays in place.
    /// </summary>
    [JsonPropertyName("icon")] public string Icon { get; set; } = "bi-window";
    [JsonPropertyName("sortOrder")] public int SortOrder { get; set; }
    [JsonPropertyName("permission")] public string Permission { get; set; }
    [JsonPropertyName("isVisible")] public bool IsVisible { get; set; } = true;
    [JsonPropertyName("isActive")] public bool IsActive { get; set; } = true;
}

public static class SidebarMenuHierarchy
{
    /// <summary>
    /// Case-insensitive; AttachModule moves an entry only if its id is in this set, so an id added
    /// to AttachOrphanModules must be added here too.
    /// </summary>
    private static readonly HashSet<string> ModuleEntryIds = new(StringComparer.OrdinalIgnoreCase)
    {
        "operations-admissions",
        "operations-attendance",
        "operations-leave",
        "operations-documents",
        "operations-timetable",
        "operations-exams",
        "admin-purchase",
        "admin-shop",
        "admin-store",
        "finance-payroll",
        "finance-fees",
        "finance-general-ledger",
        "finance-expense",
        "finance-access",
        "admin-master-data",
        "admin-settings",
        "lesson-planner"
    };

    public static List<SidebarMenuEntry> CloneAndNormalize(IEnumerable<SidebarMenuEntry> entries)
    {
        var normalized = entries.Select(Clone).ToList();
        AttachOrphanModules(normalized);
        return normalized;
    }

    /// <summary>
    /// Returns true if at least one entry was moved, so a caller can tell whether the list changed;
    /// modules that already have a parent keep it.
    /// </summary>
    public static bool AttachOrphanModules(List<SidebarMenuEntry> entries)
    {
        // HR matches any of three names; if none exists at top level, hr is null and attendance
        // and leave fall back to Operations, payroll to Finance.
        var hr = FindTopLevelParentId(entries, "Human Resources", "H.R", "HR");
        var academic = FindTopLevelParentId(entries, "Academic");
        var operations = FindTopLevelParentId(entries, "Operations");
        var administration = FindTopLevelParentId(entries, "Administration");
        var finance = FindTopLevelParentId(entries, "Finance");
        var changed = false;
        changed |= AttachModule(entries, "operations-attendance", hr, operations);
        changed |= AttachModule(entries, "operations-leave", hr, operations);
        changed |= AttachModule(entries, "finance-payroll", hr, finance);
        changed |= AttachModule(entries, "operations-timetable", academic, operations);
        changed |= AttachModule(entries, "operations-exams", academic, operations);
        changed |= AttachModule(entries, "lesson-planner", academic, operations);
        changed |= AttachModule(entries, "operations-admissions", administration, academic, operations);
        changed |= AttachModule(entries, "admin-purchase", operations, administration);
        changed |= AttachModule(entries, "admin-shop", operations, administration);
        changed |= AttachModule(entries, "admin-store", operations, administration);
        changed |= AttachModule(entries, "operations-documents", administration, operations);
        return changed;
    }

    private static bool AttachModule(List<SidebarMenuEntry> entries, string moduleId, params string[] parentIds)
    {
        // Only the first entry with a matching id is considered, so any duplicate after it is
        // never moved.
        var entry = entries.FirstOrDefault(item => item.Id.Equals(moduleId, StringComparison.OrdinalIgnoreCase));
        if (entry is null || !string.IsNullOrWhiteSpace(entry.ParentMenuId) || !ModuleEntryIds.Contains(entry.Id)) return false;
        // Null ids from missing groups are skipped; if every listed group is missing, the entry
        // stays top-level.
        var parentId = parentIds.FirstOrDefault(id => !string.IsNullOrWhiteSpace(id));
        if (string.IsNullOrWhiteSpace(parentId)) return false;
        entry.ParentMenuId = parentId;
        return true;
    }

    /// <summary>
    /// Copies all nine properties one by one; a property added to SidebarMenuEntry must be added
    /// here or clones lose it.
    /// </summary>
    private static SidebarMenuEntry Clone(SidebarMenuEntry entry)
        => new()
        {
            Id = entry.Id,
            MenuName = entry.MenuName,
            ParentMenuId = entry.ParentMenuId,
            Route = entry.Route,
            Icon = entry.Icon,
            SortOrder = entry.SortOrder,
            Permission = entry.Permission,
            IsVisible = entry.IsVisible,
            IsActive = entry.IsActive
        };

    /// <summary>
    /// Matches MenuName case-insensitively but without trimming, and only among top-level entries,
    /// returning the first match's Id or null.
    /// </summary>
    private static string FindTopLevelParentId(List<SidebarMenuEntry> entries, params string[] names)
        => entries.FirstOrDefault(entry =>
            string.IsNullOrWhiteSpace(entry.ParentMenuId)
            && names.Any(name => entry.MenuName.Equals(name, StringComparison.OrdinalIgnoreCase)))?.Id;
}
