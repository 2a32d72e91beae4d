/*
 * Init schedules the blast's return to the pool after LifeTime on every side, then, only on the
 * server, deals the full Damage once to each HitEntity that has a collider within Radius.
 */
using System.Linq;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Pooled blast: on the server it damages everything in Radius except the ignored objects.
    /// </summary>
    public class VehicleExplosion : MonoBehaviour
    {
        public float Damage = 100f;
        public float Radius = 5f;
        public float LifeTime = 3f;
        public HitEntity.DamageType DamageType;

        public void Init(GameObject[] ignored, HitEntity owner)
        {
            PoolManager.Instance.ReturnToPoolWithDelay(gameObject, LifeTime);
            if (!ClientManager.IsServer)
                return;

            var hit = new System.Collections.Generic.List<HitEntity>();
            foreach (var collider in Physics.OverlapSphere(transform.position, Radius))
            {
                var entity = collider.GetComponentInParent<HitEntity>();
                // ignored must not be null; an entity with several colliders is hit only once, and
                // the hit direction runs from the blast centre to the entity.
                if (!entity || hit.Contains(entity) || ignored.Contains(entity.gameObject))
                    continue;
                hit.Add(entity);
                entity.OnHit(DamageType, owner, Damage, entity.transform.position, entity.transform.position - transform.position);
            }
        }
    }
}
