namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A weapon slot with spare ammo besides the cartridge.
    /// </summary>
    public class WeaponeInventoryItemInfo : WeaponeSingleAmmoInventoryItemInfo
    {
        public int AmmoOutOfCartridgeCount;
    }
}
