/*
 * Measures round-trip latency with numbered ping messages and keeps clients in step with a
 * wrapping server clock. The server pings every client every SendInterval seconds and records the
 * send time. A receiver that has no record of a number stores the arrival time and answers. A
 * receiver that has one treats the message as the reply, sets that client's latency and drops the
 * record. Stale records are pruned after each message. Subscriptions start only once the client
 * manager raises its network-active event.
 */
using TelraRio.Network.Shooting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelraRio.Network
{
    public class PingChecker : MonoBehaviour
    {
        /// <summary>
        /// Maps each client's ping number to the local time it was sent or first seen. An entry is
        /// removed when its reply arrives, on disconnect, or once it is older than MaxDelayTime.
        /// </summary>
        private Dictionary<ClientId, Dictionary<int, DateTime>> PingStates = new Dictionary<ClientId, Dictionary<int, DateTime>>();
        private const int MaxValueIncrementalIndicator = 200;
        private const double MaxDelayTime = 1500;
        private static float currentServerTimeIncrement;

        public float SendInterval;

        private ushort IncrementalIndicator;

        /// <summary>
        /// On the server this is level time wrapped by PositionsLifeTime. On a client it is the
        /// value last received from the server, advanced locally in FixedUpdate.
        /// </summary>
        public static float ServerTimeIncrement { get { return ClientManager.IsServer == false ?
                currentServerTimeIncrement : (Time.timeSinceLevelLoad % NetworkShootManager.PositionsLifeTime); } }

        public void Awake()
        {
            ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        }

        public void OnNetworkActive()
        {
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
            ClientManager.Instance.OnClientDisconnectEvent += OnClientDisconnect;

            ClientManager.Instance.SubscribeToMessageActionFromAllClients(ReceivePingMessage, typeof(NStatePing), true);

            if (ClientManager.IsServer)
            {
                StartCoroutine(PingSender());
            }
        }

        public void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, ReceivePingMessage, typeof(NStatePing), true);
        }

        public void OnClientDisconnect(ClientId client)
        {
            PingStates.Remove(client);
        }

        public void ReceivePingMessage(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            NStatePing pingMessage = (NStatePing)stateEntity;
            if (!PingStates.ContainsKey(client))
                PingStates.Add(client, new Dictionary<int, DateTime>());
            if (PingStates[client].ContainsKey(pingMessage.IncrementalIndicator))
            {
                TimeSpan timeDiff = DateTime.Now.Subtract(PingStates[client][pingMessage.IncrementalIndicator]);
                // When the server gets a client's answer, it echoes it back. The client, which
                // recorded the first ping, can then time the same number and set its own latency.
                // The client does not echo again, which ends the exchange.
                if (!fromServer)
                {
                    ClientManager.Instance.SendMessageToClient(client, pingMessage, Channel.Unreliable);
                }
                client.UnityClient.SetLatency((float)timeDiff.TotalMilliseconds);

                PingStates[client].Remove(pingMessage.IncrementalIndicator);
            }
            else
            {
                // A number not seen yet is a new ping, so its arrival time is stored to time the
                // returning echo.
                PingStates[client].Add(pingMessage.IncrementalIndicator, DateTime.Now);

                NStatePing pingAnswerMessage =
                                            new NStatePing()
                                            {
                                                IncrementalIndicator = pingMessage.IncrementalIndicator
                                            };

                if (!ClientManager.IsServer)
                {
                    if (fromServer)
                    {
                        currentServerTimeIncrement = pingMessage.ServerTimeIncrement;
                    }
                }

                ClientManager.Instance.SendMessageToServer(pingAnswerMessage, Channel.Unreliable);
            }

            ClearList(client);
        }

        private void ClearList(ClientId client)
        {
            // Pruning by age stops pings with lost replies from piling up. It runs after every
            // message from that client.
            List<int> ids = PingStates[client].Where(times => DateTime.Now.Subtract(times.Value).TotalMilliseconds > MaxDelayTime).Select(times => times.Key).ToList();

            foreach (int id in ids)
            {
                PingStates[client].Remove(id);
            }
        }

        private void SendPingMessage()
        {
            foreach (var client in ClientManager.Instance.NetworkClients)
            {
                if (!PingStates.ContainsKey(client))
                    PingStates.Add(client, new Dictionary<int, DateTime>());
                // The number may still be held from an earlier cycle of the counter. It is dropped
                // so that Add does not throw on a duplicate key.
                if (PingStates[client].ContainsKey(IncrementalIndicator))
                    PingStates[client].Remove(IncrementalIndicator);

                NStatePing pingMessage =
                    ClientManager.IsServer ?
                                            new NStatePing()
                                            {
                                                IncrementalIndicator = IncrementalIndicator,
                                                ServerTimeIncrement = Time.timeSinceLevelLoad % NetworkShootManager.PositionsLifeTime
                                            }
                                            :
                                            new NStatePing()
                                            {
                                                IncrementalIndicator = IncrementalIndicator
                                            };

                PingStates[client].Add(pingMessage.IncrementalIndicator, DateTime.Now);

                ClientManager.Instance.SendMessageToClient(client, pingMessage, Channel.Unreliable);
            }

            // Numbers run from 0 through 200, 201 in all, then wrap to 0.
            IncrementalIndicator++;

            if (IncrementalIndicator > MaxValueIncrementalIndicator)
                IncrementalIndicator = 0;
        }

        IEnumerator PingSender()
        {
            while (true)
            {
                SendPingMessage();
                // Real time is used, so the interval ignores Time.timeScale.
                yield return new WaitForSecondsRealtime(SendInterval);
            }
        }

        private void FixedUpdate()
        {
            if (!ClientManager.IsServer)
            {
                // Clients advance their copy of the server clock by frame time and wrap it at
                // PositionsLifeTime, matching the server's modulo, until the next server ping
                // overwrites it.
                currentServerTimeIncrement += Time.deltaTime % NetworkShootManager.PositionsLifeTime;
                if (currentServerTimeIncrement > NetworkShootManager.PositionsLifeTime)
                {
                    currentServerTimeIncrement = currentServerTimeIncrement % NetworkShootManager.PositionsLifeTime;
                }
            }
        }

    }
}
