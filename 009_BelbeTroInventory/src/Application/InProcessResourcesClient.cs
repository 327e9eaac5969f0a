/*
 * Satisfies IResourcesClient by handing back, as read-only properties, the catalog and operations
 * services passed to its constructor.
 */
namespace BelbeTro.Inventory.Application;

public sealed class InProcessResourcesClient : IResourcesClient
{
    public InProcessResourcesClient(IInventoryService catalog, IInventoryOperationsService operations)
    {
        Catalog = catalog;
        Operations = operations;
    }

    public IInventoryService Catalog { get; }

    public IInventoryOperationsService Operations { get; }
}
