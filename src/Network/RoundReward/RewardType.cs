namespace Network.RoundReward
{
    /// <summary>
    /// Sent as a number in reward messages, so the order is part of the wire format.
    /// </summary>
    public enum RewardType
    {
        Frags,
        Kdr,
        Headshots,
        GrenedeKills,
        FirstPlace,
        PickUp,
        Booster
    }
}
