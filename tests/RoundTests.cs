using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Network;
using Assets.Network.DataServer;
using Network.RoundReward;
using Newtonsoft.Json;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The round tests: the test process is the dedicated server, the players are the program started as client
// processes. Kills come from combat, which reports them to StatisticsManager.Fragged; the tests call it as it does.
[Collection("Backend")]
public class RoundTests : ProgramTest
{
    // -roundCount sets the rounds to play; a round starts on its location, the client mirrors the state the
    // server sends, the end moves everyone to the next location, and after the last round the server quits.
    [Fact]
    public void RoundsStartEndMoveToTheNextLocationAndStopAfterTheRoundCount()
    {
        StartServer("-roundCount", "2");
        var a = Join();
        var rounds = RoundManager.Instance;
        Assert.Equal(2, rounds.RoundCountToRestart);
        Assert.Equal(RoundState.InProgress, rounds.CurrentState);
        int starts = 0, ends = 0;
        rounds.RoundStartEvent += () => starts++;
        rounds.RoundAboutToRestartEvent += () => ends++;
        rounds.RoundTime = 1f;
        rounds.AboutToRestartTime = 4f;
        EndRound();
        Assert.Equal(RoundState.AboutToRestart, rounds.CurrentState);
        Assert.True(a.Shows("Canvas/RoundEnd"));
        Assert.True(BackendFixture.StepUntil(() => starts == 1 && SceneManager.GetActiveScene().name == "Location2"));
        Assert.True(BackendFixture.StepUntil(() => Application.isQuitting, 10f));
        Assert.Equal(2, ends);
        Assert.Equal("Location2", SceneManager.GetActiveScene().name);
    }

    // A kill counts a frag and a death, shows in the kill feed of the server and the clients (at most 3 lines,
    // gone after 5 s) and on the scoreboard sorted by frags, then fewest deaths; a late client gets the counts from
    // the statistics sent every 3 s; the leader is first; a leaving player's row goes, on the other client too.
    [Fact]
    public void KillsUpdateTheFeedTheScoreboardAndFirstPlace()
    {
        StartServer();
        var a = Join();
        var clientA = RemoteClients().Single();
        var playerA = AvatarManager.Instance.ServerOnlyAvatarList[clientA];
        var statistics = StatisticsManager.Instance;
        statistics.Fragged(playerA.Player, playerA.Id, false);
        var b = Join();
        var clientB = RemoteClients().Single(client => client != clientA);
        var playerB = AvatarManager.Instance.ServerOnlyAvatarList[clientB];
        Assert.True(b.Shows("/Deaths \"1\""));

        statistics.Fragged(playerA.Player, playerB.Id, true);
        Assert.True(b.Shows(") \"" + playerA.Player.NickName + " headshotted " + playerB.Player.NickName + "\""));
        Assert.True(statistics.IsOnFirstPlace(clientA));
        for (int i = 0; i < 3; i++)
        {
            statistics.Fragged(playerB.Player, playerA.Id, false);
        }
        Assert.Equal(3, Lines("Canvas/KillFeed").Length);
        Assert.Equal(new[] { playerB.Player.NickName, playerA.Player.NickName }, Lines("Canvas/Score").Select(line => line.GetComponent<FragLine>().NameText.text));
        Assert.Equal("4", Lines("Canvas/Score").Last().GetComponent<FragLine>().DeathText.text);
        Assert.True(statistics.IsOnFirstPlace(clientB) && !statistics.IsOnFirstPlace(clientA));
        Assert.True(BackendFixture.StepUntil(() => Lines("Canvas/KillFeed").Length == 0, 6f));

        Assert.True(b.Shows("Canvas/Score/FragLine(Clone)#2/"));
        a.Type("quit");
        Assert.True(BackendFixture.StepUntil(() => Lines("Canvas/Score").Length == 1, 10f));
        Assert.True(BackendFixture.StepUntil(() => !b.Shows("Canvas/Score/FragLine(Clone)#2/", 1f), 10f));
    }

    // When the scoreboard wakes with the network already active and two players in, it numbers both rows.
    [Fact]
    public void ScoreboardWokenInARunningGameNumbersEveryRow()
    {
        StartServer();
        Join();
        Join();
        var place = new GameObject("Score2");
        place.SetActive(false);
        var statistics = place.AddComponent<StatisticsManager>();
        statistics.FragLinePrefab = StatisticsManager.Instance.FragLinePrefab;
        statistics.FragMessagePrefab = StatisticsManager.Instance.FragMessagePrefab;
        statistics.FragTablePlace = place.transform;
        place.SetActive(true);
        Assert.Equal(new[] { "1", "2" }, place.GetComponentsInChildren<FragLine>().Select(line => line.Index.text).OrderBy(text => text));
    }

    // At the round's end each player's reward, raised by its boosts, is uploaded: the totals with updateAll, the
    // messages with addAll; a player who earned nothing is skipped. The player's next player/get carries both, and the
    // messages stay until the menu's reward panel has shown them. A pickup counts once, to the first who reports it.
    [Fact]
    public void RoundEndUploadsRewardsTheKillerFindsOnTheDataServer()
    {
        StartServer();
        var killerProcess = Join();
        Join();
        var players = AvatarManager.Instance.ServerOnlyAvatarList;
        var killer = players.Keys.First();
        var victim = players.Keys.Last();
        // Owned from the data server: a double boost (x1.5) still running, and an expired one.
        Stuff.Singletone.SetPlayerItemsByClientIdOnServer(killer, new[] { new PlayerStuff { typeId = 25, count = 1, remain = 60000 }, new PlayerStuff { typeId = 27, count = 1 } });
        StatisticsManager.Instance.Fragged(players[killer].Player, players[victim].Id, true);
        StatisticsManager.Instance.Fragged(players[killer].Player, players[victim].Id, false);
        // Both players' clients report the same pickup, the killer's first.
        foreach (var picker in new[] { killer, victim })
        {
            var taken = new PickupTakedState { TakedPickupID = 1, PickerID = players[picker].Id };
            typeof(PickUpManager).GetMethod("RecievePickupTakedState", Private).Invoke(PickUpManager.Instance, new object[] { taken, picker, false });
        }

        // Read after both uploads on the data-server worker, before the server steps on to tell the players.
        EndRound();
        var killerData = PlayerOnDataServer(killer);
        var victimData = PlayerOnDataServer(victim);

        // Frags 2 x 10 exp, headshot 5 exp, kdr 20 x 2 + 10 money, first place 100 money, 50 exp and case 38, a pickup 5
        // money; the boost adds half of each, truncated per reward.
        Assert.Equal(155 + 77 + 1000, killerData.money);
        Assert.Equal(75 + 37, killerData.exp);
        Assert.Contains(killerData.stuffs, stuff => stuff.typeId == 38 && stuff.count == 1);
        var messages = JsonConvert.DeserializeObject<List<RewardMessage>>(killerData.messages.Single().content);
        Assert.Equal(new[] { RewardType.Frags, RewardType.Headshots, RewardType.Kdr, RewardType.GrenedeKills, RewardType.FirstPlace, RewardType.PickUp, RewardType.Booster }, messages.Select(m => m.rewardType));
        Assert.Equal("50% experience 50% money", messages.Last().description);
        Assert.Equal(1000, victimData.money);
        Assert.Null(victimData.messages);
        Assert.True(BackendFixture.StepUntil(() => (bool)typeof(RoundManager).GetField("rewardsLoaded", Private).GetValue(RoundManager.Instance)));

        // The Game scene reads the player again, then the player leaves for the menu.
        Assert.True(killerProcess.Shows("Canvas/RoundEnd/Money/Text \"1 232\""));
        killerProcess.Type("click Canvas/NetworkStatus/Button");
        Assert.True(killerProcess.Shows("Canvas/RewardPanel/Items/Reward(Clone)/Name \"2 Kills\""));
    }

    // While the round is about to restart, each client shows its money and level, read again once the server
    // has uploaded the round's rewards.
    [Fact]
    public void RoundEndShowsTheMoneyAndLevelAfterTheUpload()
    {
        StartServer();
        var a = Join();
        var client = RemoteClients().Single();
        Assert.False(a.Shows("Canvas/RoundEnd", 1));
        var body = JsonConvert.SerializeObject(new[] { new { userId = client.Id, money = 500, exp = 150, operation = "add" } });
        Assert.True(OnWorker<UpdateAllPlayersResponse>(done => DataServerManager.UpdateAllPlayers(body, done)).IsOk);

        EndRound();
        Assert.True(a.Shows("Canvas/RoundEnd/Money/Text \"1 500\""));
        Assert.True(a.Shows("Canvas/RoundEnd/Level/XpText \"50 / 200\""));
        Assert.True(a.Shows("Canvas/RoundEnd/Level/Level \"2\""));
    }

    // The reward rules, per player at the round's end: each handler's formula from the settings, boosts added by their
    // excess over 1 (expired ones left out), a player who earned nothing not uploaded.
    [Fact]
    public void RewardRules()
    {
        StartServer();
        var manager = RoundRewardManager.Instance;
        var a = Fake("a");
        var idle = Fake("idle");
        var connect = typeof(RoundRewardManager).GetMethod("OnClientConnect", Private);
        connect.Invoke(manager, new object[] { a });
        connect.Invoke(manager, new object[] { idle });
        foreach (var e in new[] { RewardEvent.Frag, RewardEvent.Frag, RewardEvent.Frag, RewardEvent.Frag, RewardEvent.Death, RewardEvent.Headshot, RewardEvent.GrenadeKill, RewardEvent.PickUp, RewardEvent.PickUp })
        {
            manager.RaiseEvent(a, e);
        }
        // A kill by or of a player the manager has not set up (the host's own) earns nothing and stops nothing.
        manager.RaiseEvent(Fake("host"), RewardEvent.Frag);
        var handlers = (Dictionary<ClientId, List<RewardHandler>>)typeof(RoundRewardManager).GetField("handlers", Private).GetValue(manager);
        var rewards = handlers[a].Select(handler => handler.GetReward()).ToDictionary(reward => reward.RType);
        Assert.Equal(40, rewards[RewardType.Frags].Exp);
        Assert.Equal(5, rewards[RewardType.Headshots].Exp);
        // kdr 4 > 3: 20 x 4 + 10 money and the case.
        Assert.Equal(90, rewards[RewardType.Kdr].Money);
        Assert.Equal(new[] { 37 }, rewards[RewardType.Kdr].CaseList);
        Assert.Equal(15, rewards[RewardType.GrenedeKills].Money);
        Assert.Equal(10, rewards[RewardType.PickUp].Money);
        // No avatar, so not first.
        Assert.Equal(0, rewards[RewardType.FirstPlace].Money + rewards[RewardType.FirstPlace].Exp);
        Assert.DoesNotContain(handlers[idle].Select(handler => handler.GetReward()).SelectMany(reward => reward.CaseList.Append(reward.Money + reward.Exp)), value => value != 0);

        // Exp boosts 1.5 and 2 give x2.5, money 1.5 gives x1.5; the truncation is per reward (15 x 0.5 = 7). The idle
        // player, unknown to the store on the server like one who left, is left out.
        Stuff.Singletone.SetPlayerItemsByClientIdOnServer(a, new[] { new PlayerStuff { typeId = 25, count = 1, remain = 1000 }, new PlayerStuff { typeId = 27, count = 1, remain = 1000 }, new PlayerStuff { typeId = 28, count = 1 } });
        string uploaded = null;
        Application.LogCallback log = (text, trace, type) => uploaded = uploaded ?? (text.Contains("\"operation\"") ? text : null);
        Application.logMessageReceived += log;
        try
        {
            EndRound();
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        var totals = Newtonsoft.Json.Linq.JArray.Parse(uploaded);
        Assert.Equal("a", (string)totals.Single()["userId"]);
        Assert.Equal((90 + 15 + 10) + (45 + 7 + 5), (int)totals[0]["money"]);
        Assert.Equal((40 + 5) + (60 + 7), (int)totals[0]["exp"]);
    }

    // The round's time runs out on the next frame.
    private static void EndRound()
    {
        typeof(RoundManager).GetField("timer", Private).SetValue(RoundManager.Instance, 0f);
        EngineLoop.Step();
    }

    // The active rows under a UI path, top first.
    private static GameObject[] Lines(string path)
    {
        var place = GameObject.Find(path).transform;
        return Enumerable.Range(0, place.childCount).Select(i => place.GetChild(i).gameObject).Where(line => line.activeSelf).ToArray();
    }

    // The player as the data server gives it to the game server.
    private static PlayerData PlayerOnDataServer(ClientId client)
    {
        var response = OnWorker<PlayerInfoResponse>(done => DataServerManager.GetPlayerInfo(client.Token, done));
        Assert.True(response.IsOk);
        return response.data;
    }

    // A data-server request on the worker the program uses, after what the program queued there before.
    private static T OnWorker<T>(Action<Action<T>> request) where T : class
    {
        T result = null;
        var done = new System.Threading.ManualResetEventSlim();
        TelraRio.GlobalComponent.ExternalThreadExecuter.Instance.Run(() => request(response =>
        {
            result = response;
            done.Set();
        }));
        Assert.True(done.Wait(20000));
        return result;
    }

    // A player's connection that no peer stands behind.
    private static ClientId Fake(string id)
    {
        var go = new GameObject(id);
        go.AddComponent<NetworkIdentity>();
        return new ClientId(go.AddComponent<Client>(), id, id);
    }
}
