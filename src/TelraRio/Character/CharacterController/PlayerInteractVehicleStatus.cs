/*
 * Names the four stages a player passes through when entering, riding and leaving a vehicle.
 */
namespace TelraRio.Character.CharacterController
{
    public enum PlayerInteractVehicleStatus
    {
        OutVehicle,
        GetInVehicle,
        InVehicle,
        GetOutVehicle
    }
}
