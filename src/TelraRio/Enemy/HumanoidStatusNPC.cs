using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Enemy
{
    /// <summary>
    /// Health and death of a humanoid NPC, which leaves a ragdoll when it dies.
    /// </summary>
    public class HumanoidStatusNPC : HitEntity
    {
        public GameObject RagdollPrefab;
        public GameObject CurrentRagdoll;
        public WakeUper CurrentWakeUper;

        public override ushort GetEntityId()
        {
            var npc = GetComponent<HumanoidNPC>();
            return NPCNetworkManager.Instance && NPCNetworkManager.Instance.NpcIsRegistered(npc) ? NPCNetworkManager.Instance.GetNpcId(npc) : (ushort)0;
        }

        public Transform GetRagdollHips()
        {
            var hips = CurrentRagdoll ? CurrentRagdoll.GetComponentInChildren<Rigidbody>() : null;
            return hips ? hips.transform : null;
        }

        /// <summary>
        /// Switches the NPC's colliders on or off; switching on also revives a pooled NPC.
        /// </summary>
        public void DisableEnableComponets(bool enable)
        {
            foreach (var collider in GetComponentsInChildren<Collider>())
                collider.enabled = enable;
            if (enable)
            {
                // A revived NPC's old ragdoll has gone back to the pool.
                CurrentRagdoll = null;
                Initialization();
            }
        }

        protected override void OnDie(HitEntity killer = null, TelraRio.Weapon.Weapon weapon = null)
        {
            base.OnDie(killer, weapon);
            if (!RagdollPrefab || CurrentRagdoll)
                return;

            CurrentRagdoll = PoolManager.Instance.GetFromPool(RagdollPrefab);
            CurrentRagdoll.transform.position = transform.position;
            CurrentRagdoll.transform.rotation = transform.rotation;
        }
    }
}
