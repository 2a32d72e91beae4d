/*
 * Enumerates the ranged weapon kinds: a pistol and a taser.
 */
namespace TelraRio.Weapon
{
    public enum RangedWeaponType
    {
        Pistol,
        Taser
    }
}
