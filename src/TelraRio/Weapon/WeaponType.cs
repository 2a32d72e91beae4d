/*
 * Enumerates the weapon categories a Weapon declares: ranged, grenade or melee.
 */
namespace TelraRio.Weapon
{
    public enum WeaponType
    {
        Ranged,
        Grenade,
        Melee
    }
}
