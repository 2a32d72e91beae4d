/*
 * Ability kinds; each value equals its zero-based position in the list.
 */
namespace TelraRio.Character
{
    public enum AbilityList
    {
        AreaDamage,
        Shield,
        AreaDamegePerTime,
        Turret,
        SelfDestruction
    }
}
