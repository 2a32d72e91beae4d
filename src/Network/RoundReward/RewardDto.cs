/*
 * Data-server payload that merges all of one player's rewards into a single add operation: summed
 * money and experience including booster extras, and per-type item counts.
 */
using System;
using System.Collections.Generic;
using Assets.Network.DataServer;

namespace Network.RoundReward
{
    [Serializable]
    public class RewardDto
    {
        public String userId;
        public Int32 money;
        public Int32 exp;
        public String operation = "add";
        public List<StuffDto> stuffs = new List<StuffDto>();

        public RewardDto(String userId, List<Reward> rewards)
        {
            this.userId = userId;
            // Counts are merged across rewards, so case lists [5, 5] and [5, 7] give type 5 three
            // times and type 7 once.
            var stuffsMap = new Dictionary<Int32, StuffDto>();
            foreach(var reward in rewards)
            {
                money += reward.TotalMoney;
                exp   += reward.TotalExp;
                foreach (var caseId in reward.CaseList)
                {
                    StuffDto caseItem;
                    if (stuffsMap.TryGetValue(caseId, out caseItem))
                    {
                        caseItem.count++;
                    }
                    else
                    {
                        stuffsMap.Add(caseId, new StuffDto(){ typeId = caseId, count = 1});
                    }
                }
            }

            stuffs.AddRange(stuffsMap.Values);
        }

        public Boolean IsEmpty()
        {
            // A player who earned nothing is left out of both data-server uploads.
            return money <= 0 && exp <= 0 && (stuffs == null || stuffs.Count <= 0);
        }
    }
}
