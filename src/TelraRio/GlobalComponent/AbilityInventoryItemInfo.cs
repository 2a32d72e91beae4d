/*
 * Marks inventory item info that describes an ability, adding nothing to its base.
 */
namespace TelraRio.GlobalComponent
{
    public class AbilityInventoryItemInfo : InventoryItemInfo
    {
    }
}
