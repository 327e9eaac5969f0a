/*
 * Holds a fixed, ordered list of twelve shared registers, each pairing an entity key with a
 * display title and a one-line description.
 */
namespace BelbeTro.Web.Client;

/// <summary>
/// Key carries the entity key itself; Title and Description are plain display text with no effect
/// on lookups.
/// </summary>
public sealed record MasterDataTable(string Key, string Title, string Description);

/// <summary>
/// The shared registers the master-data dashboard links to. Keys are the entity keys the server's
/// master-data routes and Excel import use.
/// </summary>
public static class MasterDataCatalog
{
    /// <summary>
    /// Typed as IReadOnlyList so callers cannot add or remove registers through this field; entries
    /// keep the order written here, so reordering them reorders anything that enumerates the list.
    /// </summary>
    public static readonly IReadOnlyList<MasterDataTable> Tables =
    [
        new("campus", "Campuses", "School campuses, codes, and locations."),
        new("academic-year", "Academic Years", "Session dates and the current year."),
        new("grade-level", "Grade Levels", "Classes and their display order."),
        new("section", "Sections", "Sections per campus and grade with capacity."),
        new("subject", "Subjects", "Subject codes, marks, and practical flags."),
        new("subject-discipline", "Subject Disciplines", "Discipline groups for subjects."),
        new("staff-designation", "Staff Designations", "Designations and teaching categories."),
        new("staff", "Staff", "Staff members, campuses, and employment details."),
        new("category", "Categories", "Inventory product categories."),
        new("supplier", "Suppliers", "Purchase suppliers and contacts."),
        new("warehouse", "Warehouses", "Store locations per campus."),
        new("product", "Products", "Inventory products with opening stock.")
    ];
}
