/*
 * Network state entity with an AbilityList value, a float time and an IsUse flag.
 */
using TelraRio.Character;
using TelraRio.Network;

public class AbilityState : NStateEntity
{
    public float AbilityNormolizedTime;
    public AbilityList AbilityName;
    public bool IsUse;
}
