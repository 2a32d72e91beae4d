/*
 * Provides acknowledged delivery on top of unreliable sends. On the server, a RelibleSender is
 * kept for each pending message and resends it to each target client on a fixed interval from
 * FixedUpdate, stopping once every target has confirmed or left. Clients answer with a
 * ConfirmMessage naming the encoder id of the message type. Once the network is active, the server
 * receives these, and ReceiveConfirmMessage routes them through the subscribers table to each
 * sender's RecieveConfirmState. Awake must set Instance before any sender is built, since senders
 * subscribe through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelraRio.Network
{
    public class ConfirmManager : MonoBehaviour
    {
        public delegate void CallbackConfirmMessage(ClientId client, ConfirmMessage confirmMessage);
        public delegate bool ConfirmChecker(ConfirmMessage confirmMessage, IEncodable message);
        public static ConfirmManager Instance;

        /// <summary>
        /// Keyed by the encoder id of a message type, with one multicast delegate per id; the value
        /// may become null once every sender for that type unsubscribes.
        /// </summary>
        private readonly Dictionary<byte, CallbackConfirmMessage> subscribers = new Dictionary<byte, CallbackConfirmMessage>();

        /// <summary>
        /// Pending senders; finished ones are removed at the end of each FixedUpdate.
        /// </summary>
        private List<RelibleSender> RelibleSenders = new List<RelibleSender>();

        /// <summary>
        /// The key gets a null entry first because the -= below reads the current value through the
        /// indexer, which throws on a missing key. Removing before adding means subscribing the
        /// same callback twice still leaves one registration, since removing an absent delegate has
        /// no effect.
        /// </summary>
        public void SubscribeToConfirmMessage(byte targetAdapterId, CallbackConfirmMessage callback)
        {
            if (!subscribers.ContainsKey(targetAdapterId))
            {
                subscribers.Add(targetAdapterId, null);
            }
            subscribers[targetAdapterId] -= callback;
            subscribers[targetAdapterId] += callback;
        }

        public void SendConfirmMessageToServer(byte targetAdapterId, ushort objectId)
        {
            var confirmMessage = new ConfirmMessage
            {
                TargetAdapterId = targetAdapterId,
                ObjectId = objectId
            };

            // Confirmations go unreliably; for messages queued through a RelibleSender, a lost
            // confirmation is covered by the server resending until one arrives.
            ClientManager.Instance.SendMessageToServer(confirmMessage, Channel.Unreliable);
        }

        public void SendConfirmMessageToClient(byte targetAdapterId, ushort objectId, ClientId targetClient)
        {
            var confirmMessage = new ConfirmMessage
            {
                TargetAdapterId = targetAdapterId,
                ObjectId = objectId
            };

            ClientManager.Instance.SendMessageToClient(targetClient, confirmMessage, Channel.Unreliable);
        }
        /// <summary>
        /// Tracks one message and a confirmed flag per target client. It registers for the encoder
        /// id of the message's type, so every confirmation for that type reaches every sender of
        /// that type, and the checker decides whether it matches this message.
        /// </summary>
        private class RelibleSender
        {
            public bool SendEnd = false;
            private float lastTime;
            private IEncodable message;
            private float deltaTime;
            private Channel curChannel;
            private Action action;
            private ConfirmChecker checker;
            /// <summary>
            /// Filled when the sender is built: clients that connect later are never added, and
            /// entries are never removed, only marked true.
            /// </summary>
            private readonly Dictionary<ClientId, bool> confirmList = new Dictionary<ClientId, bool>();

            public RelibleSender(IEncodable encodable, float sendDeltaTime, Channel channel, ConfirmChecker confirmChecker, Action onSend)
            {
                message = encodable;
                deltaTime = sendDeltaTime;
                lastTime = Time.unscaledTime;
                curChannel = channel;
                action = onSend;
                checker = confirmChecker;
                // Local players are left out, so a server whose only client is local gets an empty
                // list and ends on its first due tick.
                foreach (var clientId in ClientManager.Instance.NetworkClients)
                {
                    if (!clientId.isLocalPlayer)
                        confirmList.Add(clientId, false);
                }

                Instance.SubscribeToConfirmMessage(DataEncoder.Instance.GetEncoderIdByType(encodable.GetType()),
                    RecieveConfirmState);
            }

            public RelibleSender(IEncodable encodable, ClientId clientToSend, float sendDeltaTime, Channel channel, ConfirmChecker confirmChecker, Action onSend)
            {
                // A null target ends the sender at once: SendEnd is set, no subscription is made,
                // and FixedUpdate removes it on the next pass.
                if (clientToSend == null)
                {
                    EndSend();
                    return;
                }
                message = encodable;
                deltaTime = sendDeltaTime;
                lastTime = Time.unscaledTime;
                curChannel = channel;
                action = onSend;
                checker = confirmChecker;
                confirmList = new Dictionary<ClientId, bool>();
                confirmList.Add(clientToSend, false);

                Instance.SubscribeToConfirmMessage(DataEncoder.Instance.GetEncoderIdByType(encodable.GetType()),
                    RecieveConfirmState);
            }

            public IEncodable Message => message;

            public void TrySend()
            {
                // The first send happens only after one full interval, since lastTime starts at
                // construction. With a delta of 0.5 s, a sender created at t=10 first sends at the
                // first FixedUpdate at or after t=10.5, then every 0.5 s.
                if (Time.unscaledTime - lastTime < deltaTime || SendEnd) return;

                lastTime = Time.unscaledTime;
                var allSended = true;
                for (var j = 0; j < confirmList.Count; j++)
                {
                    // Keys are walked by index with ElementAt rather than foreach because the loop
                    // writes into the dictionary, which would invalidate a foreach enumerator.
                    var client = confirmList.Keys.ElementAt(j);
                    // Clients that are null or no longer connected count as confirmed, so a
                    // disconnect cannot keep the sender alive indefinitely.
                    if (client == null || !ClientManager.Instance.NetworkClients.Contains(client))
                    {
                        confirmList[client] = true;
                    }

                    if (!confirmList[client])
                    {
                        ClientManager.Instance.SendMessageToClient(client, message, curChannel);
                        allSended = false;
                    }
                }

                // Ends only on a tick where nothing was sent, meaning every target has confirmed
                // or left.
                if (allSended) EndSend();
            }

            private void RecieveConfirmState(ClientId client, ConfirmMessage confirmMessage)
            {
                // Confirmations from clients outside this sender's list are ignored; with
                // DefaultConfirmChecker any confirmation carrying the type's adapter id counts,
                // whatever its ObjectId.
                if (confirmList.ContainsKey(client) && checker(confirmMessage, message))
                {
                    confirmList[client] = true;
                }
            }

            private void EndSend()
            {
                // The onSend callback runs when delivery finishes, or at once for a null target,
                // not when the message is first sent.
                if (null != action) action();
                SendEnd = true;
                // A finished sender leaves its adapter's subscribers; one for a null target never joined them.
                if (null != message)
                    Instance.subscribers[DataEncoder.Instance.GetEncoderIdByType(message.GetType())] -= RecieveConfirmState;
            }
        }

        public void ReliableSendToClient(IEncodable message, ClientId client, float sendDeltaTime, Channel channel, ConfirmChecker checker)
        {
            // Only the server queues senders; on a client this call does nothing.
            if (!ClientManager.IsServer)
                return;
            RelibleSenders.Add(new RelibleSender(message, client, sendDeltaTime, channel, checker, null));
        }

        public void RelibleSendAllClentSingle(IEncodable message, float sendDeltaTime, Channel channel, ConfirmChecker checker)
        {
            // Skips queuing when a pending sender already holds a message equal to this one by its
            // Equals, so repeated calls while one is pending do not stack.
            foreach (var sender in RelibleSenders)
            {
                if (sender.Message != null && sender.Message.Equals(message))
                    return;
            }
            RelibleSendAllClent(message, sendDeltaTime, () => { }, channel, checker);
        }
        public void RelibleSendAllClentSingle(IEncodable message, float sendDeltaTime, Channel channel)
        {
            RelibleSendAllClentSingle(message, sendDeltaTime, channel, DefaultConfirmChecker);
        }

        public void RelibleSendAllClent(IEncodable message, float sendDeltaTime, Channel channel)
        {
            RelibleSendAllClent(message, sendDeltaTime, () => { }, channel, DefaultConfirmChecker);
        }

        public void RelibleSendAllClent(IEncodable message, float sendDeltaTime, Action onSend, Channel channel)
        {
            RelibleSendAllClent(message, sendDeltaTime, onSend, channel, DefaultConfirmChecker);
        }

        public void RelibleSendAllClent(IEncodable message, float sendDeltaTime, Action onSend, Channel channel, ConfirmChecker confirmChecker)
        {
            if (!ClientManager.IsServer)
                return;
            RelibleSenders.Add(new RelibleSender(message, sendDeltaTime, channel, confirmChecker, onSend));
        }

        /// <summary>
        /// Accepts any confirmation, leaving adapter-id routing as the only filter.
        /// </summary>
        private bool DefaultConfirmChecker(ConfirmMessage confirmMessage, IEncodable message)
        {
            return true;
        }
        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// If the network is already active the hookup happens at once; otherwise it waits for the
        /// activation event.
        /// </summary>
        private void Start()
        {
            if (ClientManager.IsNetworkActiv)
            {
                OnNetworkActive();
            }
            else
            {
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
            }
        }

        private void OnNetworkActive()
        {
            // On a client nothing is subscribed, so only the server processes confirmations;
            // ReceiveConfirmMessage is registered for all clients and again for each client as it
            // connects.
            if (!ClientManager.IsServer)
                return;
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(ReceiveConfirmMessage, typeof(ConfirmMessage), true);
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, ReceiveConfirmMessage, typeof(ConfirmMessage), true);
        }

        private void ReceiveConfirmMessage(IEncodable state, ClientId client, bool fromServer)
        {
            var message = state as ConfirmMessage;
            if (null == message)
                return;

            if (subscribers.ContainsKey(message.TargetAdapterId))
            {
                // The entry can be null after its last sender unsubscribed, hence the
                // null-conditional invoke.
                subscribers[message.TargetAdapterId]?.Invoke(client, message);
            }
        }

        private void FixedUpdate()
        {
            // Indexed loop; finished senders are removed only after all have had their tick, so
            // the list does not change mid-loop.
            for (var i = 0; i < RelibleSenders.Count; i++)
            {
                RelibleSenders[i].TrySend();
            }

            RelibleSenders.RemoveAll(item => item.SendEnd);
        }
    }
}
