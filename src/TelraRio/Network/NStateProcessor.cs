/*
 * Generic base for syncing one entity type per subclass. On the sending side, GetEntity stamps the
 * id, the transform pose, a wrapping increment and, when the subclass exposes a rigidbody, its
 * velocities. On the receiving side, BaseApplyEntity casts the decoded message for ApplyEntity.
 * ApplyEntity drops states that fail the increment check and records the position, rotation and
 * velocity gaps to the received state, which SimpleSync then works off bit by bit. On clients,
 * FixedUpdate counts ActionTimer down and calls the subclass's OnTimeoutAction once no state has
 * refreshed it within ActionTime.
 */
using UnityEngine;

namespace TelraRio.Network
{
    public abstract class NStateProcessor<TEntity> : BaseNStateProcessor where TEntity : NStateEntity, new()
    {
        /// <summary>
        /// Seconds allowed without a state before timing out; it is reset on each applied state and
        /// in OnEnable.
        /// </summary>
        protected const float ActionTime = 1.5f;
        /// <summary>
        /// Compared against the local client's CurrentLatency; above 600 the countdown is paused,
        /// so lag does not count as silence.
        /// </summary>
        private const int MaxLatencyForTimeout = 600;

        public bool IsDebug = false;

        /// <summary>
        /// Null until the first state is accepted, which is how that first state skips the
        /// increment check.
        /// </summary>
        protected TEntity LastSyncEntity;

        protected float LastSyncTime;

        /// <summary>
        /// A byte, so it wraps from 255 back to 0.
        /// </summary>
        public byte Increment;

        protected float ActionTimer;

        protected abstract void OnTimeoutAction();

        /// <summary>
        /// Remaining corrections; each SimpleSync call subtracts the part it applied.
        /// </summary>
        protected Vector3 PositionError = Vector3.zero;
        protected Vector3 VelocityError = Vector3.zero;
        protected Quaternion RotationError = Quaternion.identity;

        /// <summary>
        /// Every rate below is multiplied by Time.deltaTime where it is used.
        /// </summary>
        protected float SyncRotationRate = 5f;
        protected float SyncPositionRate = 0.33f;
        protected float SyncVelocityRate = 0.33f;
        protected float SyncSnapDistance = 15f;
        protected float SyncMinPositionError = 0.05f;
        protected float RotationMinErrorAngle = 1f;

        public virtual TEntity GetEntity()
        {
            // Incremented before the entity is built, so each state carries a new value.
            Increment++;
            TEntity entity = new TEntity
            {
                Id = GetId(),
                Position = transform.position,
                Rotation = transform.rotation,
                Increment = Increment
            };

            Rigidbody rb = GetRigidbody();
            if (rb != null)
            {
                entity.Velocity = rb.velocity;
                entity.AngularVelocity = rb.angularVelocity;
            }

            return entity;
        }

        public override System.Type GetEntityType()
        {
            return typeof(TEntity);
        }

        public override bool IsClientSpecific()
        {
            return false;
        }

        public override IEncodable BaseGetEntity()
        {
            return GetEntity();
        }

        public virtual void ApplyEntity(TEntity entity)
        {
            if (LastSyncEntity != null && !CheckIncrement(entity.Increment, LastSyncEntity.Increment))
            {
                return;
            }

            ActionTimer = ActionTime;

            PositionError = entity.Position - transform.position;
            // A local-space error, so that current rotation times RotationError equals the
            // received rotation.
            RotationError = Quaternion.Inverse(transform.rotation) * entity.Rotation;
            LastSyncTime = Time.realtimeSinceStartup;

            LastSyncEntity = entity;

            // Without a rigidbody, VelocityError keeps its previous value.
            if (GetRigidbody() != null)
            {
                VelocityError = entity.Velocity - GetRigidbody().velocity;
            }
        }

        public virtual Rigidbody GetRigidbody()
        {
            return null;
        }

        public override void BaseApplyEntity(IEncodable entity)
        {
            // The timer is reset here even when ApplyEntity then drops the state for its
            // increment.
            ActionTimer = ActionTime;
            ApplyEntity((TEntity)entity);

            Assets.Network.DebugManager.Instance.ServerUpdate(this.gameObject);
        }

        protected void SimpleSync()
        {
            Vector3 translationStep = Vector3.zero;
            Vector3 velocityStep = Vector3.zero;
            Quaternion rotationStep = Quaternion.identity;

            // Rotation errors of 1° or less are left alone.
            float rotationErrorAngle = Quaternion.Angle(RotationError, Quaternion.identity);
            if (rotationErrorAngle > RotationMinErrorAngle)
            {
                // At 60 fps, 5/60 applies about 0.083 of the remaining rotation error per frame.
                rotationStep = Quaternion.Slerp(Quaternion.identity, RotationError, Time.deltaTime * SyncRotationRate);
            }

            float posErrorMagnitude = PositionError.magnitude;
            // Without a rigidbody a speed of 1 is used, so the snap threshold is just
            // SyncSnapDistance (15 units).
            float currVelocity = GetRigidbody() == null ? 1f : GetRigidbody().velocity.magnitude;

            // With a rigidbody moving at 2 units/s the jump threshold is 30 units; at speeds below
            // 1 it stays 15.
            if (posErrorMagnitude > Mathf.Max(SyncSnapDistance, SyncSnapDistance * currVelocity))
            {
                translationStep = PositionError;
            }
            else if (posErrorMagnitude > SyncMinPositionError)
            {
                // At 60 fps, 0.33/60 moves about 0.0055 of the gap per frame, so a 1-unit error
                // shrinks by about 0.0055 units.
                translationStep = Vector3.Lerp(Vector3.zero, PositionError, Time.deltaTime * SyncPositionRate);
            }

            transform.rotation = transform.rotation * rotationStep;
            transform.position += translationStep;

            if (GetRigidbody() != null)
            {
                velocityStep = Vector3.Lerp(Vector3.zero, VelocityError, Time.deltaTime * SyncVelocityRate);
                // VelocityChange adds the step straight to the velocity, whatever the body's mass.
                GetRigidbody().AddForce(velocityStep, ForceMode.VelocityChange);
            }

            // Removing the applied steps means their sum never exceeds the error recorded in
            // ApplyEntity.
            PositionError -= translationStep;
            RotationError *= Quaternion.Inverse(rotationStep);
            VelocityError -= velocityStep;
        }

        protected virtual void FixedUpdate()
        {
            if (ClientManager.IsServer || !ClientManager.IsNetworkActiv)
            {
                return;
            }

            if (ClientManager.Instance.LocalClient != null
                && ClientManager.Instance.LocalClient.UnityClient.CurrentLatency > MaxLatencyForTimeout)
            {
                return;
            }

            if (ActionTimer > 0f)
            {
                ActionTimer -= Time.deltaTime;
            }
            else
            {
                // Runs on every FixedUpdate while the timer is at or below zero, not just once,
                // until a new state resets the timer.
                OnTimeoutAction();
            }
        }

        void OnEnable()
        {
            ActionTimer = ActionTime;
        }

        /// <summary>
        /// Editor context-menu action that logs the object's name and its network id.
        /// </summary>
        [ContextMenu("PrintId")]
        public void PrintId()
        {
            print(name + ":  " + GetId());
        }
    }
}
