/*
 * Tallies headshots for one client through a callback registered with RoundRewardManager, and
 * converts the tally into experience when GetReward is called.
 */
using System;

namespace Network.RoundReward
{
    public class HeadshotsHandler : RewardHandler
    {
        private int headshotCount;

        public HeadshotsHandler(ClientId client, RewardSettings settings) : base(client, settings)
        {
            rewardType = RewardType.Headshots;
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.Headshot, RegisterHeadshot);
        }

        private void RegisterHeadshot()
        {
            headshotCount++;
        }

        public override Reward GetReward()
        {
            // Experience is headshots times HeadshotPrice, e.g. 5 headshots at 10 give 50. The
            // count also goes into the description.
            var reward = new Reward(client, rewardType) {Exp = headshotCount*settings.HeadshotSettings.HeadshotPrice};
            reward.Description = headshotCount + " Headshots";
            return reward;
        }
    }

    [Serializable]
    public class HeadshotHandlerSettings
    {
        public int HeadshotPrice;
    }
}
