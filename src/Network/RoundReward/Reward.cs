/*
 * One player's reward from a single source: base money and experience, extra amounts from
 * boosters, and a list of item type ids. ApplyBoosters must run before the totals or the booster
 * message are read, because the booster fields stay zero until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Network.DataServer;
using UnityEngine;

namespace Network.RoundReward
{
    public class Reward
    {
        public readonly RewardType RType;

        public int Money;
        public int Exp;
        public int BoosterMoney;
        public int BoosterExp;
		public readonly ClientId Client;
        public List<Int32> CaseList = new List<Int32>();
        public String Description;
        public Reward(ClientId client, RewardType rType)
        {                
            Client = client;
            RType = rType;
        }

        public int TotalMoney {get { return Money + BoosterMoney;} }
        public int TotalExp   {get { return Exp   + BoosterExp;} }

        /// <summary>
        /// Boosters only ever add. With Money 100 and moneyMult 1.5 the extra is 50, so TotalMoney
        /// is 150. A multiplier below 1 gives a negative product, which is clamped to 0.
        /// </summary>
        public void ApplyBoosters (float expMult, float moneyMult)
        {
            BoosterMoney = Mathf.Clamp((int) (Money * (moneyMult - 1)), 0, int.MaxValue);
            BoosterExp   = Mathf.Clamp((int) (Exp   * (expMult   - 1)), 0, int.MaxValue);
        }
        public RewardMessage GetRewardMessage()
        {
            // Duplicate ids in CaseList collapse into one entry with a count, so [5, 5, 7] becomes
            // type 5 twice and type 7 once.
            var stuffs = new Dictionary<Int32, RewardMessageStuff>();
            foreach (var caseId in CaseList)
            {
                RewardMessageStuff caseItem;
                if (stuffs.TryGetValue(caseId, out caseItem))
                {
                    caseItem.count++;
                }
                else
                {
                    stuffs.Add(caseId, new RewardMessageStuff(){ typeId = caseId, count = 1});
                }
            }

            var result = new RewardMessage();
	        result.exp = Exp;
            result.money = Money;
            result.rewardType = RType;
            result.stuffs = stuffs.Values.ToArray();
            result.description = Description;
            return result;
        }

        public RewardMessage GetBoosterMessage()
        {
            var result = new RewardMessage();
            result.exp = BoosterExp;
            result.money = BoosterMoney;
            return result;
        }

    }
}
