/*
 * Syncs a humanoid NPC while it is under Smart control. GetEntity packs the pose, a new increment,
 * the last input and the current health, and IsActual holds only while that input is Smart.
 * ApplyEntity checks the increment and, if this component is inactive, takes the NPC out of a
 * dummy-driven vehicle. It then resets the timer, stores the state, sets health and records the
 * host's controller type. On clients, while the host reports Smart, FixedUpdate pulls the
 * transform toward the received pose and feeds the stored input to the controller. A timeout
 * returns the NPC and its ragdoll to the pool if it is still Smart.
 */
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using TelraRio.Vehicle;
using UnityEngine;

namespace TelraRio.Network
{
    public class SmartNpcStateProcessor : NStateProcessor<SmartNPCState>
    {
        private const float PositionMaxError = 5f;
        private const float PositionMinError = 0.1f;
        private const float RotationLerpRate = 0.5f;
        private const float PositionLerpRate = 0.3f;

        HumanoidNPC currentNpc;
        RemoteControllerNPC remoteController;

        public override ushort GetId()
        {
            return NPCNetworkManager.Instance.GetNpcId(currentNpc);
        }

        /// <summary>
        /// Current only while the NPC is smart-controlled: a state offered before it fell is not built after.
        /// </summary>
        public override bool IsActual()
        {
            return base.IsActual() && remoteController.LastInput != null && remoteController.LastInput.ControllerType == BaseNPC.NPCControllerType.Smart;
        }

        public override SmartNPCState GetEntity()
        {
            // A byte counter, so it wraps from 255 back to 0.
            Increment++;

            SmartNPCState state = new SmartNPCState
            {
                Position = transform.position,
                Rotation = transform.rotation,
                Id = GetId(),
                Increment = Increment,
                Input = remoteController.LastInput,
                HP = currentNpc.StatusNpc.Health.Current
            };

            return state;
        }

        public override void ApplyEntity(SmartNPCState entity)
        {
            if (LastSyncEntity != null && !CheckIncrement(entity.Increment, LastSyncEntity.Increment))
            {
                return;
            }

            // When this component is not active and enabled and a DummyDriverVehicle is found
            // above it, the NPC is placed outside that vehicle and the vehicle's left door is
            // opened before the state is stored.
            if (!isActiveAndEnabled)
            {
                DummyDriverVehicle dummyDriver = GetComponentInParent<DummyDriverVehicle>();
                if (dummyDriver)
                {
                    dummyDriver.InitOutOfVehicle(false, null, false);
                    dummyDriver.GetComponentInParent<DrivableVehicle>().OpenVehicleDoor(VehicleDoor.LeftDoor, false);
                }
            }

            ActionTimer = ActionTime;
            LastSyncEntity = entity;
            // Health is overwritten with the host value on every accepted state.
            currentNpc.StatusNpc.Health.Set(entity.HP);
            NPCNetworkManager.Instance.SetServerNpcControllerType(currentNpc, entity.Input.ControllerType);
        }

        protected override void OnTimeoutAction()
        {
            // Only an NPC whose last input is Smart is pooled on timeout.
            if (remoteController.LastInput == null || remoteController.LastInput.ControllerType != BaseNPC.NPCControllerType.Smart)
            {
                return;
            }

            GameObject currentRagdoll = currentNpc.StatusNpc.CurrentRagdoll;
            if (currentRagdoll != null)
            {
                PoolManager.Instance.ReturnToPool(currentRagdoll);
            }

            PoolManager.Instance.ReturnToPool(this.gameObject);
        }


        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (ClientManager.IsServer)
            {
                return;
            }

            if (!NPCNetworkManager.Instance.GetServerNpcControllerType(currentNpc).Equals(BaseNPC.NPCControllerType.Smart))
            {
                return;
            }

            // Signed speed along the NPC's facing, negative when moving backward.
            float forwardSpeed = Vector3.Dot(GetRigidbody().velocity, transform.forward);

            if (Vector3.Distance(transform.position, LastSyncEntity.Position) > PositionMaxError)
            {
               transform.position = LastSyncEntity.Position;
            }

            // The lerp factor grows with the gap: at a 0.02 s step, a 2-unit gap gives 2 × 0.3 ×
            // 0.02 = 0.012 of the gap.
            if (Vector3.Distance(transform.position, LastSyncEntity.Position) > PositionMinError)
            {
                transform.position = Vector3.Lerp(transform.position, LastSyncEntity.Position,
                Time.deltaTime * Vector3.Distance(transform.position, LastSyncEntity.Position) * PositionLerpRate);
            }

            // A second pull that scales with forward speed: 4 units/s at a 0.02 s step gives
            // 0.024, and a negative speed clamps to no movement.
            transform.position = Vector3.Lerp(transform.position, LastSyncEntity.Position,
                Time.deltaTime * forwardSpeed * PositionLerpRate);

            // At a 0.02 s step, 0.5 × 0.02 turns 0.01 of the remaining rotation.
            transform.rotation = Quaternion.Slerp(transform.rotation, LastSyncEntity.Rotation, 
                Time.deltaTime * RotationLerpRate);

            // The stored input is passed again on every physics step, not only when a new state
            // arrives.
            remoteController.AddInput(LastSyncEntity.Input);
        }

        public override Rigidbody GetRigidbody()
        {
            return currentNpc.NPCRigidbody;
        }

        void Awake()
        {
            currentNpc = GetComponent<HumanoidNPC>();
            remoteController = GetComponent<RemoteControllerNPC>();
        }
    }
}
