// Not a Unity type: the engine loop calls PollAll once a frame, before Update, to run UNet's network events on the main thread.
using System;
using System.Collections.Generic;
using LiteNetLib;

namespace UnityEngine.Networking
{
    public static class NetworkTransportLoop
    {
        internal const string ConnectionKey = "UNet";
        internal static readonly List<NetManager> hosts = new List<NetManager>();
        // Host mode: messages to the in-process client, delivered one frame later as UNet's local client does.
        internal static readonly Queue<Action> localEvents = new Queue<Action>();

        public static void PollAll()
        {
            // An exception in a handler is logged; the events after it run on the next poll.
            foreach (NetManager host in hosts.ToArray())
            {
                Run(host.PollEvents);
            }
            for (int count = localEvents.Count; count > 0; count--)
            {
                Run(localEvents.Dequeue());
            }
        }

        // A new world (EngineLoop.Reset) finds the network as a new process would: no server, no open host, nothing queued.
        internal static void Reset()
        {
            NetworkServer.Shutdown();
            foreach (NetManager host in hosts.ToArray())
            {
                StopHost(host);
            }
            localEvents.Clear();
            NetworkTransport.connections.Clear();
            ClientScene.objects.Clear();
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static NetManager CreateHost(EventBasedNetListener listener, uint disconnectTimeout)
        {
            var host = new NetManager(listener)
            {
                AutoRecycle = true,
                IPv6Enabled = false,
                DisconnectTimeout = (int)disconnectTimeout
            };
            hosts.Add(host);
            return host;
        }

        internal static void StopHost(NetManager host)
        {
            hosts.Remove(host);
            host.Stop(true);
        }
    }
}
