using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Enemy
{
    public class HumanoidNPC : BaseNPC
    {
        public NPCList NPCName;
        public HumanoidStatusNPC StatusNpc;
        public Rigidbody NPCRigidbody;

        private void Awake()
        {
            if (!StatusNpc)
                StatusNpc = GetComponent<HumanoidStatusNPC>();
            if (!NPCRigidbody)
                NPCRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// An NPC the location put there is registered on the server; a client shows only the
        /// NPCs the server announces.
        /// </summary>
        private void Start()
        {
            if (!ClientManager.IsNetworkActiv || NPCNetworkManager.Instance.NpcIsRegistered(this))
                return;

            if (ClientManager.IsServer)
                NPCNetworkManager.Instance.NPCRegistration(this);
            else
                PoolManager.Instance.ReturnToPool(this);
        }
    }
}
