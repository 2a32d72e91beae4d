using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Assets.Network.BitUtils;
using Assets.Code.Common.Firebase;
using Network.NetworkStats;
using TelraRio.Character.Stats;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The network tests: the test process is a dedicated server (or a client, or a host for matches) through the
// project's own classes, and the other peers are the program started as separate processes on 127.0.0.1.
[Collection("Backend")]
public partial class NetworkTests : ProgramTest
{
    // The stored port is taken, the next one is busy, so the one after is used; Game and the first location
    // load, and the server lists itself on the backend.
    [Fact]
    public void DedicatedServerTakesTheNextFreePortLoadsTheFirstLocationAndPublishesItself()
    {
        using (var busy = new UdpClient(port + 1))
        {
            StartGame(true, manager => BaseProfile.StoreValue(port, "last-used-port"), 2);
        }
        Assert.Equal(port + 2, NetworkManager.singleton.networkPort);
        Assert.Equal(port + 2, BaseProfile.GetValue<int>("last-used-port"));
        Assert.Equal(Locations.Location1.ToString(), SceneManager.GetActiveScene().name);
        Assert.NotNull(Listed(server => server.port == port + 2 && server.compatible_versions.Contains("1.0")));
    }

    // From the menu, a too old client is told so; fast connect joins the compatible server, Disconnect goes
    // back to the menu, and direct connect joins it again.
    [Fact]
    public void ClientJoinsFromTheMenuByFastAndDirectConnectAndDisconnects()
    {
        processes.Add(new GameProcess(GameProcess.Config(port, true, "'8.8'")));
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        SceneManager.LoadScene("Menu");
        Assert.True(BackendFixture.StepUntil(() => UIMenu.Instance && UIMenu.Instance.FirstPanel.activeSelf));
        var listed = Listed(server => server.port == port);
        Assert.NotNull(listed);
        ConnectManager.Instance.CurrentVersion = "0.1";
        EngineLoop.Command("click Canvas/FirstPanel/Continue");
        EngineLoop.Command("click Canvas/DefaultPanel/Play");
        Assert.True(BackendFixture.StepUntil(() => UIMenu.Instance.OldVersionPanel.activeSelf));

        ConnectManager.Instance.CurrentVersion = "8.8";
        UIMenu.Instance.ShowDefault();
        EngineLoop.Command("click Canvas/DefaultPanel/Play");
        Assert.True(BackendFixture.StepUntil(() => ClientManager.IsNetworkActiv && SceneManager.GetActiveScene().name == "Location1"));
        Assert.Equal(port, NetworkManager.singleton.networkPort);

        ConnectManager.Instance.Disconnect();
        Assert.True(BackendFixture.StepUntil(() => UIMenu.Instance && !ClientManager.IsNetworkActiv));
        ConnectManager.Instance.SetDirectServer(listed);
        ConnectManager.Instance.ProceedDirectConnectToServer();
        Assert.True(BackendFixture.StepUntil(() => ClientManager.IsNetworkActiv && SceneManager.GetActiveScene().name == "Location1"));
    }

    // Both players are accepted, the server spawns their avatars and each client sees both.
    [Fact]
    public void ServerAcceptsPlayersAndEachSeesTheOthersAvatar()
    {
        StartServer();
        var a = Join();
        var b = Join();
        Assert.Equal(2, RemoteClients().Count(client => AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client)));
        Assert.True(a.WaitFor("Avatar \\d+ spawned", 2));
        Assert.True(b.WaitFor("Avatar \\d+ spawned", 2));
    }

    // A client of another version is turned away; a full server with UseAutoDisconnect refuses.
    [Fact]
    public void ServerTurnsAwayAWrongVersionAndRefusesWhenFull()
    {
        StartServer();
        ConnectManager.Instance.CurrentVersion = "2.0";
        var old = Start();
        Assert.True(old.Shows("Canvas/Nickname"), old.ToString());
        Assert.Empty(AvatarManager.Instance.ServerOnlyAvatarList);

        ConnectManager.Instance.CurrentVersion = "1.0";
        ClientManager.Instance.UseAutoDisconnect = true;
        NetworkManager.singleton.maxConnections = 1;
        var refused = Start();
        Assert.True(refused.Shows("Canvas/Nickname"), refused.ToString());
        Assert.Empty(AvatarManager.Instance.ServerOnlyAvatarList);
    }

    // A player who comes back before its old connection timed out takes its place again.
    [Fact]
    public void ReturningPlayerReconnectsToItsPlace()
    {
        StartGame(true, manager => manager.connectionConfig.DisconnectTimeout = 60000);
        var first = Join();
        var player = RemoteClients().Single();
        ClientId reconnected = null;
        ClientManager.Instance.OnClientReconnectEvent += client => reconnected = client;
        first.Kill();
        processes.Add(new GameProcess(GameProcess.Config(port, false), first.Folder));
        Assert.True(BackendFixture.StepUntil(() => reconnected != null));
        Assert.Equal(player.Id, reconnected.Id);
        Assert.True(processes.Last().Shows("Status \"Connected\""));
        Assert.Single(RemoteClients());
    }

    // A client's message reaches the server's subscriber for its type; two messages to a client go out in one
    // flush and both are decoded there.
    [Fact]
    public void MessagesReachTheSubscribersOfTheirTypeBothWays()
    {
        StartServer();
        var a = Join();
        var client = RemoteClients().Single();
        ChatMessageState received = null;
        ClientManager.Instance.SubscribeToMessageAction(client, (state, from, fromServer) => received = fromServer ? null : (ChatMessageState)state, typeof(ChatMessageState), false);
        Say(a, "up");
        Assert.True(BackendFixture.StepUntil(() => received != null));
        Assert.Equal("up", received.MessageText);

        int flushed = 0;
        ClientManager.Instance.SendBufferStatsEvent += (to, channel, stats) => flushed = to == client && channel == 0 && flushed == 0 ? stats.MessageCount : flushed;
        ushort id = AvatarManager.Instance.ServerOnlyAvatarList[client].Id;
        ClientManager.Instance.SendMessageToClient(client, new ChatMessageState { PlayerId = id, MessageText = "down1" }, Channel.Reliable);
        ClientManager.Instance.SendMessageToClient(client, new ChatMessageState { PlayerId = id, MessageText = "down2" }, Channel.Reliable);
        Assert.True(BackendFixture.StepUntil(() => flushed > 0));
        Assert.True(flushed >= 2);
        Assert.True(a.Shows("down1") && a.Shows("down2"));
    }

    // Pings measure each client's latency on the server and on the client.
    [Fact]
    public void PingsMeasureLatencyOnBothSides()
    {
        StartServer();
        Object.FindObjectOfType<PingChecker>().SendInterval = 0.1f;
        var a = Join();
        var client = RemoteClients().Single();
        Assert.True(BackendFixture.StepUntil(() => client.UnityClient.Latency > 0));
        Assert.Equal(Time.timeSinceLevelLoad % TelraRio.Network.Shooting.NetworkShootManager.PositionsLifeTime, PingChecker.ServerTimeIncrement, 2);
        Assert.True(BackendFixture.StepUntil(() =>
        {
            a.Type("screen");
            return a.WaitFor("Ping \"[1-9]", 1, 0.5f);
        }));
    }

    // A reliable message is resent until the client's confirmation is accepted, then no more.
    [Fact]
    public void ReliableMessageIsResentUntilConfirmed()
    {
        StartServer();
        Join();
        var client = RemoteClients().Single();
        Assert.True(BackendFixture.StepUntil(() => NetworkSceneManager.Instance.ServerOnlyClientLoadLocation(client)));
        int confirms = 0;
        bool sent = false;
        ConfirmManager.Instance.RelibleSendAllClent(new OnSceneLoadState { Location = Locations.Location1 }, 0.1f, () => sent = true, Channel.Unreliable, (confirm, message) => ++confirms >= 3);
        Assert.True(BackendFixture.StepUntil(() => sent));
        Assert.True(confirms >= 3);
        // Confirmations of resends that were on their way when the third one came still arrive; then no more do.
        BackendFixture.StepUntil(() => false, 0.6f);
        int settled = confirms;
        BackendFixture.StepUntil(() => false, 0.6f);
        Assert.Equal(settled, confirms);
        // The finished send takes no confirmation of a later send of its type.
        sent = false;
        ConfirmManager.Instance.RelibleSendAllClent(new OnSceneLoadState { Location = Locations.Location1 }, 0.1f, () => sent = true, Channel.Unreliable);
        Assert.True(BackendFixture.StepUntil(() => sent));
        Assert.Equal(settled, confirms);
    }

    // A reliable send to no client, then a single send before the next step: the single send is queued.
    [Fact]
    public void SingleReliableSendAfterASendToNoClientIsQueued()
    {
        StartServer();
        ConfirmManager.Instance.ReliableSendToClient(new OnSceneLoadState { Location = Locations.Location1 }, null, 0.1f, Channel.Unreliable, (confirm, message) => true);
        ConfirmManager.Instance.RelibleSendAllClentSingle(new OnSceneLoadState { Location = Locations.Location2 }, 0.1f, Channel.Unreliable);
        Assert.Equal(2, ((System.Collections.IList)typeof(ConfirmManager).GetField("RelibleSenders", Private).GetValue(ConfirmManager.Instance)).Count);
    }

    // The client loads and confirms the server's location, follows it to the next one at a round's end, and
    // goes back to the menu when the server stops.
    [Fact]
    public void ClientFollowsTheServersLocationsAndReturnsToTheMenu()
    {
        StartServer();
        var a = Join();
        var client = RemoteClients().Single();
        Assert.True(BackendFixture.StepUntil(() => NetworkSceneManager.Instance.ServerOnlyClientLoadLocation(client)));
        RoundManager.Instance.AboutToRestartTime = 0.2f;
        typeof(RoundManager).GetField("timer", Private).SetValue(RoundManager.Instance, 0f);
        Assert.True(BackendFixture.StepUntil(() => SceneManager.GetActiveScene().name == "Location2" && NetworkSceneManager.Instance.ServerOnlyClientLoadLocation(client)));
        ConnectManager.Instance.Disconnect();
        Assert.True(a.Shows("Canvas/Nickname"));
    }

    // A chat line of a client that came through the menu goes to every client through the server; at most 30
    // letters, one message per 0.5 s, an empty line sends nothing; lines after earlier ones ran out of time still show.
    [Fact]
    public void ChatRelaysLinesWithinTheLimits()
    {
        StartServer();
        var a = Join(true);
        string nick = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()].Player.NickName;
        var b = Join();
        Assert.True(b.WaitFor("Avatar \\d+ spawned", 2));
        Say(a, "hello");
        Assert.True(b.Shows("[" + nick + "]: hello"));
        // A line typed less than 0.5 s after the last one sent is refused: one that a busy client took too soon is typed
        // again.
        for (int i = 0; i < 5; i++)
        {
            int tries = 0;
            do
            {
                BackendFixture.StepUntil(() => false, 0.6f);
                a.Type("type Canvas/Chat/Input line" + i);
            }
            while (!b.Shows("]: line" + i, 3) && ++tries < 5);
        }
        Assert.True(b.Shows("]: line4"), b.ToString());
        BackendFixture.StepUntil(() => false, 5.5f);
        Say(a, "late");
        Assert.True(b.Shows("[" + nick + "]: late"), b.ToString());
        Assert.True(a.Shows("[" + nick + "]: late"), a.ToString());
        BackendFixture.StepUntil(() => false, 0.6f);
        a.Type("type Canvas/Chat/Input");
        a.Type("type Canvas/Chat/Input " + new string('x', 30) + "yyyy");
        a.Type("type Canvas/Chat/Input tooSoon");
        Assert.True(b.Shows(": " + new string('x', 30) + "\""));
        Assert.True(a.Shows("0.5"));
        Assert.False(b.Shows("tooSoon", 2));
        Assert.Equal(0, b.Count("\\]: \"$"));
    }

    // The chat's sender: a client's chat line is taken under its own avatar's id only, not under another player's.
    [Fact]
    public void ChatTakesAClientsLineOnlyUnderItsOwnId()
    {
        StartServer();
        Join();
        Join();
        var clients = RemoteClients();
        foreach (var (from, text) in new[] { (clients[1], "theirs"), (clients[0], "mine") })
        {
            var buffer = new BitBuffer();
            DataEncoder.Instance.WriteTo(buffer, new ChatMessageState { PlayerId = AvatarManager.Instance.ServerOnlyAvatarList[from].Id, MessageText = text });
            ClientManager.Instance.ProceedReceiveBufferActions(clients[0], 0, buffer);
        }
        var lines = ChatManager.Instance.ContentTransform.GetComponentsInChildren<UnityEngine.UI.Text>().Select(line => line.text).ToList();
        Assert.Contains(lines, line => line.Contains("mine"));
        Assert.DoesNotContain(lines, line => line.Contains("theirs"));
    }

    // The bytes sent to a client count against its traffic per second and shrink the bit quota of its next send.
    [Fact]
    public void SendQuotaShrinksAsAClientsTrafficIsUsed()
    {
        StartServer();
        Join();
        var client = RemoteClients().Single();
        NetworkStatsManager.Instance.MaxTrafficPerSecond = 2000;
        NetworkStatsManager.Instance.Init();
        Assert.Equal(2000 / ClientManager.Instance.SendRate * 8, NetworkStatsManager.Instance.GetCurrentQuotaForClient(client));
        for (int i = 0; i < 100; i++)
        {
            ClientManager.Instance.SendMessageToClient(client, new ChatMessageState { PlayerId = 1, MessageText = "x" }, Channel.Reliable);
        }
        Assert.True(BackendFixture.StepUntil(() => NetworkStatsManager.Instance.GetCurrentQuotaForClient(client) < 2000 / ClientManager.Instance.SendRate * 8, 2f));
    }

    // A match made through the matchmaking stand-in is listed, joined and destroyed.
    [Fact]
    public void InternetMatchIsCreatedFoundJoinedAndDestroyed()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        SceneManager.LoadScene("Menu");
        EngineLoop.Step();
        MatchInfo created = null, joined = null;
        List<MatchInfoSnapshot> found = null;
        bool destroyed = false;
        ConnectManager.Instance.CreateInternetMatch("h-arena", string.Empty, (ok, info, match) => created = match);
        Assert.True(BackendFixture.StepUntil(() => created != null));
        ConnectManager.Instance.FindInternetMatch("h-arena", (ok, info, list) => found = list);
        Assert.True(BackendFixture.StepUntil(() => found != null));
        var snapshot = found.Single();
        ConnectManager.Instance.JoinInternetMatch(snapshot, (ok, info, match) => joined = match);
        Assert.True(BackendFixture.StepUntil(() => joined != null));
        Assert.Equal(created.networkId, joined.networkId);
        ConnectManager.Instance.DestroyMatch(created, (ok, info) => destroyed = ok);
        Assert.True(BackendFixture.StepUntil(() => destroyed));
        found = null;
        ConnectManager.Instance.FindInternetMatch("h-arena", (ok, info, list) => found = list);
        Assert.True(BackendFixture.StepUntil(() => found != null));
        Assert.Empty(found);
    }

    // The backend's game server matching the filter, once it is listed.
    private static FirebaseManager.ServerInfo Listed(Func<FirebaseManager.ServerInfo, bool> match)
    {
        FirebaseManager.ServerInfo found = null;
        BackendFixture.StepUntil(() =>
        {
            var request = FirebaseManager.Instance.UpdateKnownServers();
            BackendFixture.StepUntil(() => request.Result != null);
            return (found = request.Result.result?.FirstOrDefault(match)) != null;
        });
        return found;
    }
}
