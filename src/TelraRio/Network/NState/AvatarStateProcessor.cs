/*
 * Replicates a player avatar over the network. On the sending side GetEntity packs pose, rigidbody
 * velocities, health, weapon, death, transformer state and input into an AvatarState with an
 * advanced counter. On the receiving side ApplyEntity drops out-of-order states and states for the
 * local avatar, stores the rest as LastState, syncs death, weapon, health and transformation, and
 * queues the input on the remote controller. Update then pulls the body toward LastState each
 * frame while it is fresh. FixedUpdate measures the real velocity that GetEntity uses to project
 * input.
 */
using static Assets.Network.DebugManager;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Weapon;
using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Network.NState
{
    public class AvatarStateProcessor : NStateProcessor<AvatarState>
    {
        #region REPL CONST
        /// <summary>
        /// Position limits are multiplied by Sizes wherever they are used; RotationMinError is in
        /// degrees because it is compared with Quaternion.Angle; compensateInputMagnitude serves
        /// both as an input magnitude limit and as a distance limit.
        /// </summary>
        private const float PositionMaxError = 5f;
        private const float PositionMinError = 0.1f;
        private const float RotationMinError = 5f;
        private const float compensateInputMagnitude = 0.1f;
        private const float RotationLerpRate = 1f;
        private const float PositionLerpRate = 0.3f;
        #endregion

        /// <summary>
        /// Latest applied state; while it is null, Update does nothing, and OnTimeoutAction sets it
        /// back to null.
        /// </summary>
        private AvatarState LastState;
        private float lastStateTime;
        private CharacterInput currentInput = new CharacterInput();
        private DebugObjectsInstantiate debugObjectsInstantiate = new DebugObjectsInstantiate();
        private bool isInit;
        private Rigidbody rBody;
        private RemoteControllerCharacter remoteControllerCharacter;
        private WeaponController weaponController;
        private Player avatarPlayer;    // cache
        /// <summary>
        /// Cached by GetId and read by Update for its local-avatar check; it stays 0 until GetId
        /// finds the player.
        /// </summary>
        private ushort id;
        /// <summary>
        /// Grows by applyDeltaTime on each apply where input is idle but the position still
        /// disagrees, and resets otherwise.
        /// </summary>
        private float compensateTimer;
        private float LastApplyTime;
        private float applyDeltaTime;
        /// <summary>
        /// Zero means no sample has been taken yet, so FixedUpdate skips the velocity on the first
        /// step.
        /// </summary>
        private Vector3 lastPos = Vector3.zero;
        private Vector3 realVel = Vector3.zero;
        /// <summary>
        /// Scale factor for distance limits and lerp speed; for example, Sizes 2 raises the snap
        /// distance from 5 to 10.
        /// </summary>
        public float Sizes = 1.0f;

        /// <summary>
        /// Relies on Awake having set remoteControllerCharacter; it refreshes the cached weapon
        /// controller and player, then marks the controller as remote.
        /// </summary>
        public override void SetClient(ClientId client)
        {
            base.SetClient(client);
            weaponController = GetComponent<WeaponController>();
            avatarPlayer = remoteControllerCharacter.Player;
            remoteControllerCharacter.Remote = true;
        }

        public override ushort GetId()
        {
            // Returns 0 while the player is missing or not registered in NPlayers.
            if (remoteControllerCharacter == null || remoteControllerCharacter.Player == null || !AvatarManager.Instance.NPlayers.ContainsKey(remoteControllerCharacter.Player))
                return 0;

            id = AvatarManager.Instance.NPlayers[remoteControllerCharacter.Player].Id;
            return id;
        }

        public override void ApplyEntity(AvatarState entity)
        {
            // For example, with last counter 10, an incoming 9 or another 10 is dropped.
            if (LastSyncEntity != null && !CheckIncrement(entity.Increment, LastSyncEntity.Increment))
                return;

            if (AvatarManager.Instance.IsLocal(entity.Id))
                return;
            if (IsDebug)
                debugObjectsInstantiate.DebugInstantiateCube(entity.Position, entity.Rotation, 10);
            // Must run before InputСompensate, which accumulates the interval measured here.
            CalcDeltaTime();
            // Resets the timeout and reactivates the object in case an earlier timeout hid it.
            ActionTimer = ActionTime;
            gameObject.SetActive(true);
            LastSyncEntity = entity;
            LastState = entity;
            lastStateTime = Time.timeSinceLevelLoad;
            currentInput = entity.Input;


            if (entity.IsDead && !remoteControllerCharacter.Player.IsDead)
                AvatarManager.Instance.DieOnClient(remoteControllerCharacter.Player);

            // On resurrection the transform snaps to the received pose instead of being lerped
            // there by Update.
            if (!entity.IsDead && remoteControllerCharacter.Player.IsDead)
            {
                AvatarManager.Instance.ResurrectAvatar(remoteControllerCharacter.Player);
                transform.position = entity.Position;
                transform.rotation = entity.Rotation;
            }

            if (weaponController.currentWeaponIndex != entity.WeaponId)
                weaponController.InitWeapon(entity.WeaponId);
            // Starts a reload only when the sender reports one and this copy is not already
            // reloading.
            if (entity.WeaponNeedRecharge && IsSuitableWeapon() && !((RangedWeapon)weaponController.CurrentWeapon).IsRecharging)
                ((RangedWeapon)weaponController.CurrentWeapon).RechargeCall(true);

            InputСompensate(entity);

            // Attack is folded into Aim and then cleared, so the queued input can aim but never
            // carries the attack flag.
            LastState.Input.Aim = LastState.Input.Attack || LastState.Input.Aim;
            LastState.Input.Attack = false;
            avatarPlayer.Health.Set(entity.Hp);
            LastState.Input.RagdollStatus = PLayerRagdollStatus.InstantlyWakeUp;
            if (avatarPlayer.TransformerController)
                avatarPlayer.TransformerController.ClientTransformation(entity.CurrentTransformerStatus, null, entity.VehicleId);

            remoteControllerCharacter.AddInput(LastState.Input);
        }

        /// <summary>
        /// Each call advances Increment before building the state, so successive snapshots carry
        /// increasing counters.
        /// </summary>
        public override AvatarState GetEntity()
        {
            if (remoteControllerCharacter.LastInput != null)
                currentInput = remoteControllerCharacter.LastInput;
            // An active ragdoll is reported as a fake death; otherwise the status is wake-up.
            currentInput.RagdollStatus = remoteControllerCharacter.Player.GetCurrentRagdoll() != null ? PLayerRagdollStatus.InstantlyFakeDie : PLayerRagdollStatus.InstantlyWakeUp;

            // Projects the input onto realVel, the displacement-based velocity from FixedUpdate,
            // rather than onto the rigidbody velocity.
            if (GetRigidbody() != null)
                currentInput = remoteControllerCharacter.ProjectCharacterInput(currentInput, realVel);

            ++Increment;
            var state = new AvatarState
            {
                Id = GetId(),
                Position = transform.position,
                Rotation = transform.rotation,
                Increment = Increment,
                Velocity = GetRigidbody() == null ? Vector3.zero : GetRigidbody().velocity,
                AngularVelocity = GetRigidbody() == null ? Vector3.zero : GetRigidbody().angularVelocity,
                Hp = avatarPlayer.Health.Current,
                WeaponId = weaponController.currentWeaponIndex,
                Input = currentInput,
                WeaponNeedRecharge = IsSuitableWeapon() && ((RangedWeapon)weaponController.CurrentWeapon).IsRecharging,
                IsDead = remoteControllerCharacter.Player.IsDead,
                CurrentTransformerStatus = avatarPlayer.TransformerController != null ? avatarPlayer.TransformerController.CurrentTransformerStatus : TelraRio.Vehicle.TransformerStatus.Robot,
                VehicleId = avatarPlayer.TransformerController != null ? avatarPlayer.TransformerController.GetVehicleId() : (ushort)0
            };
            return state;
        }

        /// <summary>
        /// Counts how long the received move input stays under 0.1 while this copy is more than 0.1
        /// times Sizes from the received position, outside water. Once that time exceeds twice the
        /// latency divided by 1000, the input is rewritten toward the received position. For
        /// example, with latency 100 the limit is 0.2; if applies come 0.06 apart, the sums run
        /// 0.06, 0.12, 0.18, 0.24, so correction begins on the fourth qualifying apply.
        /// </summary>
        private void InputСompensate(AvatarState entity)
        {
            if (entity.Input.MoveInput.magnitude < compensateInputMagnitude &&
                    Vector3.Distance(transform.position, entity.Position) > compensateInputMagnitude * Sizes &&
                    !remoteControllerCharacter.Player.IsUnderWater)
                compensateTimer += applyDeltaTime;
            else
                compensateTimer = 0f;

            if (compensateTimer > ClientManager.Instance.LocalClient.UnityClient.Latency / 1000f * 2f)
                remoteControllerCharacter.ChangeCharacterInput(ref entity.Input, entity.Position, Vector3.Distance(transform.position, entity.Position));
        }

        private bool IsSuitableWeapon()
        {
            return weaponController.CurrentWeapon.WeaponType.Equals(WeaponType.Ranged) || weaponController.CurrentWeapon.WeaponType.Equals(WeaponType.Grenade);
        }

        /// <summary>
        /// Caches the rigidbody lazily; a null result is looked up again on the next call.
        /// </summary>
        public override Rigidbody GetRigidbody()
        {
            if (rBody == null)
                rBody = GetComponent<Rigidbody>();
            return rBody;
        }

        /// <summary>
        /// The local avatar is never hidden. During a transformation, ActionTimer is set to 0.75
        /// and the method returns early instead of deactivating the object.
        /// </summary>
        protected override void OnTimeoutAction()
        {
            LastState = null;
            if (AvatarManager.Instance.IsLocal(GetId()))
                return;
            if (avatarPlayer.TransformerController && avatarPlayer.TransformerController.TransformationInProgress)
            {
                ActionTimer = 0.75f;
                return;
            }
            gameObject.SetActive(false);
            var persRagdoll = remoteControllerCharacter.Player.GetCurrentRagdoll();
            if (persRagdoll != null)
                PoolManager.Instance.ReturnToPool(persRagdoll);
        }
        /// <summary>
        /// Derives the velocity from the position change, since a rigidbody's velocity misses moves
        /// made by writing its position. For example, a move of 0.1 over a 0.02 step gives 5 units
        /// per second.
        /// </summary>
        protected override void FixedUpdate()
        {
            base.FixedUpdate();
            if (lastPos != Vector3.zero)
                realVel = (transform.position - lastPos) / Time.deltaTime;


            lastPos = transform.position;
        }

        void Awake()
        {
            remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();
            weaponController = GetComponent<WeaponController>();
            // Cached early; SetClient reads the player again.
            avatarPlayer = remoteControllerCharacter.Player;
        }

        protected void Update()
        {
            // Smoothing runs only on a non-server client with an active network.
            if (ClientManager.IsServer || !ClientManager.IsNetworkActiv)
                return;

            if (LastState == null)
                return;
            if (ClientManager.Instance.LocalClient == null)
                return;
            // A state older than the latency divided by 500 is left alone; for example, latency 80
            // gives 0.16 seconds.
            if (Time.timeSinceLevelLoad - lastStateTime > ClientManager.Instance.LocalClient.UnityClient.Latency / 500.0f)
                return;

            if (AvatarManager.Instance.IsLocal(id))
                return;
            if (!remoteControllerCharacter)
                return;

            var position = GetRigidbody() ? GetRigidbody().position : transform.position;
            // Without a rigidbody, a fixed speed of 10 stands in for velocity in the second lerp.
            var velocity = GetRigidbody() ? GetRigidbody().velocity.magnitude : 10.0f;
            var error = Vector3.Distance(position, LastState.Position);
            var rotationError = Quaternion.Angle(transform.rotation, LastState.Rotation);

            // Errors beyond 5 times Sizes snap to the target. Two lerps follow, one scaled by the
            // error and one by speed; for example, error 2, Sizes 1 and a 0.02 frame give a first
            // factor of 0.012.
            if (error > PositionMaxError * Sizes)
                position = LastState.Position;

            if (error > PositionMinError * Sizes)
                position = Vector3.Lerp(position, LastState.Position, Time.deltaTime * error * PositionLerpRate * Sizes);
            position = Vector3.Lerp(position, LastState.Position, Time.deltaTime * velocity * PositionLerpRate * Sizes);

            if (GetRigidbody())
                GetRigidbody().position = position;
            else
                transform.position = position;

            // Rotation is corrected only when it is off by more than 5 degrees, at a slerp factor
            // of deltaTime each frame.
            if (rotationError > RotationMinError)
                transform.rotation = Quaternion.Slerp(transform.rotation, LastState.Rotation, Time.deltaTime * RotationLerpRate);
        }

        public override System.Type GetEntityType()
        {
            return typeof(AvatarState);
        }

        /// <summary>
        /// The first call only records the time, and a second apply in the same frame leaves
        /// applyDeltaTime unchanged.
        /// </summary>
        private void CalcDeltaTime()
        {
            if (LastApplyTime > 0 && LastApplyTime < Time.time)
                applyDeltaTime = Time.time - LastApplyTime;
            LastApplyTime = Time.time;
        }

        public void OnCollisionEnter(Collision col)
        {
            // Zeroes realVel on impact; the next FixedUpdate measures it again from position.
            realVel = Vector3.zero;
        }
    }
}
