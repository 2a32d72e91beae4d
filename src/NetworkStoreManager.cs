using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Network.DataServer;
using Network;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

/// <summary>
/// The local player's account in the store: money, experience and level, owned items, buying,
/// opening and rewards, through the data server. Requests run on the worker thread; the
/// callbacks of BuyItem, UpdatePlayerData and GetRewardAndShowRewardPanel run on the main
/// thread, OpenItem's on the worker.
/// </summary>
public class NetworkStoreManager : MonoBehaviour
{
    private static NetworkStoreManager instance;

    public static NetworkStoreManager Instance
    {
        get
        {
            if (!instance)
                instance = FindObjectOfType<NetworkStoreManager>();
            return instance;
        }
    }

    #region Inspector

    // Experience at which each level starts; level 1 starts at the first entry.
    public int[] LevelsXp = { 0, 100, 300, 600, 1000, 1500, 2100, 2800, 3600, 4500 };

    public GameObject RewardPanel;
    public Transform RewardItemPlace;
    public UIRewardItem RewardItemPrefab;

    #endregion

    public int Money { get; private set; }

    public int AccountXp { get; private set; }

    private event Action<PlayerData> onUpdatePlayerData;

    private InAppData[] inApps = new InAppData[0];

    #region Monobehaviour methods

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (DataServerManager.DataSereverConnected)
            OnDataServerConnected();
        ConnectManager.Instance.OnDataServerConnected += OnDataServerConnected;
    }

    private void OnDestroy()
    {
        if (ConnectManager.Instance)
            ConnectManager.Instance.OnDataServerConnected -= OnDataServerConnected;
    }

    #endregion

    #region Player data

    public void SubscribeToUpdatePlayerData(Action<PlayerData> action)
    {
        onUpdatePlayerData += action;
    }

    public void UnsubscribeToUpdatePlayerData(Action<PlayerData> action)
    {
        onUpdatePlayerData -= action;
    }

    public void UpdatePlayerData(Action callback)
    {
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.GetPlayerInfo(response =>
            MainThreadExecuter.Instance.Run(() =>
            {
                if (response.IsOk)
                    SetPlayerData(response.data);
                if (callback != null)
                    callback();
            })));
    }

    /// <summary>
    /// Loads the catalogue, the in-app products and the player after each data-server login.
    /// The game server has no account of its own.
    /// </summary>
    private void OnDataServerConnected()
    {
        if (ConnectManager.Instance.IsServer)
            return;

        ExternalThreadExecuter.Instance.Run(() => DataServerManager.GetAllStuffs(response =>
            MainThreadExecuter.Instance.Run(() =>
            {
                if (response.IsOk && response.data != null)
                    Stuff.Singletone.SetCatalogue(response.data);
            })));
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.InAppGetAll(response =>
            MainThreadExecuter.Instance.Run(() => inApps = response.data ?? new InAppData[0])));
        UpdatePlayerData(null);
    }

    /// <summary>
    /// Round rewards waiting in the player's messages are shown once and then deleted; a scene
    /// without a reward panel leaves them for the menu's.
    /// </summary>
    private void SetPlayerData(PlayerData data)
    {
        Money = data.money;
        AccountXp = data.exp;
        Stuff.Singletone.SetLocalPlayerItems(data.stuffs);
        if (RewardPanel && data.deserializeMessages != null && data.deserializeMessages.Count > 0)
        {
            ShowRewardPanel(data.deserializeMessages);
            ExternalThreadExecuter.Instance.Run(() => DataServerManager.DeleteAllMessages(null));
        }
        if (onUpdatePlayerData != null)
            onUpdatePlayerData(data);
        UINetworkStoreManager.UpdateLevelAndMoneyDisplays();
    }

    #endregion

    #region Levels

    public int GetLevelValue(int exp)
    {
        return Math.Max(1, LevelsXp.Count(levelXp => levelXp <= exp));
    }

    /// <summary>
    /// Progress through the current level (0..1), with the experience gained in it, the
    /// experience the level spans, and the level. At the last level the progress is 1.
    /// </summary>
    public float GetNormalizeXpToNextLevel(ref int nextLevelXp, ref int currentXp, ref int currentLevel)
    {
        currentLevel = GetLevelValue(AccountXp);
        currentXp = AccountXp - LevelsXp[currentLevel - 1];
        if (currentLevel >= LevelsXp.Length)
        {
            nextLevelXp = currentXp;
            return 1f;
        }
        nextLevelXp = LevelsXp[currentLevel] - LevelsXp[currentLevel - 1];
        return (float)currentXp / nextLevelXp;
    }

    #endregion

    #region Store

    public bool ItemIsAvailable(StuffItemBase item)
    {
        return item.MainInfo.available && item.MainInfo.exp <= AccountXp;
    }

    /// <summary>
    /// Re-checks the store's buy buttons and money against the current balance.
    /// </summary>
    public void CheckEnoughMoney()
    {
        if (UINetworkStoreManager.Singletone)
            UINetworkStoreManager.Singletone.UpdateUI();
    }

    /// <summary>
    /// Buys with in-game money, or as an in-app product (the one whose items include this id).
    /// With updatePlayerData the player is reloaded before done(true).
    /// </summary>
    public void BuyItem(int id, bool isInApp, Action<bool> done, bool updatePlayerData, int count)
    {
        Action<bool> finish = ok =>
        {
            if (ok && updatePlayerData)
                UpdatePlayerData(() => done(true));
            else
                done(ok);
        };

        if (!isInApp)
        {
            ExternalThreadExecuter.Instance.Run(() => DataServerManager.StuffBuy(id, count, response =>
                MainThreadExecuter.Instance.Run(() => finish(response.IsOk))));
            return;
        }

        var inApp = inApps.FirstOrDefault(product => product.stuffs != null && product.stuffs.Any(stuff => stuff.typeId == id));
        if (inApp == null)
        {
            done(false);
            return;
        }
        IAPController.Buy(inApp.id, item =>
        {
            if (item == null)
            {
                done(false);
                return;
            }
            inApp.IAPItem = item;
            ExternalThreadExecuter.Instance.Run(() => DataServerManager.InAppRegister(item.Receipt, response =>
                MainThreadExecuter.Instance.Run(() => finish(response.IsOk))));
        });
    }

    public void OpenItem(int id, Action<OpenCaseResponse> callback)
    {
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.OpenCase(id, callback));
    }

    #endregion

    #region Rewards

    /// <summary>
    /// Claims a timed or ad reward; on success shows it, reloads the player and reports true.
    /// </summary>
    public void GetRewardAndShowRewardPanel(int rewardId, Action<TimedRewardData> onReward, Action<bool> postUpdate, bool fromAd)
    {
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.GetTimedReward(rewardId, response =>
            MainThreadExecuter.Instance.Run(() =>
            {
                if (!response.IsOk || response.data == null)
                {
                    if (postUpdate != null)
                        postUpdate(false);
                    return;
                }
                if (onReward != null)
                    onReward(response.data);
                var data = response.data;
                ShowRewardPanel(new List<RewardMessage>
                {
                    new RewardMessage
                    {
                        money = data.money,
                        exp = data.exp,
                        description = data.name,
                        stuffs = (data.stuffs ?? new TimedRewardStuff[0])
                            .Select(stuff => new RewardMessageStuff { typeId = stuff.typeId, count = stuff.count }).ToArray()
                    }
                });
                UpdatePlayerData(() =>
                {
                    if (postUpdate != null)
                        postUpdate(true);
                });
            })));
    }

    /// <summary>
    /// One row for each message's money and experience, and one for each item the store knows.
    /// </summary>
    private void ShowRewardPanel(List<RewardMessage> messages)
    {
        if (!RewardPanel)
            return;
        for (int i = RewardItemPlace.childCount - 1; i >= 0; i--)
            Destroy(RewardItemPlace.GetChild(i).gameObject);

        foreach (var message in messages)
        {
            if (message.money > 0 || message.exp > 0)
                CreateRewardItem().UpdateDisplay(message.money, message.exp, null, message.description, string.Empty);
            foreach (var stuff in message.stuffs ?? new RewardMessageStuff[0])
            {
                var item = Stuff.Singletone.AllStuff.GetItemById(stuff.typeId);
                if (item != null)
                    CreateRewardItem().UpdateDisplay(stuff, null, item.MainInfo.name, message.description);
            }
        }
        RewardPanel.SetActive(true);
    }

    private UIRewardItem CreateRewardItem()
    {
        var item = Instantiate(RewardItemPrefab);
        item.transform.SetParent(RewardItemPlace, false);
        return item;
    }

    #endregion
}
