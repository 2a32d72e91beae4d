using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The base of the tests in which this process plays one program (a dedicated server or a client) beside the program
// started as separate processes on 127.0.0.1: each test starts from what a new program finds, and ends its processes.
public abstract class ProgramTest : IDisposable
{
    protected const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    protected readonly List<GameProcess> processes = new List<GameProcess>();
    protected readonly int port = GameProcess.FreePort();

    protected ProgramTest()
    {
        FreshProgram();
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

    // What one program keeps for its life in statics is cleared, as a new program would find it: also scene handlers
    // of destroyed objects (NetworkSceneManager subscribes once per program).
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

    // A dedicated server in this process, from a server config for this test's port and the given arguments.
    protected void StartServer(params string[] args)
    {
        StartGame(true, null, 0, args);
    }

    // This process started in the Game scene from a config for this test's port (a server's port range reaching
    // morePorts further), up to its first location; beforeStart sees the network manager before it starts.
    protected void StartGame(bool isServer, Action<CustomNetworkManager> beforeStart = null, int morePorts = 0, params string[] args)
    {
        string config = GameProcess.Config(port, isServer);
        File.WriteAllText(config, File.ReadAllText(config).Replace("'portMax': " + port, "'portMax': " + (port + morePorts)));
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        SceneManager.RegisterSceneBuilder("Game", () =>
        {
            bool first = !NetworkManager.singleton;
            Scenes.GameScene.Build();
            if (first)
            {
                typeof(ConfigReader).GetField("args", Private).SetValue(Object.FindObjectOfType<ConfigReader>(), new[] { "host", "-configFile", config }.Concat(args).ToArray());
                beforeStart?.Invoke(Object.FindObjectOfType<CustomNetworkManager>());
            }
        });
        var log = new Queue<string>();
        Application.LogCallback keep = (text, trace, type) => { lock (log) { log.Enqueue(text); } };
        Application.logMessageReceived += keep;
        SceneManager.LoadScene("Game");
        bool started = BackendFixture.StepUntil(() => ClientManager.IsNetworkActiv && SceneManager.GetActiveScene().name == "Location1" && NetworkSceneManager.Instance.SceneIsLoaded(), 40f);
        Application.logMessageReceived -= keep;
        Assert.True(started, $"network {ClientManager.IsNetworkActiv}, scene {SceneManager.GetActiveScene().name}, listening {NetworkManager.singleton?.isNetworkActive} on {NetworkManager.singleton?.networkPort}, server {ClientManager.IsServer}\n" + string.Join("\n", log.Take(60)) + "\n" + string.Join("\n", processes));
    }

    // A client process of this test's server, started in the given scene.
    protected GameProcess Start(string scene = "Game")
    {
        var process = new GameProcess(GameProcess.Config(port, false), null, scene);
        processes.Add(process);
        return process;
    }

    // A client process (through the menu's Play, or straight in the Game scene), once the server has spawned its avatar,
    // the client has confirmed the location and set up its game.
    protected GameProcess Join(bool fromMenu = false)
    {
        int accepted = AvatarManager.Instance.ServerOnlyAvatarList.Count;
        var process = Start(fromMenu ? "Menu" : "Game");
        if (fromMenu)
        {
            Assert.True(process.Shows("Canvas/FirstPanel/Continue"));
            process.Type("click Canvas/FirstPanel/Continue");
            process.Type("click Canvas/DefaultPanel/Play");
        }
        Assert.True(BackendFixture.StepUntil(() => AvatarManager.Instance.ServerOnlyAvatarList.Count > accepted && RemoteClients().All(NetworkSceneManager.Instance.ServerOnlyClientLoadLocation), 40f));
        Assert.True(process.WaitFor("OnClientConnectEvent"));
        return process;
    }

    protected static List<ClientId> RemoteClients()
    {
        return ClientManager.Instance.NetworkClients.Where(client => !client.isLocalPlayer).ToList();
    }

    // Types a chat line until the chat takes it (it ignores lines until the player's own avatar is listed).
    protected static void Say(GameProcess process, string text)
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
}
