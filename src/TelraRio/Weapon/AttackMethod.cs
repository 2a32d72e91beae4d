/*
 * Lists the ways an attack is aimed; WeaponController's Attack records AttackByDirection.
 */
namespace TelraRio.Weapon
{
    public enum AttackMethod
    {
        Attack,
        AttackByDirection,
        AttackEntity
    }
}
