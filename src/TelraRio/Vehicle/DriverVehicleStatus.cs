using TelraRio.Character.CharacterController;
using TelraRio.Enemy;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// The driver's seat of a vehicle: hits on it go to the driver.
    /// </summary>
    public class DriverVehicleStatus : BodyPartDamageReciever
    {
        public bool IsPlayerDriver
        {
            get { return RerouteEntity is Player; }
        }
    }
}
