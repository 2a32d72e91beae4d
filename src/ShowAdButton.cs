using System;
using UnityEngine;

/// <summary>
/// A store item that offers a rewarded ad for the reward AdRewardId.
/// </summary>
public class ShowAdButton : MonoBehaviour
{
    public int AdRewardId = 1;

    private AdRewarder adRewarder;

    private AdRewarder Rewarder
    {
        get { return adRewarder ?? (adRewarder = new AdRewarder { CurrentRewardId = AdRewardId }); }
    }

    public bool IsReady()
    {
        return Rewarder.IsReady && AdsManager.IsRewardReady();
    }

    public void ShowAd(Action<bool> postUpdateAction)
    {
        Rewarder.ShowAd(postUpdateAction);
    }
}
