/*
 * Extends UNet's NetworkManager to forward connection lifecycle events to ClientManager.
 * Disconnects are matched by connection id to entries in ClientManager.NetworkClients and
 * reported. Start callbacks record whether this process is the server, and stop callbacks raise
 * the network-disconnect event. Stopping the server also destroys any matchmaker match and quits
 * the application, while stopping a client returns it to the menu scene.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using TelraRio.Network;
using UnityEngine.Networking.Match;

namespace TelraRio.Network
{
    public class CustomNetworkManager : NetworkManager
    {
        public int PortMin;
        public int PortMax;
        public int MaxPlayerPerRoomEver = 16;

        private ClientManager clientManager
        {
            get { return ClientManager.Instance; }
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            // On the server, every matching client is processed, and only a local player's
            // disconnect raises the global event.
            if (ClientManager.IsServer)
            {
                for (int i = 0; i < clientManager.NetworkClients.Count; i++)
                {
                    var client = clientManager.NetworkClients[i];
                    // Clients are matched here by connectionToServer, while OnServerDisconnect
                    // matches by connectionToClient.
                    if (client.UnityClient.connectionToServer.connectionId.Equals(conn.connectionId))
                    {
                        clientManager.OnClientDisconnect(client);
                        if (client.isLocalPlayer)
                            clientManager.InvokeOnNetworkDisconnect();
                    }
                }
            }
            else
            {
                // A process that is not the server raises the event for any disconnect.
                clientManager.InvokeOnNetworkDisconnect();
            }

            base.OnClientDisconnect(conn);
        }
        public override void OnServerDisconnect(NetworkConnection conn)
        {
            for (int i = 0; i < clientManager.NetworkClients.Count; i++)
            {
                var client = clientManager.NetworkClients[i];
                if (client.UnityClient.connectionToClient.connectionId.Equals(conn.connectionId))
                {
                    clientManager.OnClientDisconnect(client);
                    if (client.isLocalPlayer)
                        clientManager.InvokeOnNetworkDisconnect();
                }
            }

            base.OnServerDisconnect(conn);
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
            // ClientManager is told its role only after the base start has run; OnStartClient does
            // the same with false.
            ClientManager.Instance.ProceedIsServer(true);
        }

        public override void OnDropConnection(bool success, string extendedInfo)
        {
            base.OnDropConnection(success, extendedInfo);
        }

        public override void OnStartClient(NetworkClient client)
        {
            base.OnStartClient(client);
            ClientManager.Instance.ProceedIsServer(false);
        }

        public override void OnStopHost()
        {
            clientManager.InvokeOnNetworkDisconnect();
            base.OnStopHost();
        }
        public override void OnStopServer()
        {
            // DestroyMatch is attempted only when a matchmaker is present.
            if (matchMaker)
            {
                ConnectManager.Instance.DestroyMatch(matchInfo, null, string.Empty);
            }
            clientManager.InvokeOnNetworkDisconnect();

            base.OnStopServer();

            // The application quits after the base cleanup, so stopping the server ends the
            // process.
            Application.Quit();
        }

        public override void OnStopClient()
        {
            clientManager.InvokeOnNetworkDisconnect();
            base.OnStopClient();
            // The menu scene is loaded after the disconnect event and the base stop have both run.
            NetworkSceneManager.Instance.ClientLoadMenuScene(false);
        }
    }
}
