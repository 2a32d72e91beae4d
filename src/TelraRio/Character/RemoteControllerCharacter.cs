/*
 * Drives a character from a queue of input frames on a fixed-step timer. On each slow update a
 * local avatar first builds a frame from the input manager, the mouse and the camera and queues
 * it; then every queued frame is drained in order through ProceedInput. That step can adjust a
 * local frame for compensation, records it as LastInput and hands a copy to the Player. While
 * networking is active it also snapshots the frame and, on a client, sends the local input state
 * to the server. Frames queued from outside through AddInput are drained the same way.
 */
using System.Collections.Generic;
using Assets.Network.BitUtils;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Input;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;

namespace TelraRio.Character
{
    /// <summary>
    /// Turns input frames into character actions. The local player's frames come from the
    /// InputManager and are sent to the server; remote characters replay queued network frames.
    /// </summary>
    public class RemoteControllerCharacter : MonoBehaviour
    {
        /// <summary>
        /// Decides who reads the controls only when networking is off; online, the AvatarManager's
        /// local check decides instead.
        /// </summary>
        public bool Remote;
        /// <summary>
        /// Latched: once the ability control is seen it stays true in every later frame, because
        /// this class only ever sets it to true.
        /// </summary>
        public bool UseAbility;
        public bool GetInVehicle;
        public bool GetOutVehicle;
        /// <summary>
        /// Recomputed for each local frame from the Recharge control and the current weapon's
        /// reload state.
        /// </summary>
        public bool WeaponNeedRecharge;
        public bool ReplaceOnRagdoll;
        public PLayerRagdollStatus RagdolledStatus;
        public CharacterInput LastInput;
        /// <summary>
        /// Emptied completely on each slow update, so every frame queued between updates is applied
        /// in arrival order within one step.
        /// </summary>
        public readonly Queue<CharacterInput> InputsQueue = new Queue<CharacterInput>();

        protected InputManager inputManager;
        protected Transform cameraTransform;
        protected SlowUpdateProc slowUpdateProc;
        protected BitBuffer buffer;
        protected CharacterStateProcessor characterStateProcessor;
        /// <summary>
        /// Weapon switch request that sticks and is copied into each new frame until it is cleared.
        /// </summary>
        protected int switchWeapon;
        protected CharacterInput currentInput;
        protected bool BlockRotation;

        private Player player;

        public Player Player
        {
            get
            {
                // Looked up once and cached; Unity's null check fetches it again if the cached
                // component was destroyed.
                if (!player)
                    player = GetComponent<Player>();
                return player;
            }
        }

        protected virtual void Awake()
        {
            inputManager = InputManager.Instance;
            // With no camera manager, LookPos falls back to the character's own forward.
            cameraTransform = CameraManager.Instance ? CameraManager.Instance.UnityCamera.transform : null;
            // SlowUpdate is driven from FixedUpdate through this helper, which is given the fixed
            // time step.
            slowUpdateProc = new SlowUpdateProc(SlowUpdate, Time.fixedDeltaTime);
            buffer = new BitBuffer();
            // Can be absent, in which case frames are neither compensated, snapshotted nor sent.
            characterStateProcessor = GetComponent<CharacterStateProcessor>();
        }

        private void FixedUpdate()
        {
            slowUpdateProc.ProceedOnFixedUpdate();
        }

        protected void SlowUpdate()
        {
            // Online only the local player's avatar reads the controls; offline every avatar that
            // is not remote does.
            var local = ClientManager.IsNetworkActiv ? AvatarManager.Instance.IsLocal(Player) : !Remote;
            // The local frame is queued before the drain below, so it is applied in this same
            // step.
            if (local)
                NonRemoteControll();

            while (InputsQueue.Count > 0)
                ProceedInput(InputsQueue.Dequeue(), local);
        }

        private void ProceedInput(CharacterInput input, bool local)
        {
            // Only local frames are compensated; frames from elsewhere are applied as they
            // arrived.
            if (local && characterStateProcessor)
                input = characterStateProcessor.ModifyInputToСompensate(input);

            // LastInput holds the frame after compensation, as it was applied.
            LastInput = input;
            ActionWithCurrentInput(input);
            // Offline, or without a state processor, a frame is only applied and never snapshotted
            // or sent.
            if (!characterStateProcessor || !ClientManager.IsNetworkActiv)
                return;

            characterStateProcessor.InputSnapShot(input);
            // The server applies its own local frames directly; only a client forwards them, on
            // the unreliable channel.
            if (local && !ClientManager.IsServer)
                ClientManager.Instance.SendMessageToServer(characterStateProcessor.GetInputState(), Channel.Unreliable);
        }

        public virtual void ActionWithCurrentInput(CharacterInput input)
        {
            if (input == null)
                return;

            // Copied so that the ragdoll status written next changes neither the queued frame nor
            // LastInput.
            var localInput = input.Copy();
            // For a character that is not remote, the component's own RagdolledStatus replaces
            // whatever the frame carried.
            if (!Remote)
                localInput.RagdollStatus = RagdolledStatus;
            Player.ProceedAction(localInput);
        }

        protected virtual void NonRemoteControll()
        {
            // Fetched again here, since the InputManager may not have existed yet at Awake.
            if (!inputManager)
                inputManager = InputManager.Instance;
            if (!inputManager)
                return;

            // The axis value is truncated toward zero: 0.7 counts as no switch and -1.0 as -1, and
            // a zero reading leaves the last request in place.
            if ((int)UnityEngine.Input.GetAxis("SwitchWeapon") != 0)
                switchWeapon = (int)UnityEngine.Input.GetAxis("SwitchWeapon");

            // Aim and Attack are forced off for a dead player and Grenade is off while none is
            // available; LookPos holds a direction, not a point.
            currentInput = new CharacterInput
            {
                SwitchWeapon = switchWeapon,
                MoveInput = inputManager.GetInput<Vector2>(InputType.Move),
                Sprint = inputManager.GetInput<bool>(InputType.Sprint),
                Walk = inputManager.GetInput<bool>(InputType.Walk),
                Crouch = inputManager.GetInput<bool>(InputType.Crouch),
                Jump = inputManager.GetInput<bool>(InputType.Jump),
                ShootRope = inputManager.GetInput<bool>(InputType.ShootRope),
                Reset = inputManager.GetInput<bool>(InputType.Reset),
                Aim = inputManager.GetInput<bool>(InputType.Aim) && !Player.IsDead,
                Recharge = inputManager.GetInput<bool>(InputType.Recharge),
                Grenade = inputManager.GetInput<bool>(InputType.Grenade) && Player.GrenadeIsAvaible(),
                Attack = GetShootInput() && !Player.IsDead,
                LookPos = cameraTransform ? cameraTransform.forward : transform.forward
            };
            UseAbility |= inputManager.GetInput<bool>(InputType.DoAbility);
            currentInput.DoAbility = UseAbility;
            // A reload the weapon started by itself, on an empty cartridge, reaches the server as well.
            var ranged = Player.GetCurrentWeapon() as TelraRio.Weapon.RangedWeapon;
            // True when reload is requested or when the current weapon is a ranged weapon that is
            // already reloading; any other weapon makes the cast null.
            WeaponNeedRecharge = currentInput.Recharge || ranged && ranged.IsRecharging;

            AddInput(currentInput);
            // A client repeats a switch until the server's callback confirms it (SetSwitchWeapon(0)): only the last
            // input of each send goes out.
            if (ClientManager.IsServer || !ClientManager.IsNetworkActiv)
                switchWeapon = 0;
        }

        protected bool GetShootInput()
        {
            // Reads the raw left mouse button directly, not through the InputManager.
            return UnityEngine.Input.GetMouseButton(0);
        }

        public void AddInput(CharacterInput input)
        {
            InputsQueue.Enqueue(input);
        }

        public void Reset()
        {
            // Drops pending and remembered frames, but keeps switchWeapon and UseAbility.
            InputsQueue.Clear();
            LastInput = null;
            currentInput = null;
        }

        public void SetSwitchWeapon(int value)
        {
            switchWeapon = value;
        }

        /// <summary>
        /// Rewrites the input to walk toward targetPosition, slowing down within one unit of it.
        /// </summary>
        public void ChangeCharacterInput(ref CharacterInput input, Vector3 targetPosition, float distance)
        {
            // The height difference is ignored, so a target above or below the character still
            // gives flat movement.
            var direction = targetPosition - transform.position;
            direction.y = 0;
            // Distance is clamped to 0..1: a target straight ahead at distance 0.5 gives MoveInput
            // (0, 0.5), and any distance beyond 1 gives full speed.
            var local = transform.InverseTransformDirection(direction.normalized) * Mathf.Clamp01(distance);
            // The original frame is copied rather than edited; through ref, the caller's variable
            // now refers to the rewritten copy.
            input = input.Copy();
            input.MoveInput = new Vector2(local.x, local.z);
        }

        /// <summary>
        /// Replaces the input's movement with the one that matches the measured velocity, so a
        /// replay of it moves the character as it really moved.
        /// </summary>
        public CharacterInput ProjectCharacterInput(CharacterInput input, Vector3 measuredVelocity)
        {
            // Velocity is scaled by Player.Speed: at speed 5, a velocity of 2.5 forward gives (0,
            // 0.5), and 10 to the right gives x 2, which the clamp cuts to (1, 0).
            var local = transform.InverseTransformDirection(measuredVelocity) / Player.Speed;
            var result = input.Copy();
            result.MoveInput = Vector2.ClampMagnitude(new Vector2(local.x, local.z), 1f);
            return result;
        }
    }
}
