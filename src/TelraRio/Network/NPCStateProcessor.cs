/*
 * Keeps a humanoid NPC in step between host and clients. GetEntity packs the pose, a fresh
 * increment and the controller's last input, and falls back to a new Simple input when there is
 * none. ApplyEntity keeps the newest state that carries simple input, resets the timeout and
 * records the host's controller type in NPCNetworkManager. On clients, while that type is Simple,
 * Update eases the transform and the forward direction toward the received values, and FixedUpdate
 * feeds the stored input to the RemoteControllerNPC. When states stop arriving for a Simple or
 * Pedestrian NPC, the NPC and its ragdoll go back to the pool.
 */
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.Network
{
    public class NPCStateProcessor : NStateProcessor<NPCState>
    {
        /// <summary>
        /// Distance in units beyond which SimpleUpdate stops easing and jumps to the received
        /// position.
        /// </summary>
        private const float PositionMaxError = 5f;
        private const float SimpleForwardLerpRate = 10f;
        /// <summary>
        /// Scaled by Time.deltaTime, so at 60 fps each frame closes about 0.3/60 = 0.005 of the
        /// remaining gap.
        /// </summary>
        private const float PositionLerpRate = 0.3f;


        HumanoidNPC currentNpc;
        RemoteControllerNPC remoteController;
        /// <summary>
        /// ServerSimpleForward holds the latest received forward, and simpleForward is the smoothed
        /// value that is written back into the stored input.
        /// </summary>
        Vector3 ServerSimpleForward;
        Vector3 simpleForward = Vector3.zero;

        public override ushort GetId()
        {
            return NPCNetworkManager.Instance.GetNpcId(currentNpc);
        }

        /// <summary>
        /// Not current once the NPC has fallen: a state offered before is not built after.
        /// </summary>
        public override bool IsActual()
        {
            return base.IsActual() && (remoteController.LastInput == null || remoteController.LastInput.ControllerType != BaseNPC.NPCControllerType.Ragdoll);
        }

        public override NPCState GetEntity()
        {
            // Increment is a byte, so it wraps from 255 back to 0.
            Increment++;

            NPCState state = new NPCState
            {
                Position = transform.position,
                Rotation = transform.rotation,
                Id = GetId(),
                Increment = Increment,
                Input = remoteController.LastInput == null ?
                    new NPCInput(BaseNPC.NPCControllerType.Simple) : remoteController.LastInput
            };

            return state;
        }

        public override void ApplyEntity(NPCState entity)
        {
            // The first state is always taken because LastSyncEntity is still null; later ones
            // must pass CheckIncrement against the last accepted increment.
            if (LastSyncEntity != null && !CheckIncrement(entity.Increment, LastSyncEntity.Increment))
            {
                return;
            }

            // A state with no simple input is dropped before the timer or controller type changes,
            // which keeps LastSyncEntity.Input.SimpleInput non-null for SimpleUpdate.
            if (entity.Input == null || entity.Input.SimpleInput == null)
            {
                return;
            }


            // Resetting to ActionTime (1.5 s) postpones OnTimeoutAction.
            ActionTimer = ActionTime;
            LastSyncEntity = entity;
            ServerSimpleForward = LastSyncEntity.Input.SimpleInput.RotationForward; 
            NPCNetworkManager.Instance.SetServerNpcControllerType(currentNpc, entity.Input.ControllerType);
        }

        protected override void OnTimeoutAction()
        {
            // Only NPCs last driven by Simple or Pedestrian input are removed on timeout; with no
            // input or any other type the NPC stays.
            if (remoteController.LastInput == null ||
                (remoteController.LastInput.ControllerType != BaseNPC.NPCControllerType.Simple
                && remoteController.LastInput.ControllerType != BaseNPC.NPCControllerType.Pedestrian))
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

        void Update()
        {
            if (ClientManager.IsServer)
            {
                return;
            }

            // Client-side smoothing runs only while the host reports Simple control and a state
            // has arrived.
            if(!NPCNetworkManager.Instance.GetServerNpcControllerType(currentNpc).Equals(BaseNPC.NPCControllerType.Simple))
            {
                return;
            }

            if (LastSyncEntity == null)
            {
                return;
            }

            SimpleUpdate();
        }

        private void SimpleUpdate()
        {
            //lerp position to "server" position
            transform.position = Vector3.Lerp(transform.position, LastSyncEntity.Position,
            Time.deltaTime * PositionLerpRate);

            // Checked after this frame's lerp, so only a gap still above 5 units triggers the
            // jump.
            if (Vector3.Distance(transform.position, LastSyncEntity.Position) > PositionMaxError)
            {
                transform.position = LastSyncEntity.Position;
            }

            // At 60 fps, 10/60 gives about 0.17 of the remaining difference in forward direction
            // per frame.
            simpleForward = Vector3.Lerp(simpleForward, ServerSimpleForward,
                Time.deltaTime * SimpleForwardLerpRate);

            // Writing the smoothed forward into the stored input means FixedUpdate hands the
            // controller this value instead of the raw received one.
            LastSyncEntity.Input.SimpleInput.RotationForward = simpleForward;
        }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            if (ClientManager.IsServer)
            {
                return;
            }

            if (!NPCNetworkManager.Instance.GetServerNpcControllerType(currentNpc).Equals(BaseNPC.NPCControllerType.Simple))
            {
                return;
            }


            if (LastSyncEntity == null)
            {
                return;
            }

            remoteController.AddInput(LastSyncEntity.Input);
        }

        private void Awake()
        {
            currentNpc = GetComponent<HumanoidNPC>();
            remoteController = GetComponent<RemoteControllerNPC>();
        }

        private void Start()
        {
            // On clients the controller is marked remote, so it is driven by the inputs passed to
            // AddInput.
            remoteController.Remote = !ClientManager.IsServer;
        }
    }
}
