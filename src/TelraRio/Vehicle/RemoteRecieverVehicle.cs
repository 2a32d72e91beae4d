using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Receives a predicted vehicle's inputs and passes them to its controller.
    /// </summary>
    public class RemoteRecieverVehicle : MonoBehaviour
    {
        public RemoteControllerVehicle RemoteController;
        public bool Remote;
        // Number of the last input; local numbering continues from it.
        public byte Increment;

        public void AddInput(VehicleInput input)
        {
            Increment = input.Increment;
            RemoteController.AddInput(input);
        }

        public void SetIncremen(byte increment)
        {
            Increment = increment;
        }
    }
}
