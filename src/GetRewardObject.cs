/*
 * Asset that grants one reward id through the network store, gated by a local record in
 * StatsProfile.RewardInfos. IsAvailable decides by rewardType whether the id has a record and, for
 * timed rewards, whether its EndTime has passed. GetReward asks the store manager and passes
 * OnRewardAction, which writes a record ending Period milliseconds from now. As a result, a Once
 * reward closes after its first recorded grant, and a Timed one reopens when its EndTime passes.
 */
using Assets.Network.DataServer;
using TelraRio.Character.Stats;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
[CreateAssetMenu(fileName = "RewardSettingsAsset", menuName = "Reward/GetRewardObject", order = 1)]
public class GetRewardObject :ScriptableObject
{


    #region private

    /// <summary>
    /// None: never available. Once: until claimed. Timed: once the stored end time has passed.
    /// </summary>
    public enum RewardType { None, Once, Timed };
    [SerializeField]
    private int RewardId;
    [SerializeField]
    private RewardType rewardType;

    #endregion

    #region public
    public void GetReward()
    {
        if (!IsAvailable())
            return;
        NetworkStoreManager.Instance.GetRewardAndShowRewardPanel(RewardId, OnRewardAction, null, false);
    }

    public bool IsAvailable()
    {
        Dictionary<int, StatsProfile.RewardInfo> rewardInfos = StatsProfile.RewardInfos;
        switch (rewardType)
        {
            case RewardType.None:
                return false;
            case RewardType.Once:
                return !rewardInfos.ContainsKey(RewardId);
            case RewardType.Timed:
                // A missing record means the reward was never granted. For example, EndTime 12:00
                // checked at 12:01 is available again.
                return (
                         !rewardInfos.ContainsKey(RewardId)
                         || (rewardInfos.ContainsKey(RewardId)
                             && rewardInfos[RewardId].EndTime <= DateTime.Now)
                       );
        }
        return false;
    }

    private void OnRewardAction(TimedRewardData data)
    {
        // With null data no record is written, so availability stays as it was.
        if (data == null)
            return;

        Dictionary<int, StatsProfile.RewardInfo> rewardInfos = StatsProfile.RewardInfos;
        if (!rewardInfos.ContainsKey(RewardId))
            rewardInfos.Add(RewardId, new StatsProfile.RewardInfo());

        // The record is replaced outright. EndTime uses local DateTime.Now, as IsAvailable does. A
        // Period of 3600000 gives an EndTime one hour ahead.
        rewardInfos[RewardId] = new StatsProfile.RewardInfo() { Id = RewardId, EndTime = DateTime.Now.AddMilliseconds(data.Period), RewardType = this.rewardType };
    }
    #endregion
}
