/*
 * Counts grenade kills for one client through a RoundRewardManager callback set up in the
 * constructor, and pays them out as money rather than experience.
 */
using System;


namespace Network.RoundReward
{
    public class GrenadeHandler : RewardHandler
    {
        private int grenadeKillCount;

        public GrenadeHandler(ClientId client, RewardSettings settings) : base(client, settings)
        {
            rewardType = RewardType.GrenedeKills;
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.GrenadeKill, RegisterGrenadeKill);
        }

        private void RegisterGrenadeKill()
        {
            grenadeKillCount++;
        }

        public override Reward GetReward()
        {
            // Money is the count times GrenadeKillPrice, so 3 grenade kills at 20 give 60. With no
            // kills, both the money and the count in the description are 0.
            var reward = new Reward(client, rewardType)
            {
                Money = grenadeKillCount*settings.GrenadeKillSettings.GrenadeKillPrice,
                Description = grenadeKillCount + " Grenade Kills"
            };
            return reward;
        }
    }

    [Serializable]
    public class GrenadeHandlerSettings
    {
        public int GrenadeKillPrice;
    }
}
