/*
 * Attack input kinds, from None at zero up to Grenade at three.
 */
namespace TelraRio.Character
{
    public enum AvatarAttackInput
    {
        None,
        Aim,
        Attack,
        Grenade
    }
}
