/*
 * Doors of a vehicle; LeftDoor is the only one.
 */
namespace TelraRio.Vehicle
{
    public enum VehicleDoor
    {
        LeftDoor
    }
}
