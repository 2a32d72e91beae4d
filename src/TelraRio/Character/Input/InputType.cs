/*
 * Names the controls the input manager can be asked for.
 */
namespace TelraRio.Character.Input
{
    public enum InputType
    {
        Move,
        Crouch,
        Sprint,
        Walk,
        Reset,
        Jump,
        ShootRope,
        Aim,
        DoAbility,
        Recharge,
        Grenade
    }
}
