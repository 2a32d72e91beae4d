/*
 * Serializable data-server payloads: per-type item counts to add, and a per-user message text.
 */
using System;

namespace Network.RoundReward
{
    [Serializable]
    public class StuffDto
    {
        public Int32 typeId;
        public Int32 count;
        public String operation = "add";
    }

    [Serializable]
    public class RewardMessageDto
    {
        public String userId;        
        public String message;
    }
}
