/*
 * Drives the Menu scene as a user would. Each test builds a fresh world against the backend
 * fixture, clicks objects by hierarchy path through the engine loop's click command, steps frames
 * until a condition holds, and reads results from UI Text components and NetworkStoreManager.
 * Backend data is changed directly with server-style HTTP posts, then pulled into the client with
 * UpdatePlayerData. Static state such as StatsProfile.RewardInfos outlives a test, so the tests
 * that use it clear it first.
 */
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using Assets.Network.DataServer;
using Purchasing;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The store's tests in the Menu scene, clicked as a user would, against the backend stand-in.
[Collection("Backend")]
public class StoreTests
{
    private static NetworkStoreManager Store => NetworkStoreManager.Instance;

    // The money and level displays show the player the data server holds; subscribers get each update.
    [Fact]
    public void MenuShowsMoneyAndLevelFromTheDataServer()
    {
        StartStore();
        // Money is shown with a space between thousands, so 1000 reads "1 000".
        Assert.Equal("1 000", Text("Canvas/Money"));
        Assert.Equal("1", Text("Canvas/Level/Level"));
        // Zero experience out of the 100 that level 2 needs, as the level test below shows.
        Assert.Equal("0 / 100", Text("Canvas/Level/XpText"));
        PlayerData update = null;
        Store.SubscribeToUpdatePlayerData(data => update = data);
        // No callback is passed here, so the update can only reach this test through the
        // subscriber.
        Store.UpdatePlayerData(null);
        Assert.True(BackendFixture.StepUntil(() => update != null));
        Assert.Equal(1000, update.money);
        BackendFixture.Settle();
    }

    [Fact]
    public void LevelFollowsExperience()
    {
        // Only the store's level arithmetic is used, so no working data server is needed.
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        var store = new GameObject("Store").AddComponent<NetworkStoreManager>();
        // Traced: 99 experience is still level 1 and 100 reaches level 2. Both 4500 and 90000 give
        // 10, so the level no longer rises between those two points.
        Assert.Equal(new[] { 1, 1, 2, 3, 10, 10 }, new[] { 0, 99, 100, 300, 4500, 90000 }.Select(store.GetLevelValue));
        // AccountXp is set through reflection rather than through its public surface.
        typeof(NetworkStoreManager).GetProperty("AccountXp").SetValue(store, 150);
        int next = 0, current = 0, level = 0;
        // With 150 experience, level 2 spans 100 up to 300 (the level for 300 is 3). So next is
        // the span of 200, current is 150 - 100 = 50, and the ratio is 50 / 200 = 0.25.
        Assert.Equal(0.25f, store.GetNormalizeXpToNextLevel(ref next, ref current, ref level));
        Assert.Equal(new[] { 200, 50, 2 }, new[] { next, current, level });
    }

    // A case bought in the store is opened at once; the open panel lists the drop, the won boost gets a store
    // cursor, and the boost counts down.
    [Fact]
    public void CaseBoughtInTheStoreIsOpenedAndItsBoostCountsDown()
    {
        StartStore();
        // Each path is clicked with a frame step between clicks, so the Case tab exists before
        // Next is clicked inside it.
        Click("Canvas/DefaultPanel/Store", "Canvas/Store/View/Tabs/Case", "Canvas/Store/View/Case/Next");
        Assert.Equal("BOOST CASE", Text("Canvas/Store/View/Case/Scroll/Content/Case(Clone)/Lable"));
        Click("Canvas/Store/View/Buy");
        Assert.True(BackendFixture.StepUntil(() => Find("Canvas/Store/OpenCasePanel") != null));
        // The case took 200 of the starting 1000.
        Assert.Equal(800, Store.Money);
        // Single also proves that exactly one boost was granted.
        var boost = Stuff.Singletone.LockalStuffOnClient.BoostStuffItems.Single();
        Assert.Equal(boost.MainInfo.name.ToUpper(), Text("Canvas/Store/OpenCasePanel/Items/Item(Clone)/Title"));
        Assert.True(NetworkStoreCursorManager.Singletone.ShowedCursors[StufCategory.Boost].ContainsKey(boost.Id));
        long remain = boost.Remain;
        // After 50 ms of real time and one step, Remain must have dropped by at least one but
        // still be above zero.
        Thread.Sleep(50);
        EngineLoop.Step();
        Assert.InRange(boost.Remain, 1, remain - 1);
        BackendFixture.Settle();
    }

    [Fact]
    public void BuyingWithoutEnoughMoneyIsRefused()
    {
        StartStore();
        bool? first = null, second = null;
        // The first purchase spends the whole 1000, which leaves nothing for the second one.
        Store.BuyItem(28, false, ok => first = ok, true, 1);
        Assert.True(BackendFixture.StepUntil(() => first != null));
        Store.BuyItem(21, false, ok => second = ok, true, 1);
        Assert.True(BackendFixture.StepUntil(() => second != null));
        Assert.Equal(new bool?[] { true, false }, new[] { first, second });
        Assert.Equal(0, Store.Money);
        Click("Canvas/DefaultPanel/Store", "Canvas/Store/View/Tabs/Boost");
        EngineLoop.Step();
        // At zero money the boost tab's buy button is disabled.
        Assert.False(Find("Canvas/Store/View/Buy").GetComponent<Button>().interactable);
        BackendFixture.Settle();
    }

    [Fact]
    public void CharacterAboveThePlayersLevelIsLockedThenBoughtAndSelected()
    {
        StartStore();
        Click("Canvas/DefaultPanel/Store", "Canvas/Store/View/Tabs/Character", "Canvas/Store/View/Character/Soldier");
        // The player is level 1 while the Soldier needs level 2, so it is shown as locked and
        // cannot be bought.
        Assert.Equal(new[] { "Not purchased", "Level 2" }, new[] { Text("Canvas/Store/View/Character/State"), Text("Canvas/Store/View/Character/Level") });
        Assert.False(Find("Canvas/Store/View/Buy").GetComponent<Button>().interactable);
        // Adds 100 experience on the data server. That lifts the account to level 2, since the
        // level test shows level 2 at 100.
        Post("http://" + BackendFixture.Host + ":" + BackendFixture.DataPort + "/api/player/updateAll",
            "[{\"userId\":\"" + StatsProfile.StaticLogin.UserId + "\",\"money\":0,\"exp\":100,\"operation\":\"add\",\"stuffs\":[]}]");
        bool updated = false;
        Store.UpdatePlayerData(() => updated = true);
        Assert.True(BackendFixture.StepUntil(() => updated));
        // The Soldier is clicked again so the panel refreshes for the new level before Buy is
        // pressed.
        Click("Canvas/Store/View/Character/Soldier", "Canvas/Store/View/Buy");
        Assert.True(BackendFixture.StepUntil(() => Text("Canvas/Store/View/Character/State") == "Is selected"));
        // Character item 2 is selected, and the purchase took 500 of the 1000.
        Assert.Equal(new[] { 2, 500 }, new[] { StatsProfile.CharacterItemId, Store.Money });
        BackendFixture.Settle();
    }

    // The daily (timed) reward is claimed and shown; round-reward messages are shown once and deleted.
    [Fact]
    public void DailyRewardAndRewardMessagesAreShown()
    {
        // RewardInfos is static, so it is cleared to stop claims from earlier tests making the
        // daily reward unavailable.
        StatsProfile.RewardInfos.Clear();
        StartStore();
        Click("Canvas/DefaultPanel/DailyReward");
        Assert.True(BackendFixture.StepUntil(() => Store.AccountXp == 50));
        Assert.Equal("50", Text("Canvas/RewardPanel/Items/Reward(Clone)/MoneyAndExp/Exp/Text"));
        // The claimed timed reward's end time must lie 80 to 90 seconds ahead.
        Assert.InRange((StatsProfile.RewardInfos[0].EndTime - System.DateTime.Now).TotalSeconds, 80, 90);

        // The reward list is JSON escaped once more, because it travels as the string value of the
        // outer message field.
        string message = "[{\\\"money\\\":70,\\\"exp\\\":5,\\\"rewardType\\\":0,\\\"stuffs\\\":null,\\\"description\\\":\\\"Frags\\\"}]";
        Post("http://" + BackendFixture.Host + ":" + BackendFixture.DataPort + "/api/message/addAll",
            "[{\"userId\":\"" + StatsProfile.StaticLogin.UserId + "\",\"message\":\"" + message + "\"}]");
        bool updated = false;
        Store.UpdatePlayerData(() => updated = true);
        Assert.True(BackendFixture.StepUntil(() => updated));
        Assert.Equal("Frags", Text("Canvas/RewardPanel/Items/Reward(Clone)/Name"));
        GetMessagesResponse left = null;
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.GetAllMessages(response => left = response));
        Assert.True(BackendFixture.StepUntil(() => left != null));
        // The shown message must have been deleted, so either a null or an empty list is accepted.
        Assert.True(left.IsOk && (left.rewardMessages == null || left.rewardMessages.Count == 0));
        BackendFixture.Settle();
    }

    [Fact]
    public void RewardIsAvailableOnceOrAfterItsPeriod()
    {
        StatsProfile.RewardInfos.Clear();
        // Rewards are built with private fields set through the Reward helper, without a scene.
        var once = Reward(7, GetRewardObject.RewardType.Once);
        var timed = Reward(8, GetRewardObject.RewardType.Timed);
        Assert.False(Reward(9, GetRewardObject.RewardType.None).IsAvailable());
        Assert.True(once.IsAvailable() && timed.IsAvailable());
        // A Once reward stays unavailable as soon as an info exists for it, even one whose end
        // time has passed.
        StatsProfile.RewardInfos[7] = new StatsProfile.RewardInfo { Id = 7, EndTime = System.DateTime.Now.AddSeconds(-1) };
        StatsProfile.RewardInfos[8] = new StatsProfile.RewardInfo { Id = 8, EndTime = System.DateTime.Now.AddSeconds(60) };
        Assert.False(once.IsAvailable() || timed.IsAvailable());
        // A Timed reward becomes available again once its end time is in the past.
        StatsProfile.RewardInfos[8].EndTime = System.DateTime.Now.AddSeconds(-1);
        Assert.True(timed.IsAvailable());
        // Cleared again so other tests start with no reward infos.
        StatsProfile.RewardInfos.Clear();
    }

    // An in-app money pack stays unpaid as the billing stand-in answers; a receipt this test pays registers once
    // and the pack is opened.
    [Fact]
    public void InAppPurchaseStaysUnpaidUnlessTheTestPaysIt()
    {
        StartStore();
        Click("Canvas/DefaultPanel/Store", "Canvas/Store/View/Tabs/Money", "Canvas/Store/View/Buy");
        BackendFixture.Settle();
        // Money stays at 1000 and no money item is granted.
        Assert.Equal(1000, Store.Money);
        Assert.Empty(Stuff.Singletone.LockalStuffOnClient.MoneyStuffItems);

        // A new transaction id each run, so the receipt is one the backend has not registered
        // before.
        string transaction = "test-" + System.Guid.NewGuid().ToString("N");
        Post(BackendFixture.FunctionsUrl + "/test/paidReceipt", transaction);
        // The receipt nests JSON three deep: Payload is a string holding a json string, which
        // holds the productId.
        StoreService.TestReceipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"" + transaction
            + "\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"productId\\\\\\\":\\\\\\\"com.iap.money3\\\\\\\"}\\\",\\\"signature\\\":\\\"x\\\"}\"}";
        Click("Canvas/Store/View/Buy");
        // 1000 + 25000 = 26000 once the paid pack is registered.
        Assert.True(BackendFixture.StepUntil(() => Store.Money == 26000 && Find("Canvas/Store/OpenCasePanel") != null));
        Assert.Equal("25 000", Text("Canvas/Store/OpenCasePanel/Items/Item(Clone)/Description"));
        BackendFixture.Settle();
    }

    // The ad item in the money tab plays the ad stand-in, which reports it finished: the ad reward is granted
    // and the item waits for its cooldown. A disconnect shows the ad banner.
    [Fact]
    public void AdRewardIsGrantedThenWaitsForItsCooldown()
    {
        StartStore();
        Click("Canvas/DefaultPanel/Store", "Canvas/Store/View/Tabs/Money", "Canvas/Store/View/Money/Prev");
        Assert.True(Find("Canvas/Store/View/Buy").GetComponent<Button>().interactable);
        Click("Canvas/Store/View/Buy");
        // The ad reward adds 100 money and case 37.
        Assert.True(BackendFixture.StepUntil(() => Store.Money == 1100 && Find("Canvas/RewardPanel") != null));
        Assert.Equal(37, Stuff.Singletone.LockalStuffOnClient.CaseStuffItems.Single().Id);
        EngineLoop.Step();
        // One more step lets the item see its cooldown and disable the buy button.
        Assert.False(Find("Canvas/Store/View/Buy").GetComponent<Button>().interactable);
        BackendFixture.Settle();
    }

    [Fact]
    public void DisconnectShowsTheAdBanner()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        SceneManager.LoadScene("Menu");
        EngineLoop.Step();
        // The banner is hidden first, so isShown afterwards can only come from the disconnect.
        Advertisement.Banner.Hide();
        // A free port keeps the host from clashing with anything already bound.
        NetworkManager.singleton.networkPort = GameProcess.FreePort();
        NetworkManager.singleton.StartHost();
        // The test waits until the client is active, so that StopHost causes a real disconnect.
        Assert.True(BackendFixture.StepUntil(() => ClientManager.IsNetworkActiv));
        NetworkManager.singleton.StopHost();
        Assert.True(Advertisement.Banner.isShown);
    }

    /// <summary>
    /// Waits until UIMenu exists, its first panel is active and money above zero shows that player
    /// data has loaded, then presses Continue.
    /// </summary>
    private static void StartStore()
    {
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        SceneManager.LoadScene("Menu");
        Assert.True(BackendFixture.StepUntil(() => UIMenu.Instance && UIMenu.Instance.FirstPanel.activeSelf && Store.Money > 0));
        Click("Canvas/FirstPanel/Continue");
    }

    /// <summary>
    /// Builds a GetRewardObject outside any asset and sets its private RewardId and rewardType
    /// fields through reflection.
    /// </summary>
    private static GetRewardObject Reward(int id, GetRewardObject.RewardType type)
    {
        var reward = ScriptableObject.CreateInstance<GetRewardObject>();
        typeof(GetRewardObject).GetField("RewardId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reward, id);
        typeof(GetRewardObject).GetField("rewardType", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reward, type);
        return reward;
    }

    private static void Click(params string[] paths)
    {
        // A step after each click lets the UI react before the next path is clicked.
        foreach (var path in paths)
        {
            EngineLoop.Command("click " + path);
            EngineLoop.Step();
        }
    }

    private static GameObject Find(string path)
    {
        // Matches the full path from the root. Unity's FindObjectsOfType skips inactive objects,
        // so a hidden panel gives null, which the tests use to wait for panels to appear.
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => Path(go.transform) == path);
    }

    private static string Path(Transform t)
    {
        // Builds the path root first, recursing up through parents, e.g. Canvas/Store/View/Buy.
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }

    private static string Text(string path)
    {
        // A path that matches nothing makes Find return null, and GetComponent then throws a
        // NullReferenceException, failing the test.
        return Find(path).GetComponent<Text>().text;
    }

    // As the game server posts: its own token, the data server's version.
    private static void Post(string url, string body)
    {
        using (var http = new HttpClient())
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new StringContent(body) };
            request.Headers.Add("Version", "1-0");
            request.Headers.Add("AuthToken", "server");
            // Throws on a non-success status, so a rejected post fails the test at once.
            http.Send(request).EnsureSuccessStatusCode();
        }
    }
}
