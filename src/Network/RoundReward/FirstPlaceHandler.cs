/*
 * Builds the first-place reward for one client at round end. The description is always set, but
 * the case item, experience and money from FirstPlaceSettings are added only when
 * StatisticsManager reports this client in first place.
 */
using System;

namespace Network.RoundReward
{
    public class FirstPlaceHandler : RewardHandler
    {

        public FirstPlaceHandler(ClientId client, RewardSettings settings)
            : base(client, settings)
        {
            rewardType = RewardType.FirstPlace;
        }

        public override Reward GetReward()
        {
            var reward = new Reward(client, rewardType) {Description = "You take the first place!"};

            // Otherwise the reward keeps only its description and whatever Reward sets by default.
            if (Assets.Network.StatisticsManager.Instance.IsOnFirstPlace(client))
            {
                reward.CaseList.Add(settings.FirstPlaceSettings.RewardItemId.Id);
                reward.Exp = settings.FirstPlaceSettings.FirstPlaceExp;
                reward.Money = settings.FirstPlaceSettings.FirstPlaceMoney;
            }

            return reward;
        }
    }

    [Serializable]
    public class FirstPlaceHandlerSettings
    {
        public int FirstPlaceMoney;
        public int FirstPlaceExp;
        public StuffItemId RewardItemId;
    }

}
