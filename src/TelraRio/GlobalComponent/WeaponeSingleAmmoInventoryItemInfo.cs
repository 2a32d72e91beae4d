namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// A weapon slot whose ammo is all in the cartridge (pistol, grenades).
    /// </summary>
    public class WeaponeSingleAmmoInventoryItemInfo : InventoryItemInfo
    {
        public int AmmoInCartridgeCount;
    }
}
