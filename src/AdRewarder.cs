/*
 * Gates a rewarded ad behind a cooldown and, when the ad finishes, asks the store manager to grant
 * CurrentRewardId and show its reward panel. ShowAd checks IsReady, keeps the caller's callback
 * and hands GetReward to AdsManager. GetReward reports false for any result other than Finished.
 * On success the reward callback is chained with UpdateTimer, which sets the cooldown from the
 * returned period and restarts it from Time.time.
 */
using Assets.Network.DataServer;
using TelraRio.GlobalComponent;
using System;

public class AdRewarder
{

    public int CurrentRewardId;
    private float period;
    private float lastTime;

    private Action<bool> postUpdateCallback;
    private Action<TimedRewardData> callback;

    private void GetReward(AdsResult adsResult)
    {
        if (adsResult != AdsResult.Finished)
        {
            postUpdateCallback?.Invoke(false);
            return;
        }
        // Delegate + joins the stored callback, which may be null, with UpdateTimer, so the
        // cooldown is reset whenever the store manager invokes the combined delegate.
        NetworkStoreManager.Instance.GetRewardAndShowRewardPanel(CurrentRewardId, callback + new Action<TimedRewardData>(UpdateTimer), postUpdateCallback, true);

    }

    #region public

    public float Period { get { return period; } }

    public float LastTime { get { return lastTime; } }

    public bool IsReady
    {
        get
        {
            // Strictly greater: with period 30 and lastTime 100 the rewarder is ready only once
            // Time.time passes 130. With both at 0 it is ready right after the game starts.
            return UnityEngine.Time.time - lastTime > Period;
        }
    }

    public void ShowAd(Action<bool> postUpdateAction)
    {
        if (!IsReady)
        {
            postUpdateAction?.Invoke(false);
            return;
        }
        postUpdateCallback = postUpdateAction;
        AdsManager.ShowRewardAd(GetReward);
    }

    public void ShowAd()
    {
        if (!IsReady)
            return;

        // An earlier request's postUpdateCallback is not told of this ad.
        postUpdateCallback = null;
        AdsManager.ShowRewardAd(GetReward);
        callback = null;
    }

    #endregion

    private void UpdateTimer(TimedRewardData rewardData)
    {
        // The period arrives in milliseconds and is kept in seconds to match Time.time.
        period = Utils.MillisecondsToSecond(rewardData.Period);
        lastTime = UnityEngine.Time.time;
    }
}
