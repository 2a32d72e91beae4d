using System;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Anything that takes damage: characters, vehicles, NPCs, body parts and targets.
    /// </summary>
    public class HitEntity : MonoBehaviour
    {
        public enum DamageType
        {
            Bullet
        }

        public Health Health = new Health();
        public bool Dead;
        public float DeadTime;
        public bool Immortal;
        public float LastShootTime;
        // A plain delegate field, not an event, so subclasses can raise it.
        public Action DiedEvent;

        public bool IsDead
        {
            get { return Dead; }
        }

        protected virtual void Start()
        {
            Initialization();
            if (NetworkShootManager.Instance && GetEntityId() != 0)
                NetworkRegistration();
        }

        /// <summary>
        /// The server keeps where each registered entity was, so a shot is tested where its shooter saw the target.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (ClientManager.IsServer && NetworkShootManager.Instance && GetEntityId() != 0)
                NetworkShootManager.Instance.ControllHitEntityPositons(this, transform.position);
        }

        protected virtual void OnDestroy()
        {
            if (NetworkShootManager.Instance)
                NetworkShootManager.Instance.UnregisterHitEntity(this);
        }

        public virtual void Initialization()
        {
            Dead = false;
            Health.Set(Health.Max);
        }

        /// <summary>
        /// Network id shared by every peer; 0 while the entity has none.
        /// </summary>
        public virtual ushort GetEntityId()
        {
            return 0;
        }

        public void NetworkRegistration()
        {
            NetworkShootManager.Instance.RegistryNewNetworkHitEntity(this, GetComponent<Collider>());
        }

        public virtual TelraRio.Weapon.Weapon GetCurrentWeapon()
        {
            return null;
        }

        public virtual void OnHit(DamageType type, HitEntity owner, float damage, Vector3 hitPos, Vector3 hitVector, bool isHeadShot = false, TelraRio.Weapon.Weapon weapon = null)
        {
            if (Dead)
                return;

            SpecifficEffect(hitPos, hitVector);
            if (Immortal)
                return;

            Health.Set(Health.Current - damage);
            if (Health.Current <= 0)
                OnDie(owner, weapon);
        }

        public virtual void SpecifficEffect(Vector3 hitPos, Vector3 direction)
        {
        }

        public void Die()
        {
            if (!Dead)
                OnDie();
        }

        protected virtual void OnDie(HitEntity killer = null, TelraRio.Weapon.Weapon weapon = null)
        {
            Dead = true;
            DeadTime = Time.time;
            Health.Set(0);
            EntityManager.Instance.OnDeath(this);
            DiedEvent?.Invoke();
        }
    }
}
