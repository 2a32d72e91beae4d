/*
 * Syncs a projectile. The host gives it an Id from IdManager in Start, and clients use the Id they
 * are assigned. GetEntity adds the projectile kind and detonate timer to the base state.
 * ApplyEntity runs the base gap bookkeeping and then copies the velocity and detonate timer
 * directly. On clients, Update calls SimpleSync to ease toward the received pose. DeInit removes
 * the projectile from NetworkShootManager's tables, clears the Id on clients and detaches the
 * client.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network.Shooting;
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Network
{
    public class ProjectileStateProcessor : NStateProcessor<ProjectileState>, IInitable
    {
        /// <summary>
        /// A value of 0 means no entry in ClientSpawnedProjectiles, as DeInit checks.
        /// </summary>
        public byte InitialId;
        public ushort Id;

        Projectile projectileObject;
        Rigidbody projectileRigidbody;


        public override ushort GetId()
        {
            return Id;
        }

        public override ProjectileState GetEntity()
        {
            ProjectileState state = base.GetEntity();
            state.Kind = projectileObject.ProjectileKind;
            state.DetonateTime = projectileObject.DetonateTimer;

            return state;
        }

        public override void ApplyEntity(ProjectileState entity)
        {
            base.ApplyEntity(entity);

            GetRigidbody().velocity = entity.Velocity;
            // The detonate timer is taken straight from the host value.
            projectileObject.DetonateTimer = entity.DetonateTime;
        }

        protected override void OnTimeoutAction()
        {
        }

        public override Rigidbody GetRigidbody()
        {
            // Resolved lazily, so this works even when called before Start has cached the
            // components.
            if (projectileRigidbody == null && GetProjectileObject() != null)
            {
                projectileRigidbody = projectileObject.GetComponent<Rigidbody>();
            }

            // Falls back to the base null when the Projectile has no Rigidbody.
            return projectileRigidbody == null ? base.GetRigidbody() : projectileRigidbody;
        }

        public void Init()
        {


        }

        public void DeInit()
        {
            // The removal is keyed by GetId, so it has to run before the client Id is reset below.
            NetworkShootManager.Instance.ProjectilesProcessors.Remove(GetId());

            if (InitialId != 0)
            {
                NetworkShootManager.Instance.ClientSpawnedProjectiles.Remove(InitialId);
            }

            if (!ClientManager.IsServer)
            {
                Id = 0;
            }

            SetClient(null);
        }

        void Start()
        {
            projectileObject = GetComponent<Projectile>();
            if (projectileObject == null)
            {
                Debug.LogError("Can't find Projectile Component.");
            }
            else
            {
                projectileRigidbody = projectileObject.GetComponent<Rigidbody>();
            }

            if (ClientManager.IsServer)
            {
                // Only the host draws a fresh id.
                Id = IdManager.GetId();
            }
        }

        void Update()
        {
            if (ClientManager.IsServer)
            {
                return;
            }

            // Called from Update, so SimpleSync's Time.deltaTime is the frame time.
            SimpleSync();
        }

        private Projectile GetProjectileObject()
        {
            if (projectileObject == null)
            {
                projectileObject = GetComponent<Projectile>();
            }

            return projectileObject;
        }
    }
}
