/*
 * Counts a launched projectile down to its blast and, on the server or offline, damages what lies
 * in range before pooling it. Init must run first: it stores damage and owner, restarts
 * DetonateTimer from DetonateTime and sets the Rigidbody's velocity along the object's forward.
 * Update lowers the timer each frame, and once it reaches zero Explode runs. Explode overlaps a
 * sphere of Radius, pushes each still-static PseudoDynamicObject away with a force scaled by
 * damage, and hits each HitEntity. Every copy, networked client or not, goes back to PoolManager
 * on that same frame.
 */
using System.Collections.Generic;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// A rocket or grenade that explodes when DetonateTimer runs out. Only the server (or an
    /// offline game) deals the blast damage; clients just remove their copy.
    /// </summary>
    public class Projectile : MonoBehaviour
    {
        public enum Kind
        {
            Launcher,
            Rocket,
            HeliRocket
        }

        public Kind ProjectileKind;
        public float DetonateTime = 3f;
        public float DetonateTimer;
        public float Radius = 4f;
        public HitEntity.DamageType DamageType;

        private float damage;
        private HitEntity owner;

        public void Init(float damage, float speed, HitEntity owner)
        {
            this.damage = damage;
            this.owner = owner;
            DetonateTimer = DetonateTime;
            var body = GetComponent<Rigidbody>();
            if (body)
                body.velocity = transform.forward * speed;
        }

        private void Update()
        {
            DetonateTimer -= Time.deltaTime;
            if (DetonateTimer > 0)
                return;

            if (ClientManager.IsServer || !ClientManager.IsNetworkActiv)
                Explode();
            PoolManager.Instance.ReturnToPool(gameObject);
        }

        private void Explode()
        {
            var hit = new List<HitEntity>();
            foreach (var collider in Physics.OverlapSphere(transform.position, Radius))
            {
                // A prop is static until the first blast throws it.
                var prop = collider.GetComponentInParent<PseudoDynamicObject>();
                if (prop && !prop.AlreadyDynamic)
                    prop.ReplaceOnDynamic((prop.transform.position - transform.position).normalized * damage, transform.position);

                var entity = collider.GetComponentInParent<HitEntity>();
                // One entity can own several colliders under a shared parent, so the list makes it
                // take damage once per blast rather than once per collider.
                if (!entity || hit.Contains(entity))
                    continue;
                hit.Add(entity);
                entity.OnHit(DamageType, owner, damage, entity.transform.position, entity.transform.position - transform.position);
            }
        }
    }
}
