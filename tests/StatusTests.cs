using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Assets.Network;
using Assets.Network.BitUtils;
using Network.NetworkStats;
using TelraRio.Character;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The status issue's jobs: the test process is a dedicated server through the project's own classes, the players are
// the program started as separate processes on 127.0.0.1.
[Collection("Backend")]
public class StatusTests : IDisposable
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    private readonly List<GameProcess> processes = new List<GameProcess>();
    private readonly int port = GameProcess.FreePort();

    // Job 46: with two players the server's panel counts 2 and shows each one's ping, traffic per channel and bit
    // quota; a client counts 2 too and shows its own connection.
    [Fact]
    public void StatusPanelCountsThePlayersAndShowsEachClientsTrafficAndQuota()
    {
        StartServer();
        var a = Join();
        Join();
        var traffic = Text("Traffic");
        var line = new Regex(@"^Client \d+: ping \d+ ms, reliable \d+/\d+ B/s, unreliable [1-9]\d*/\d+ B/s, input loss \d+%, quota [1-9]\d* bits");
        Assert.True(BackendFixture.StepUntil(() => traffic.text.Split('\n').Count(line.IsMatch) == 2), traffic.text);
        Assert.Equal("2", Text("Players").text);
        Assert.True(a.Shows("Players \"2\""));
        Assert.True(a.Shows("Traffic \"Client "));
    }

    // Job 46 when a player leaves: the server destroys its Client on the others, whose panels count one player again.
    [Fact]
    public void StatusPanelCountsAPlayerNoMoreOnceItLeaves()
    {
        StartServer();
        var a = Join();
        var b = Join();
        Assert.True(a.Shows("Players \"2\""), a.ToString());
        b.Type("quit");
        Assert.True(a.Shows("Players \"1\""), a.ToString());
    }

    // Job 46's switch: a release build hides the panel and counts no messages by type; the server runs on.
    [Fact]
    public void ReleaseBuildHidesTheStatusPanel()
    {
        Debug.isDebugBuild = false;
        try
        {
            StartServer();
            EngineLoop.Step();
            Assert.False(GameObject.Find("Canvas").transform.Find("NetworkStatus").gameObject.activeSelf);
            Assert.False(NetworkStatsManager.Instance.GatherEntityTypeSats);
            Join();
        }
        finally
        {
            Debug.isDebugBuild = true;
        }
    }

    // Job 47: watching a player, the server labels each object the packer sends to that player's client with the
    // states sent per send tick (one per processor the object holds) and its last priority; the status panel counts the
    // messages by type. A client of a debug build labels what its processors apply with the share of packets carrying it.
    [Fact]
    public void DebugOverlayLabelsWhatThePackerSendsToTheWatchedPlayer()
    {
        StartServer();
        var a = Join();
        Assert.True(a.ShowsMatch(@"^Debug object for \[Avatar\(Clone\)\] ""\d*\.\d\d""$"), a.ToString());
        var client = RemoteClients().Single();
        DebugManager.Instance.player = AvatarManager.Instance.ServerOnlyAvatarList[client].Player;
        Text label = null;
        Assert.True(BackendFixture.StepUntil(() => (label = Object.FindObjectsOfType<Text>().FirstOrDefault(text => text.name.StartsWith("Debug object for [") && text.text.Contains("["))) != null));
        Assert.Matches(@"^\d+(\.\d+)?\[\d\.\d{3}\]$", label.text);
        Assert.True(BackendFixture.StepUntil(() => Regex.IsMatch(Text("Traffic").text, @"messages .*NStatePing [1-9]\d*/[1-9]")));
    }

    // Job 47's rule: replicated positions are marked by at most ten cubes without colliders, the oldest reused.
    [Fact]
    public void DebugCubesKeepTheLastTenPositions()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        var cubes = new DebugManager.DebugObjectsInstantiate();
        for (int i = 0; i < 12; i++)
        {
            cubes.DebugInstantiateCube(new Vector3(i, 777, 0), Quaternion.identity, 10);
        }
        var marked = Object.FindObjectsOfType<BoxCollider>().Where(box => box.transform.position.y == 777).ToList();
        Assert.Equal(Enumerable.Range(2, 10), marked.Select(box => (int)box.transform.position.x).OrderBy(x => x));
        Assert.All(marked, box => Assert.False(box.enabled));
    }

    // Job 48: another player's chat line stretches the last-messages panel open on the server; the input states a
    // connection gets are counted against their increments, 8 of 10 giving an input loss of 20%.
    [Fact]
    public void LastMessagesPanelOpensAndInputLossIsEstimated()
    {
        StartServer();
        var a = Join();
        var panel = (RectTransform)GameObject.Find("Canvas/Chat/LastMessagesArea/LastMessages").transform;
        Say(a, "hi");
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width == 300 && panel.rect.height == 90));
        Assert.Contains("hi", panel.GetComponentInChildren<Text>().text);

        var local = ClientManager.Instance.LocalClient;
        int decoded = 0;
        ClientManager.Instance.SubscribeToMessageAction(local, (state, from, fromServer) => decoded++, typeof(CharacterState), false);
        var buffer = new BitBuffer();
        foreach (byte increment in new byte[] { 1, 2, 4, 5, 7, 8, 9, 10 })
        {
            var state = new CharacterState { Id = 1, Increment = increment, Input = new CharacterInput(), MovingInput = AvatarMovingInput.None, AttackInput = AvatarAttackInput.None };
            buffer.EnsureOffset(DataEncoder.Instance.GetEncodedSize(typeof(CharacterState)) + EncodingAdapterHelper.Instance.PacketCodeSize);
            DataEncoder.Instance.WriteTo(buffer, state);
        }
        buffer.WriteInt(0, EncodingAdapterHelper.Instance.PacketCodeSize);
        ClientManager.Instance.ProceedReceiveBufferActions(local, (int)Channel.Unreliable, buffer);
        Assert.Equal(8, decoded);
        Assert.True(BackendFixture.StepUntil(() => Math.Abs(local.UnityClient.InputLossFactor - 0.2f) < 0.001f, 3f));
    }

    public void Dispose()
    {
        if (ClientManager.IsNetworkActiv && ConnectManager.Instance)
        {
            ConnectManager.Instance.Disconnect();
        }
        foreach (var process in processes)
        {
            process.Dispose();
        }
        if (ConnectManager.Instance)
        {
            BackendFixture.Settle();
        }
        FreshProgram();
    }

    public StatusTests()
    {
        FreshProgram();
    }

    // What one program keeps for its life in statics is cleared, as a new program would find it, before and after.
    private static void FreshProgram()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        var field = typeof(SceneManager).GetField("sceneLoaded", Private);
        var handlers = (Action<Scene, LoadSceneMode>)field.GetValue(null);
        field.SetValue(null, handlers?.GetInvocationList().Where(handler => !(handler.Target is Object target) || target).Aggregate((Delegate)null, Delegate.Combine));
        ClientManager.IsServer = false;
        ClientManager.IsNetworkActiv = false;
        typeof(ConfigReader).GetField("inited", Private).SetValue(null, false);
        typeof(NetworkSceneManager).GetField("IsInit", Private).SetValue(null, false);
        typeof(NetworkSceneManager).GetField("currentLocation", Private).SetValue(null, Locations.None);
    }

    // A dedicated server in this process, from a server config for this test's port.
    private void StartServer()
    {
        string config = GameProcess.Config(port, true);
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        SceneManager.RegisterSceneBuilder("Game", () =>
        {
            bool first = !NetworkManager.singleton;
            Scenes.GameScene.Build();
            if (first)
            {
                typeof(ConfigReader).GetField("args", Private).SetValue(Object.FindObjectOfType<ConfigReader>(), new[] { "host", "-configFile", config });
            }
        });
        SceneManager.LoadScene("Game");
        Assert.True(BackendFixture.StepUntil(() => ClientManager.IsNetworkActiv && SceneManager.GetActiveScene().name == "Location1" && NetworkSceneManager.Instance.SceneIsLoaded()));
    }

    // A client process, once the server has spawned its avatar and the client has confirmed the location.
    private GameProcess Join()
    {
        int accepted = AvatarManager.Instance.ServerOnlyAvatarList.Count;
        var process = new GameProcess(GameProcess.Config(port, false));
        processes.Add(process);
        Assert.True(BackendFixture.StepUntil(() => AvatarManager.Instance.ServerOnlyAvatarList.Count > accepted && RemoteClients().All(NetworkSceneManager.Instance.ServerOnlyClientLoadLocation)));
        Assert.True(process.WaitFor("OnClientConnectEvent"));
        return process;
    }

    // Types a chat line until the chat takes it (it ignores lines until the player's own avatar is listed).
    private static void Say(GameProcess process, string text)
    {
        for (int i = 0; i < 20; i++)
        {
            process.Type("type Canvas/Chat/Input " + text);
            if (process.Shows("Input [input \"\"]", 1))
            {
                return;
            }
        }
        Assert.Fail("chat never took " + text);
    }

    private static Text Text(string name)
    {
        return GameObject.Find("Canvas/NetworkStatus/" + name).GetComponent<Text>();
    }

    private static List<ClientId> RemoteClients()
    {
        return ClientManager.Instance.NetworkClients.Where(client => !client.isLocalPlayer).ToList();
    }
}
