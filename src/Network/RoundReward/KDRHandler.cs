/*
 * Tracks frags and deaths for one client through two RoundRewardManager callbacks. At round end it
 * turns the kill/death ratio into money by the linear formula in KDRHandlerSettings, and adds a
 * case item when the ratio is high enough.
 */
using System;


namespace Network.RoundReward
{
    public class KDRHandler : RewardHandler
    {
        private int fragCount;
        private int deathCount;

        public KDRHandler(ClientId client, RewardSettings settings) : base(client, settings)
        {
            rewardType = RewardType.Kdr;
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.Frag, RegisterFrag);
            RoundRewardManager.Instance.RegisterAction(client, RewardEvent.Death, RegisterDeath);
        }

        private void RegisterFrag()
        {
            fragCount++;
        }

        private void RegisterDeath()
        {
            deathCount++;
        }

        public override Reward GetReward()
        {
            var reward = new Reward(client, rewardType);
            // With no frags, the reward is returned without money, description or case, whatever
            // the death count.
            if (fragCount > 0)
            {
                // Zero deaths count as one, so 3 frags and 0 deaths give a ratio of 3. With 6
                // frags, 2 deaths, KdrK 10 and KdrB 5, the money is (int)(10*3+5) = 35.
                var kdr = (float)fragCount / (deathCount > 0 ? deathCount : 1);
                reward.Money = (int)(settings.KdrSettings.KdrK * kdr + settings.KdrSettings.KdrB);
                reward.Description = fragCount + " / " + deathCount;
                if (kdr > settings.KdrSettings.KdrCaseTreshold)
                {
                    reward.CaseList.Add(settings.KdrSettings.RewardItemId.Id);
                }
            }
            return reward;
        }
    }

    [Serializable]
    public class KDRHandlerSettings
    {
        [Separator("Kx + B = money; where x = Kdr")]
        public int KdrK;
        public int KdrB;
        public int KdrCaseTreshold;

        public StuffItemId RewardItemId;
    }
}
