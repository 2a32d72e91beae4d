/*
 * Local input controller for the training scene. Awake wires up the input manager, camera
 * transform, slow update, bit buffer and state processor. NonRemoteControll builds a fresh
 * CharacterInput from the input manager on each call. It reshapes movement for sprint and walk,
 * masks attack, aim and grenade by the player's state, and queues the result with AddInput.
 * ActionWithCurrentInput applies a copy of an input to the Player and stamps the local ragdoll
 * state when not remote.
 */
using Assets.Network.BitUtils;
using TelraRio.Character;
using TelraRio.Character.Input;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using System;
using UnityEngine;

public class TrainingRemoteControllerCharacter : RemoteControllerCharacter
{
    protected override void Awake()
    {
        inputManager = InputManager.Instance;
        cameraTransform = CameraManager.Instance.UnityCamera.transform;
        slowUpdateProc = new SlowUpdateProc(SlowUpdate, Time.fixedDeltaTime);
        buffer = new BitBuffer();
        characterStateProcessor = GetComponent<CharacterStateProcessor>();
    }

    public override void ActionWithCurrentInput(CharacterInput currentInput)
    {
        if (currentInput == null)
            return;
        CharacterInput localInput = currentInput.Copy();
        // Only a locally controlled character writes its own ragdoll status into the input it acts
        // on.
        if (!Remote)
            localInput.RagdollStatus = RagdolledStatus;
        Player.ProceedAction(localInput);
    }

    protected override void NonRemoteControll()
    {
        // The axis is cast to int, so values between -1 and 1 become 0 and leave the previous
        // choice. switchWeapon is cleared after the input is queued.
        if ((int)Input.GetAxis("SwitchWeapon") != 0)
            switchWeapon = (int)Input.GetAxis("SwitchWeapon");

        currentInput = new CharacterInput();
        currentInput.SwitchWeapon = switchWeapon;
        currentInput.Crouch = inputManager.GetInput<bool>(InputType.Crouch);
        currentInput.MoveInput = inputManager.GetInput<Vector2>(InputType.Move);
        currentInput.Sprint = inputManager.GetInput<bool>(InputType.Sprint);

        // Sprint forces full forward movement but keeps the sideways component.
        if (currentInput.Sprint)
            currentInput.MoveInput = new Vector2(currentInput.MoveInput.x, 1.0f);

        currentInput.Walk = inputManager.GetInput<bool>(InputType.Walk);
        // With WalkByDefault, holding Walk gives full speed and releasing it gives half. Without
        // WalkByDefault, Walk halves speed. For example, sprint with Walk held and WalkByDefault
        // false turns (0,1) into (0,0.5).
        float multiplyer = Player.WalkByDefault ? (currentInput.Walk ? 1.0f : 0.5f) : (currentInput.Walk ? 0.5f : 1.0f);
        currentInput.MoveInput *= multiplyer;
        currentInput.LookPos = BlockRotation ? transform.forward : cameraTransform.forward;
        currentInput.Reset = inputManager.GetInput<bool>(InputType.Reset);
        currentInput.Jump = inputManager.GetInput<bool>(InputType.Jump);
        currentInput.ShootRope = inputManager.GetInput<bool>(InputType.ShootRope);

        // Attack is withheld while dead, while the animator cannot shoot, or when this instance is
        // the server in Server network mode.
        currentInput.Attack = GetShootInput() && !Player.IsDead && Player.animController.CanShootInCurrentState && !(ClientManager.IsServer && ConnectManager.Instance.CurrentNetworkGameModeMode.Equals(ConnectManager.NetworkGameMode.Server));
        currentInput.Aim = inputManager.GetInput<bool>(InputType.Aim) && !Player.IsDead
                                                                      && !currentInput.ShootRope
                                                                      && Player.animController.OnGround
                                                                      && Player.weaponController.CurrentWeapon is TelraRio.Weapon.RangedWeapon;
        // UseAbility is latched true on a press and is not cleared here.
        if (inputManager.GetInput<bool>(InputType.DoAbility))
            UseAbility = true;
        currentInput.DoAbility = UseAbility;
        currentInput.LookPos = cameraTransform.forward;

        currentInput.Recharge = inputManager.GetInput<bool>(InputType.Recharge);
        // A grenade also needs GrenadeIsAvaible and must not be thrown under water.
        currentInput.Grenade = inputManager.GetInput<bool>(InputType.Grenade) && Player.GrenadeIsAvaible() && !Player.IsUnderWater;

        AddInput(currentInput);

        switchWeapon = 0;

    }
}
