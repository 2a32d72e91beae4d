/*
 * Counts pickups for one client through a RoundRewardManager callback and pays money per pickup.
 * The description is a fixed text, not the count.
 */
using System;

namespace Network.RoundReward
{
    public class PickUpHandler : RewardHandler
    {
        private int pickUpCount;

        public PickUpHandler(ClientId client, RewardSettings settings) : base(client, settings)
        {
            rewardType = RewardType.PickUp;
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.PickUp, RegisterPickUp);
        }

        private void RegisterPickUp()
        {
            pickUpCount++;
        }

        public override Reward GetReward()
        {
            // For example, 7 pickups at a PickUpPrice of 15 give 105 money.
            var reward = new Reward(client, rewardType) {Money = pickUpCount*settings.PickUpHandlerSettings.PickUpPrice};
            reward.Description = "Raised per round";
            return reward;
        }
    }

    [Serializable]
    public class PickUpHandlerSettings
    {
        public int PickUpPrice;
    }
}
