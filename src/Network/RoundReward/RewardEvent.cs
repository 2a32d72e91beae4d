/*
 * Enumerates the kinds of round event used by the RoundReward code.
 */
namespace Network.RoundReward
{
    public enum RewardEvent
    {
        Frag,
        Death,
        Headshot,
        GrenadeKill,
        PickUp
    }
}
