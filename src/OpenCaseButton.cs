/*
 * Drives a button that opens the player's first case or money item or, when there are none, plays
 * a rewarded ad through an AdRewarder built in Start. UpdateDisplay runs on each subscribed
 * player-data update and shows either the summed count of cases and money or the watch-ads image.
 * EnableDisableButton is rerun after display changes, clicks and ad callbacks, and periodically
 * through FixedUpdate. It shows the button when items exist or when both AdsManager and the
 * rewarder are ready. OnDestroy drops the subscription.
 */
using Assets.Network.DataServer;
using TelraRio.GlobalComponent;
using UnityEngine;
using UnityEngine.UI;

public class OpenCaseButton : MonoBehaviour
{
    /// <summary>
    /// Given to SlowUpdateProc with EnableDisableButton, so the button state is rechecked on that
    /// schedule even without events.
    /// </summary>
    private const float SlowUpdateRate = 3f; // rate in seconds

    public Image WatchAdsImage;
    public Text CaseCountLable;
    public Transform CaseButton;
    public Transform CaseCountPlace;

    private AdRewarder adRewarder;
    public int AdRewardId = 1;

    SlowUpdateProc slowUpdateProc;

    private void Start()
    {
        adRewarder = new AdRewarder() { CurrentRewardId = AdRewardId };
        NetworkStoreManager.Instance.SubscribeToUpdatePlayerData(UpdateDisplay);
        // Called once directly so the display is correct before any update arrives. The argument
        // is not used.
        UpdateDisplay(null);
        slowUpdateProc = new SlowUpdateProc(EnableDisableButton, SlowUpdateRate);
    }

    public void UpdateDisplay(PlayerData infoResponse)
    {
        if (null == Stuff.Singletone)
            return;

        CaseStuffItem[] cases = Stuff.Singletone.LockalStuffOnClient.CaseStuffItems;
        MoneyStuffItem[] moneys = Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems;

        // Cases and money are summed together. For example, case counts 1 and 3 plus a money count
        // of 2 show 6.
        if (cases.Length > 0 || moneys.Length > 0)
        {
            int count = 0;
            foreach (var _case in cases)
                count += _case.Count;

            foreach (var money in moneys)
                count += money.Count;

            WatchAdsImage.gameObject.SetActive(false);
            CaseCountPlace.gameObject.SetActive(true);
            CaseCountLable.text = count.ToString();
        }
        else
        {
            CaseCountPlace.gameObject.SetActive(false);
            WatchAdsImage.gameObject.SetActive(true);
        }

        EnableDisableButton();
    }

    public void OnClick()
    {
        if (null == Stuff.Singletone)
            return;

        CaseStuffItem[] cases = Stuff.Singletone.LockalStuffOnClient.CaseStuffItems;
        MoneyStuffItem[] moneys = Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems;

        // Cases take precedence over money, and only the first item of a list is opened. The ad is
        // the fallback when both lists are empty.
        if (cases.Length > 0)
            UINetworkStoreManager.Singletone.CasePanelSetups.Open(cases[0].Id);
        else if (moneys.Length > 0)
            UINetworkStoreManager.Singletone.CasePanelSetups.Open(moneys[0].Id);
        else
            ShowAds();

        EnableDisableButton();
    }

    private void FixedUpdate()
    {
        slowUpdateProc.ProceedOnFixedUpdate();
    }

    private void EnableDisableButton()
    {
        // The slow update and a click can come before Stuff exists, as update events can.
        if (null == Stuff.Singletone)
            return;

        CaseStuffItem[] cases = Stuff.Singletone.LockalStuffOnClient.CaseStuffItems;
        MoneyStuffItem[] moneys = Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems;

        bool doesExistCaseOrMoney = cases.Length > 0 || moneys.Length > 0;

        if (null != CaseButton)
            CaseButton.gameObject.SetActive(AdsManager.IsRewardReady() && adRewarder.IsReady ? true : doesExistCaseOrMoney);
    }

    private void ShowAds()
    {
        UINetworkStoreManager.Singletone.WaitPanel.gameObject.SetActive(true);
        // The result flag is ignored: the wait panel closes and the button is rechecked whether or
        // not a reward came. The UI work is handed to MainThreadExecuter.Run.
        adRewarder.ShowAd((b) => {
            MainThreadExecuter.Instance.Run(() =>
            {
                UINetworkStoreManager.Singletone.WaitPanel.gameObject.SetActive(false);
                EnableDisableButton();
            });
        });
    }

    private void OnDestroy()
    {
        // The store manager may already be gone during teardown, hence the check.
        if (null != NetworkStoreManager.Instance)
            NetworkStoreManager.Instance.UnsubscribeToUpdatePlayerData(UpdateDisplay);
    }
}
