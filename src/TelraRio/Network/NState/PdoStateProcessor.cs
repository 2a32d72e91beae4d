/*
 * Keeps a pseudo-dynamic prop in step with the host through its own rigidbody. ApplyEntity first
 * turns the prop dynamic if it is still static. It then stores the state, records the positional
 * and rotational gap between the current pose and the received pose, and copies the received
 * velocity. On clients, each FixedUpdate calls SimpleSyncUpdate, which spends part of that gap: a
 * full jump when the prop is far away and slow, a slow ease in the middle band, a faster ease for
 * small gaps, and a slerped share of the remaining turn. A timeout clears the stored state, which
 * stops the correction until the next state arrives.
 */
using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.Network.NState
{
    public class PdoStateProcessor : NStateProcessor<PdoState>
    {
        const float MaxTimeError = 5f;
        private const float RotationLerpRate = 0.1f;
        private const float PositionLerpRate = 5f;
        private const float PositionSlowLerpRate = 1f;
        /// <summary>
        /// Bands for the positional gap: above 5 units jump, above 2 ease slowly, above 0.05 ease
        /// at the normal rate, otherwise leave it.
        /// </summary>
        private const float PositionMinError = 0.05f,
            PositionMaxError = 5f,
            PositionMidError = 2f;
        /// <summary>
        /// The jump band and the slow band apply only while the prop moves slower than 3 units/s; a
        /// faster prop falls through to the normal ease whenever its gap exceeds 0.05.
        /// </summary>
        private const float MaxCorrectionVelocity = 3f;

        public PseudoDynamicObject pdoObject;

        Vector3 SyncShift = Vector3.zero;
        Quaternion SyncTurn = Quaternion.identity;
        private PdoState LastState;
        HistorySync historySync;

        private int characterLayerNumber = -1;

        public override ushort GetId()
        {
            if (pdoObject == null)
            {
                return 0;
            }

            return pdoObject.StaticId;
        }

        void Start()
        {
            characterLayerNumber = LayerMask.NameToLayer("Character");

            pdoObject = GetComponent<PseudoDynamicObject>();
            if (pdoObject == null)
            {
                Debug.LogError("Can't find PseudoDynamicObject Component.");
            }

            historySync = new HistorySync(PositionMaxError, RotationLerpRate, PositionLerpRate,
                PositionMinError, transform);
        }

        public override PdoState GetEntity()
        {
            return base.GetEntity();
        }

        public override void ApplyEntity(PdoState entity)
        {
            base.ApplyEntity(entity);

            if (pdoObject == null)
            {
                Debug.LogError("PDO is null");
                return;
            }
                
            if (!pdoObject.AlreadyDynamic)
            {
                // A prop that is still static is made dynamic before its rigidbody is moved or
                // given a velocity.
                pdoObject.ReplaceOnDynamic(new Vector3(), new Vector3());
            }

            LastState = entity;

            // Measured from the prop's current pose, so a shift still pending is replaced by the whole
            // gap to the host pose rather than reduced by it.
            SyncShift = entity.Position - transform.position;
            // Stored as a local-space turn, so that current rotation times SyncTurn gives the
            // received rotation; normalizing keeps it at unit length.
            SyncTurn = NormalizeQuaternion(Quaternion.Inverse(transform.rotation) * entity.Rotation);

            // The velocity is set directly rather than eased.
            GetRigidbody().velocity = entity.Velocity;
        }

        public override Rigidbody GetRigidbody()
        {
            return pdoObject.OwnRigidbody;
        }

        protected override void OnTimeoutAction()
        {
            LastState = null;
        }

        private void SimpleSyncUpdate()
        {
            if (LastState == null)
            {
                return;
            }

            if (!pdoObject.AlreadyDynamic)
            {
                return;
            }

            // This is simply the length of SyncShift.
            float distance = Vector3.Distance(transform.position, transform.position + SyncShift);
            Vector3 translation = Vector3.zero;
            Quaternion rotation = Quaternion.identity;

            // The slerp factor is the angle to the target in degrees times the fixed step, so 30°
            // at a 0.02 s step gives 0.6 of the remaining turn; at that step, 50° or more gives
            // the whole turn because Slerp clamps the factor to 1.
            rotation = Quaternion.Slerp(rotation, SyncTurn, Quaternion.Angle(transform.rotation, LastState.Rotation) * Time.fixedDeltaTime);

            // Example: a gap of 3 units at low speed lands in the slow band and moves 1 × 0.02 =
            // 0.02 of the gap, 0.06 units, in a 0.02 s step.
            if (distance > PositionMaxError && GetRigidbody().velocity.magnitude < MaxCorrectionVelocity)
            {
                translation = SyncShift;
            }
            else if (distance > PositionMidError && GetRigidbody().velocity.magnitude < MaxCorrectionVelocity)
            {
                translation = Vector3.Lerp(translation, SyncShift, PositionSlowLerpRate * Time.fixedDeltaTime);
            }
            else if (distance > PositionMinError)
            {
                translation = Vector3.Lerp(translation, SyncShift, PositionLerpRate * Time.fixedDeltaTime);
            }

            GetRigidbody().MovePosition(GetRigidbody().position + translation);
            // Subtracting the applied step keeps SyncShift equal to what is still owed, until the
            // next ApplyEntity replaces it.
            SyncShift -= translation;

            GetRigidbody().rotation *= rotation;
            // The same bookkeeping for rotation: the applied share is removed from the outstanding
            // turn.
            SyncTurn *= Quaternion.Inverse(rotation);
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (ClientManager.IsServer)
            {
                return;
            }

            SimpleSyncUpdate();
        }

        private Quaternion NormalizeQuaternion(Quaternion q)
        {
            Quaternion result;

            float sqrMagnitude = q.x * q.x;
            sqrMagnitude += q.y * q.y;
            sqrMagnitude += q.z * q.z;
            sqrMagnitude += q.w * q.w;

            // A quaternion whose squared length is below RotationLerpRate's value, 0.1, is
            // returned without scaling.
            if (sqrMagnitude < RotationLerpRate)
            {
                return q;
            }

            float inverseMagnitude = 1f / Mathf.Sqrt(sqrMagnitude);

            result.x = q.x * inverseMagnitude;
            result.y = q.y * inverseMagnitude;
            result.z = q.z * inverseMagnitude;
            result.w = q.w * inverseMagnitude;

            return result;
        }
    }
}
