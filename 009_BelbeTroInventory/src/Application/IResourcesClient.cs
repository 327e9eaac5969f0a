/*
 * Bundles the catalog and operations services as one client's two properties.
 */
namespace BelbeTro.Inventory.Application;

public interface IResourcesClient
{
    IInventoryService Catalog { get; }
    IInventoryOperationsService Operations { get; }
}
