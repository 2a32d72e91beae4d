namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// What an inventory slot holds.
    /// </summary>
    public class InventoryItemInfo
    {
        public int ItemId;
        public bool SlotIsEmpty = true;
    }
}
