using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Assets.Code.Common.Firebase;
using Assets.Network.DataServer;
using TelraRio.Character.Stats;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

// The start's tests through the program's own classes: the host loop, the start config, the data-server login
// and the data-server client, beside the backend stand-in.
[Collection("Backend")]
public class StartTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    // The host's frame loop runs the Menu scene until a typed "quit".
    [Fact]
    public void HostLoopShowsTheFirstPanelOnceLoggedInAndQuitEndsIt()
    {
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        bool shown = false;
        var watch = System.Diagnostics.Stopwatch.StartNew();
        System.Action typist = () =>
        {
            shown = UIMenu.Instance && UIMenu.Instance.FirstPanel.activeSelf;
            if (shown || watch.Elapsed.TotalSeconds > 20)
            {
                EngineLoop.Command("quit");
            }
        };
        EngineLoop.EndOfFrameHooks.Add(typist);
        try
        {
            EngineLoop.Run("Menu");
        }
        finally
        {
            EngineLoop.EndOfFrameHooks.Remove(typist);
        }
        Assert.True(shown);
        BackendFixture.Settle();
    }

    // -configFile, -title and -roundCount, then the file's network-params and firebase-params.
    [Fact]
    public void ConfigReaderAppliesArgumentsAndServerConfig()
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, "{'network-params': {'ip': '127.0.0.1', 'port': 7790, 'isServer': true, 'UseAutoDisconnect': true, 'portMin': 7790, 'portMax': 7799, 'maxPlayers': 4, 'ServerToken': 'st', 'CompatibleVersions': ['0.9']}, 'firebase-params': {'UpdateInterval': 7, 'FuncToken': 'ft'}}");
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        // ConfigReader takes the command line when it is made: it is given one before its Awake.
        SceneManager.RegisterSceneBuilder("Menu", () =>
        {
            Scenes.MenuScene.Build();
            typeof(ConfigReader).GetField("args", Private).SetValue(Object.FindObjectOfType<ConfigReader>(), new[] { "host", "-configFile", path, "-title", "Arena", "-roundCount", "3" });
        });
        try
        {
            SceneManager.LoadScene("Menu");
            EngineLoop.Step();
            var connect = ConnectManager.Instance;
            var network = (CustomNetworkManager)NetworkManager.singleton;
            Assert.Equal(ConnectManager.NetworkGameMode.Server, connect.CurrentNetworkGameModeMode);
            Assert.Equal("Arena", connect.ServerTitle);
            Assert.Equal(3, RoundManager.Instance.RoundCountToRestart);
            Assert.Equal(new object[] { 7790, 7790, 7799, 5, "st", "0.9" }, new object[] { network.networkPort, network.PortMin, network.PortMax, network.maxConnections, connect.ServerToken, string.Join(",", connect.CompatibleVersions) });
            Assert.Equal(7f, FirebaseManager.Instance.UpdateInterval);
            Assert.Equal("ft", FirebaseManager.Instance.FuncToken);
        }
        finally
        {
            typeof(ConfigReader).GetField("inited", Private).SetValue(null, false);
            File.Delete(path);
            BackendFixture.NewWorld(BackendFixture.DeadUrl);
        }
    }

    // The first start registers and stores the static login; the next start logs in with it as the same player.
    [Fact]
    public void FirstStartRegistersAndTheNextLogsInAsTheSamePlayer()
    {
        Assert.True(StartMenu(BackendFixture.FunctionsUrl).FirstPanel.activeSelf);
        var stored = StatsProfile.StaticLogin;
        Assert.False(stored.IsDefault);
        BackendFixture.Settle();

        Assert.True(StartMenu(BackendFixture.FunctionsUrl, false).FirstPanel.activeSelf);
        Assert.Equal(stored.Token, StatsProfile.StaticLogin.Token);
        PlayerInfoResponse player = null;
        DataServerManager.GetPlayerInfo(response => player = response);
        Assert.Equal(stored.UserId, player.data.stringId);
        BackendFixture.Settle();
    }

    [Fact]
    public void ADownBackendShowsTheDataServerErrorPanel()
    {
        Assert.True(StartMenu(BackendFixture.DeadUrl).DataServerConnectErrorPanel.activeSelf);
    }

    // A request fails over from a dead data server to the next one.
    [Fact]
    public void RequestFailsOverToTheNextDataServer()
    {
        StartMenu(BackendFixture.FunctionsUrl);
        BackendFixture.Settle();
        DataServerManager.SetDSList(new List<FirebaseManager.DataServerInfo> { Server(1), Server(BackendFixture.DataPort) });
        PlayerInfoResponse player = null;
        DataServerManager.GetPlayerInfo(response => player = response);
        Assert.True(player.IsOk);
        Assert.Equal(BackendFixture.DataPort, DataServerManager.Port);
        BackendFixture.Settle();
    }

    // A request made while disconnected is kept, and run once the lost data server is found again.
    [Fact]
    public void RequestWhileDisconnectedRunsOnceTheDataServerIsFoundAgain()
    {
        StartMenu(BackendFixture.FunctionsUrl);
        BackendFixture.Settle();
        DataServerManager.DataSereverConnected = false;
        PlayerInfoResponse player = null;
        DataServerManager.GetPlayerInfo(response => player = response);
        Assert.Null(player);
        DataServerManager.DataServerConnectionFailed();
        Assert.True(BackendFixture.StepUntil(() => player != null));
        Assert.True(player.IsOk && DataServerManager.DataSereverConnected);
        BackendFixture.Settle();
    }

    // A list holding no usable data server, or none at all, fails the connection without naming a server, and
    // the data server is found again.
    [Fact]
    public void AListWithNoUsableDataServerFailsAndTheDataServerIsFoundAgain()
    {
        StartMenu(BackendFixture.FunctionsUrl);
        BackendFixture.Settle();
        var incompatible = new FirebaseManager.DataServerInfo { ip = BackendFixture.Host, port = 1, version = "0-9" };
        foreach (var list in new[] { new List<FirebaseManager.DataServerInfo> { incompatible }, new List<FirebaseManager.DataServerInfo>() })
        {
            DataServerManager.SetDSList(list);
            Assert.Equal(0, DataServerManager.Port);
            Assert.True(BackendFixture.StepUntil(() => DataServerManager.DataSereverConnected && DataServerManager.Port == BackendFixture.DataPort));
        }
        BackendFixture.Settle();
    }

    private static UIMenu StartMenu(string functionsUrl, bool freshPrefs = true)
    {
        BackendFixture.NewWorld(functionsUrl, freshPrefs);
        SceneManager.LoadScene("Menu");
        BackendFixture.StepUntil(() => UIMenu.Instance && (UIMenu.Instance.FirstPanel.activeSelf || UIMenu.Instance.DataServerConnectErrorPanel.activeSelf));
        return UIMenu.Instance;
    }

    private static FirebaseManager.DataServerInfo Server(int port)
    {
        return new FirebaseManager.DataServerInfo { ip = BackendFixture.Host, port = port, version = "1-0" };
    }
}
