/*
 * Names three kinds of inventory action: attack, build and equipment.
 */
namespace BrivaRix.Inventory;

public enum InventoryActionType
{
    Attack,
    Build,
    Equipment,
}
