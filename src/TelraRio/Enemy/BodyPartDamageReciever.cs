/*
 * Lets a body part's own collider stand in for its owner. It reports the owner's entity id and
 * registers with the network shoot manager when that id is nonzero. It forwards each hit to the
 * owner with the damage scaled and the head flag added.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace TelraRio.Enemy
{
    /// <summary>
    /// A body part collider that passes hits on to its owner, scaled by DamageCounter.
    /// </summary>
    public class BodyPartDamageReciever : HitEntity
    {
        public HitEntity RerouteEntity;
        public float DamageCounter = 1f;
        public bool IsHead;
        public bool SaveRecieverPositions;

        protected override void Start()
        {
            if (NetworkShootManager.Instance && RerouteEntity && RerouteEntity.GetEntityId() != 0)
                NetworkShootManager.Instance.RegistryHitReciever(this, GetComponent<Collider>());
        }

        public override ushort GetEntityId()
        {
            return RerouteEntity ? RerouteEntity.GetEntityId() : (ushort)0;
        }

        public override void OnHit(DamageType type, HitEntity owner, float damage, Vector3 hitPos, Vector3 hitVector, bool isHeadShot = false, TelraRio.Weapon.Weapon weapon = null)
        {
            if (RerouteEntity)
                RerouteEntity.OnHit(type, owner, damage * DamageCounter, hitPos, hitVector, isHeadShot || IsHead, weapon);
        }
    }
}
