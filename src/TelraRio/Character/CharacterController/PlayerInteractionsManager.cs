/*
 * Holds static fields for the scene's manager and the local player, and answers vehicle questions
 * about any player by reading that player's transformer controller. GetPlayerInteractionInfo
 * builds a fresh snapshot on every call from the player's interact status and the controller's
 * inited vehicle. GetOutFromVehicle asks the controller to turn back into a robot, taking the
 * server or the client path by ClientManager.IsServer. It can also carry the vehicle's speed over
 * to the player's own rigidbody.
 */
using TelraRio.Network;
using TelraRio.Vehicle;
using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Knows the local player and which vehicle each player drives.
    /// </summary>
    public class PlayerInteractionsManager : MonoBehaviour
    {
        public class PlayerInteractionInfo
        {
            public bool InVehicle;
            public DrivableVehicle LastDrivableVehicle;
        }

        public static PlayerInteractionsManager Instance;
        public static Player LocalPlayer;

        private void Awake()
        {
            // Set on Awake, so Instance stays null until this component has awoken, and a later
            // instance replaces an earlier one.
            Instance = this;
        }

        public PlayerInteractionInfo GetPlayerInteractionInfo(Player player)
        {
            if (player == null)
                return null;

            // A new object on each call, so it does not follow later changes to the player;
            // InVehicle is true only in the InVehicle stage, not while getting in or out.
            return new PlayerInteractionInfo
            {
                InVehicle = player.InteractVehicleStatus == PlayerInteractVehicleStatus.InVehicle,
                LastDrivableVehicle = GetLastPlayerDrivableVehicle(player)
            };
        }

        public DrivableVehicle GetLastPlayerDrivableVehicle(Player player)
        {
            // Null when the player has no transformer controller; otherwise whatever vehicle the
            // controller holds, which may itself be null.
            return player.TransformerController ? player.TransformerController.InitedVehicle : null;
        }

        /// <summary>
        /// Turns the player back from its vehicle. With abstractVelocity the player keeps the
        /// vehicle's speed; force also interrupts a running transformation.
        /// </summary>
        public void GetOutFromVehicle(Player player, bool abstractVelocity, bool force)
        {
            var transformer = player.TransformerController;
            // Nothing happens unless the controller is in vehicle form; a transformation that is
            // already running blocks the exit unless force is set.
            if (!transformer || transformer.CurrentTransformerStatus != TransformerStatus.Vehicle || (transformer.TransformationInProgress && !force))
                return;

            var vehicle = transformer.InitedVehicle;
            // The velocity is captured before the transformation is requested, and falls back to
            // zero when there is no vehicle or it has no main rigidbody.
            var velocity = vehicle && vehicle.MainRigidbody ? vehicle.MainRigidbody.velocity : Vector3.zero;
            if (ClientManager.IsServer)
                transformer.ServerTransformation(TransformerStatus.Robot, null);
            else
                transformer.ClientTransformation(TransformerStatus.Robot, null, transformer.GetVehicleId());

            var body = player.GetComponent<Rigidbody>();
            // Applied only when abstractVelocity is set and the player has a rigidbody; otherwise
            // the player's velocity is left as it is.
            if (abstractVelocity && body)
                body.velocity = velocity;
        }
    }
}
