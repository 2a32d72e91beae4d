using Assets.Code.Common.Firebase;
using Assets.Network.DataServer;
using TelraRio.Network;
using UnityEngine.Networking;
using UnityEngine;

namespace Scenes
{
    /// <summary>
    /// The network-root GameObject of the first scene. UNet's NetworkManager keeps it across loads, so a later
    /// scene builds no copy: a copy's components would take the singletons over for the frame it lives.
    /// </summary>
    public static class NetworkRoot
    {
        public static CustomNetworkManager Build()
        {
            if (NetworkManager.singleton)
            {
                return (CustomNetworkManager)NetworkManager.singleton;
            }
            var root = new GameObject("NetworkManager");
            // Kept with the root: ConfigReader sets its round count and ClientManager reaches it while a scene unloads.
            root.AddComponent<RoundManager>();
            // ConfigReader sets the bot's behaviour from the config in its Awake.
            root.AddComponent<PlayerControllerSimulator>();
            // ConfigReader's Awake must run before ConnectManager's, which reads the mode it sets.
            root.AddComponent<ConfigReader>();
            var networkManager = root.AddComponent<CustomNetworkManager>();
            networkManager.networkAddress = "127.0.0.1";
            networkManager.networkPort = 7777;
            networkManager.PortMin = 7777;
            networkManager.PortMax = 7786;
            networkManager.maxConnections = networkManager.MaxPlayerPerRoomEver + 1;
            networkManager.playerPrefab = EngineLoop.NewPrefab("Client");
            networkManager.playerPrefab.AddComponent<NetworkIdentity>();
            networkManager.playerPrefab.AddComponent<Client>();

            root.AddComponent<ClientManager>().MenuSceneName = Constants.Scenes.Menu.ToString();
            var connectManager = root.AddComponent<ConnectManager>();
            connectManager.CurrentVersion = "1.0";
            connectManager.DataServerCompatibleApiVersion = "1-0";
            connectManager.LoginType = DataServerLoginType.Token;
            root.AddComponent<FirebaseManager>();
            // Kept with the root: the client shows the ad banner once it leaves a match.
            root.AddComponent<AdsManager>();
            // Kept with the root, so a client started in the Game scene has the nicks a first login draws from and
            // keeps its nickname across location loads.
            root.AddComponent<PlayerAccountInfoManager>().RandomNicks = new[] { "Rookie", "Ranger", "Falcon", "Nomad" };
            GameRounds.AddStuff(root);
            var sceneManager = root.AddComponent<NetworkSceneManager>();
            sceneManager.FirstLocation = Locations.Location1;
            sceneManager.LocationSettingses = new NetworkSceneManager.LocationSettings[0];
            return networkManager;
        }
    }
}
