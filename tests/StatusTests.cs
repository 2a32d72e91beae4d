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

// The status tests: the test process is a dedicated server through the project's own classes, the players are
// the program started as separate processes on 127.0.0.1.
[Collection("Backend")]
public class StatusTests : ProgramTest
{
    // With two players the server's panel counts 2 and shows each one's ping, traffic per channel and bit
    // quota; a client counts 2 too and shows its own connection. The avatars' spawns stop once the clients confirm them.
    [Fact]
    public void StatusPanelCountsThePlayersAndShowsEachClientsTrafficAndQuota()
    {
        StartServer();
        var a = Join();
        Join();
        var traffic = Text("Traffic");
        var line = new Regex(@"^Client \d+: ping \d+ ms, reliable \d+/\d+ B/s, unreliable [1-9]\d*/\d+ B/s, input loss \d+%, quota [1-9]\d* bits");
        Assert.True(BackendFixture.StepUntil(() => traffic.text.Split('\n').Count(line.IsMatch) == 2), traffic.text);
        Assert.True(BackendFixture.StepUntil(() => traffic.text.Split('\n').Count(text => line.IsMatch(text) && text.Contains(" AvatarState ") && !text.Contains("SpawnAvatarState")) == 2), traffic.text);
        Assert.Equal("2", Text("Players").text);
        Assert.True(a.Shows("Players \"2\""));
        Assert.True(a.Shows("Traffic \"Client "));
    }

    // When a player leaves, the server destroys its Client on the others, whose panels count one player again.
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

    // The debug switch: a release build hides the panel and counts no messages by type; the server runs on.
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

    // Watching a player, the server labels each object the packer sends to that player's client with the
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

    // When a labelled object is destroyed, as a leaving player's avatar is, its label goes with it.
    [Fact]
    public void DebugOverlayDropsTheLabelOfADestroyedObject()
    {
        StartServer();
        var target = new GameObject("Crate");
        DebugManager.Instance.ServerUpdate(target);
        EngineLoop.Step();
        Assert.True(GameObject.Find("Debug object for [Crate]"));
        Object.Destroy(target);
        Assert.True(BackendFixture.StepUntil(() => !GameObject.Find("Debug object for [Crate]"), 2f));
    }

    // Replicated positions are marked by at most ten cubes without colliders, the oldest reused.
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

    // Another player's chat line stretches the last-messages panel open on the server; the input states a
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

    // The last-messages panel: a close asked for while one runs, or in the frame of an open, no longer shrinks the panel against
    // the opening; a close asked for while it opens closes it once, and the next open stays open.
    [Fact]
    public void LastMessagesPanelOpensAfterAnyCloseAndStaysOpen()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        var area = new GameObject("LastMessagesArea").AddComponent<RectTransform>();
        area.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 300);
        area.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, 90);
        var panel = new GameObject("LastMessages").AddComponent<RectTransform>();
        var animator = panel.gameObject.AddComponent<PanelStretchAnimation>();
        animator.Parent = area;
        Func<bool> open = () => panel.rect.width == 300 && panel.rect.height == 90;
        EngineLoop.Step();
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width == 0, 5f));
        animator.InvokeOpen();
        Assert.True(BackendFixture.StepUntil(open, 5f));
        animator.InvokeClose();
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width < 300, 5f));
        animator.InvokeClose();
        animator.InvokeOpen();
        Assert.True(BackendFixture.StepUntil(open, 5f), "width " + panel.rect.width);
        animator.InvokeClose();
        animator.InvokeOpen();
        Assert.False(BackendFixture.StepUntil(() => !open(), 0.5f), "width " + panel.rect.width);

        animator.InvokeClose();
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width == 0, 5f));
        animator.InvokeOpen();
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width > 0, 5f));
        animator.InvokeClose();
        Assert.True(BackendFixture.StepUntil(() => panel.rect.width == 0, 5f));
        animator.InvokeOpen();
        Assert.True(BackendFixture.StepUntil(open, 5f));
        Assert.False(BackendFixture.StepUntil(() => !open(), 0.5f), "width " + panel.rect.width);
    }

    private static Text Text(string name)
    {
        return GameObject.Find("Canvas/NetworkStatus/" + name).GetComponent<Text>();
    }
}
