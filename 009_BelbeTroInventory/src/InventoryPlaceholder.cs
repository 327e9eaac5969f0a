/*
 * Declares an empty public class with no members or behavior.
 */
namespace BelbeTro.Inventory;

public class InventoryPlaceholder
{
}
