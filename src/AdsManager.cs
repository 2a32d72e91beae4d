/*
 * Wraps the Advertisement API with a static readiness check and a static show for the rewarded
 * placement, plus a per-instance show or hide of the banner placement.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;

/// <summary>
/// Shows rewarded ads and the banner through the ad network.
/// </summary>
public class AdsManager : MonoBehaviour
{
    private const string RewardedPlacement = "rewardedVideo";
    private const string BannerPlacement = "banner";

    public static bool IsRewardReady()
    {
        return Advertisement.IsReady(RewardedPlacement);
    }

    public static void ShowRewardAd(Action<AdsResult> callback)
    {
        // The result callback maps Finished and Skipped to the matching AdsResult and every other
        // ShowResult to Failed, so the caller sees only these three outcomes.
        Advertisement.Show(RewardedPlacement, new ShowOptions
        {
            resultCallback = result => callback(result == ShowResult.Finished ? AdsResult.Finished
                : result == ShowResult.Skipped ? AdsResult.Skipped : AdsResult.Failed)
        });
    }

    public void ToggleBanner(bool show)
    {
        if (show)
            Advertisement.Banner.Show(BannerPlacement);
        else
            Advertisement.Banner.Hide();
    }
}
