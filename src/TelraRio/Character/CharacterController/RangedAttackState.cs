/*
 * Names the ranged attack states a character can be in.
 */
namespace TelraRio.Character.CharacterController
{
    public enum RangedAttackState
    {
        NoState,
        HardRangedFireAndReload
    }
}
