/*
 * Counts this client's frags through a callback registered with RoundRewardManager in the
 * constructor, and turns the count into experience when the reward is requested.
 */
using System;

namespace Network.RoundReward
{
    public class FragsHandler : RewardHandler
    {
        private int fragCount;

        public FragsHandler(ClientId client, RewardSettings settings) : base(client, settings)
        {
            rewardType = RewardType.Frags;
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.Frag, RegisterFrag);
        }

        private void RegisterFrag()
        {
            fragCount++;
        }

        public override Reward GetReward()
        {
            // Experience is frags times fragPrice, e.g. 4 frags at a price of 25 give 100.
            var reward = new Reward(client, rewardType) {Exp = fragCount*settings.FragSettings.fragPrice};
            reward.Description = fragCount + " Kills";
            return reward;
        }
    }

    [Serializable]
    public class FragsHandlerSettings
    {
        public int fragPrice;
    }

}
