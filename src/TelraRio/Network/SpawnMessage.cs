/*
 * Covers spawn messages that carry one id. A priority controller keeps a confirmed flag per
 * client, giving priority 1 to unconfirmed clients and 0 once confirmed, and while enabled it
 * resets the flags on client connect, reconnect and disconnect. An abstract processor builds
 * outgoing messages from GetId and keeps the last received one so it can be re-applied later.
 */
using System.Collections.Generic;
using System.Linq;

namespace TelraRio.Network
{
    public class SpawnMessage : IEncodable
    {
        public ushort Id;
    }

    public class SpawnMessagePriorityController : NPriorityController
    {
        private readonly Dictionary<ClientId, bool> confirmsList = new Dictionary<ClientId, bool>();

        /// <summary>
        /// The first confirmation from a client only registers it as unconfirmed. Later ones set
        /// the flag to the result of ServerOnlyClientLoadLocation for that client, so at least two
        /// confirmations are needed to reach priority 0.
        /// </summary>
        public virtual void OnConfirmRecievedAction(ClientId client)
        {
            if (!confirmsList.ContainsKey(client))
            {
                AddToConfirmList(client);
            }
            else
            {
                confirmsList[client] = NetworkSceneManager.Instance.ServerOnlyClientLoadLocation(client);
            }
        }

        public virtual void ClearConfirm(ClientId client)
        {
            if (!confirmsList.ContainsKey(client))
            {
                return;
            }
            confirmsList[client] = false;
        }

        public void ClearConfirm()
        {
            // Keys are copied first because ClearConfirm(key) writes into the dictionary, which
            // would invalidate an enumerator over Keys.
            var keys = confirmsList.Keys.ToArray();

            foreach (var key in keys)
            {
                ClearConfirm(key);
            } 
        }

        public bool IsClientRecieveConfirmed(ClientId client)
        {
            return confirmsList.ContainsKey(client) && confirmsList[client];
        }

        protected override bool IsAvaibleAccumulatePriority(ClientId client)
        {
            return true;
        }

        protected override float GetPriorityForPlayer(ClientId client)
        {
            if (!confirmsList.ContainsKey(client))
            {
                AddToConfirmList(client);
            }
            // Unknown clients are added as unconfirmed, so a new client gets 1 and keeps it until
            // confirmed.
            return confirmsList[client] ? 0 : 1;
        }

        private void AddToConfirmList(ClientId client)
        {
            confirmsList.Add(client, false);
        }

        protected void OnDisable()
        {
            ClearConfirm();
            if (null != ClientManager.Instance)
            {
                ClientManager.Instance.OnClientReconnectEvent -= ClearConfirm;
                ClientManager.Instance.OnClientConnectEvent -= ClearConfirm;
                ClientManager.Instance.OnClientDisconnectEvent -= ClearConfirm;
            }
        }

        private void OnEnable()
        {
            ClientManager.Instance.OnClientReconnectEvent += ClearConfirm;
            ClientManager.Instance.OnClientConnectEvent += ClearConfirm;
            ClientManager.Instance.OnClientDisconnectEvent += ClearConfirm;
        }

        protected override void SpawnPriorityControllerInit()
        {}
    }

    public abstract class SpawnMessageProcessor<T> : BaseNStateProcessor where T : SpawnMessage, new()
    {
        protected T LastSpawnMessage;

        public override IEncodable BaseGetEntity()
        {
            return new T()
            {
                Id = GetId()
            };
        }

        public override void BaseApplyEntity(IEncodable entity)
        {
            // An entity that is not a T gives null here, which ApplyLastSpawnMessage then skips.
            LastSpawnMessage = entity as T;
        }

        public void ApplyLastSpawnMessage()
        {
            if (null == LastSpawnMessage)
                return;
            // Calls the virtual method so a subclass override re-applies the stored message; the
            // base version just stores it again.
            BaseApplyEntity(LastSpawnMessage);
        }
        public override bool IsClientSpecific() { return false; }
        public override System.Type GetEntityType()
        {
            return typeof(T);
        }

    }
}
