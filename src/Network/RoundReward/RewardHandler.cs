/*
 * Base for the per-client round reward handlers: it keeps the client and the shared settings,
 * while each subclass sets rewardType and builds its own Reward.
 */
namespace Network.RoundReward
{
    public abstract class RewardHandler
    {
        public RewardType rewardType;
        protected readonly RewardSettings settings;
        protected readonly ClientId client;

        protected RewardHandler(ClientId client, RewardSettings settings)
        {
            this.client = client;
            this.settings = settings;
        }

        public abstract Reward GetReward();
    }
}
