/*
 * Replicates whether a remote avatar is getting into or out of a vehicle. GetEntity reports the
 * avatar id, the id of the player's last drivable vehicle and flags taken from the player's
 * vehicle interaction status. ApplyEntity uses the entry flag to switch the Transformer to vehicle
 * or robot form when the local copy rests in the opposite state and is not mid-transformation,
 * then clears the queued remote inputs. A timeout does nothing.
 */
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using TelraRio.Vehicle;
using UnityEngine;

namespace TelraRio.Network.NState
{
    public class AvatarVehicleStateProcerssor : NStateProcessor<AvatarVehicleState>
    {
        private RemoteControllerCharacter remoteControllerCharacter;
        private Transformer transformer;
        private void Awake()
        {
            remoteControllerCharacter = GetComponent<RemoteControllerCharacter>();
            transformer = GetComponent<Transformer>();
        }

        public override ushort GetId()
        {
            if (remoteControllerCharacter == null || remoteControllerCharacter.Player == null)
                return 0;
            NPlayer player;
            // Returns 0 when the player is not registered in NPlayers.
            if (!AvatarManager.Instance.NPlayers.TryGetValue(remoteControllerCharacter.Player, out player))
                return 0;

            return player.Id;
        }

        public override AvatarVehicleState GetEntity()
        {
            ++Increment;
            var GetInToCar = remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.GetInVehicle);
            if (remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.GetOutVehicle))
                GetInToCar = false;
            var vehicle = PlayerInteractionsManager.Instance.GetLastPlayerDrivableVehicle(remoteControllerCharacter.Player);
            var state = new AvatarVehicleState
            {
                Id = GetId(),
                VehicleId = vehicle == null ? (ushort)0 : vehicle.GetComponent<VehicleStateProcessor>().GetId(),
                Allowed = !remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.InVehicle) &&
                          !remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.OutVehicle),
                GetInToCar = GetInToCar,
                Increment = this.Increment
            };
            return state;
        }

        protected override void OnTimeoutAction()
        {
        }

        public override void ApplyEntity(AvatarVehicleState entity)
        {
            // States without a vehicle are ignored completely, so they neither reset the timeout
            // nor touch the input queue.
            if (entity.VehicleId == 0)
                return;
            ActionTimer = ActionTime;
            LastSyncEntity = entity;

            // Entry needs the player outside, in robot form and not transforming; afterwards the
            // controller's GetInVehicle flag is cleared.
            if (entity.GetInToCar &&
                remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.OutVehicle) &&
                transformer.CurrentTransformerStatus == TransformerStatus.Robot && !transformer.TransformationInProgress)
            {
                transformer.ClientTransformation(TransformerStatus.Vehicle, null, entity.VehicleId);
                remoteControllerCharacter.GetInVehicle = false;

            }
            // Exit mirrors entry: the player must be inside, in vehicle form and not transforming.
            if (!entity.GetInToCar && remoteControllerCharacter.Player.InteractVehicleStatus.Equals(PlayerInteractVehicleStatus.InVehicle) &&
                 transformer.CurrentTransformerStatus == TransformerStatus.Vehicle && !transformer.TransformationInProgress)
            {
                transformer.ClientTransformation(TransformerStatus.Robot, null, entity.VehicleId);
                remoteControllerCharacter.GetOutVehicle = false;
            }
            // Every state that gets past the vehicle check clears the remote controller's pending
            // inputs.
            remoteControllerCharacter.InputsQueue.Clear();
        }
    }
}
