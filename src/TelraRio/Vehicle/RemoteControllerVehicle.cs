using TelraRio.Character.CharacterController;
using TelraRio.Character.Input;
using UnityEngine;

namespace TelraRio.Vehicle
{
    /// <summary>
    /// Drives a vehicle by steer and throttle input: the local driver's controls, or the inputs
    /// given by the network when remote.
    /// </summary>
    public class RemoteControllerVehicle : MonoBehaviour
    {
        public float MaxSpeed = 15f;
        public float TurnSpeed = 90f;
        public bool Remote;
        public VehicleInput LastInput;
        public VehiclesManager.VehicleControllerType CurrentControllerType;
        public DrivableVehicle CurrentVehicle;

        private void Awake()
        {
            if (!CurrentVehicle)
                CurrentVehicle = GetComponent<DrivableVehicle>();
        }

        public void AddInput(VehicleInput input)
        {
            LastInput = input;
        }

        private void FixedUpdate()
        {
            if (!Remote && InputManager.Instance && CurrentVehicle.CurrentDriver && CurrentVehicle.CurrentDriver == PlayerInteractionsManager.LocalPlayer)
            {
                var move = InputManager.Instance.GetInput<Vector2>(InputType.Move);
                LastInput = new VehicleInput { Steer = move.x, Throttle = move.y };
            }

            if (LastInput == null || !CurrentVehicle.IsHaveDriver)
                return;

            transform.rotation *= Quaternion.Euler(0, LastInput.Steer * TurnSpeed * Time.fixedDeltaTime, 0);
            var velocity = transform.forward * LastInput.Throttle * MaxSpeed;
            var body = CurrentVehicle.MainRigidbody;
            if (body)
                body.velocity = new Vector3(velocity.x, body.velocity.y, velocity.z);
            else
                transform.position += velocity * Time.fixedDeltaTime;
        }
    }
}
