/*
 * Immutable record describing one report preview, whose image path is derived from its module id
 * and key.
 */
namespace BelbeTro.Web.Client;

public sealed record ReportPreviewDefinition(
    string ModuleId,
    string ProductModuleId,
    string ModuleTitle,
    string ReportPageRoute,
    string Key,
    string Name,
    string Category,
    string Purpose,
    int CatalogIndex)
{
    /// <summary>
    /// Values are inserted unescaped, e.g. ModuleId "sales" and Key "monthly" give
    /// /product-media/reports/sales/monthly.png.
    /// </summary>
    public string ImagePath => $"/product-media/reports/{ModuleId}/{Key}.png";
}
