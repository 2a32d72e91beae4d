/*
 * Movement input kinds, from None at zero up to Ragdoll at five.
 */
namespace TelraRio.Character
{
    public enum AvatarMovingInput
    {
        None,
        Walk,
        Sprint,
        Jump,
        ShootRope,
        Ragdoll
    }
}
