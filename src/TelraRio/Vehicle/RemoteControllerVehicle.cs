/*
 * Each physics step, a vehicle driven by the local player reads move input into LastInput and
 * numbers it; on a client it then runs that input through the client state processor and sends the
 * predicted state to the server. Remote vehicles get LastInput from AddInput instead. Either way
 * the latest input then turns and moves the vehicle.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Character.Input;
using TelraRio.Network;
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
                var reciever = GetComponent<RemoteRecieverVehicle>();
                // The number comes from pre-incrementing the receiver's byte counter, so it wraps
                // from 255 to 0; without a receiver it is 0.
                LastInput = new VehicleInput { Steer = move.x, Throttle = move.y, Increment = reciever ? ++reciever.Increment : (byte)0 };
                // The driver predicts its vehicle and sends the input, numbered, to the server.
                var clientProcessor = GetComponentInChildren<VehicleClientStateProcessor>();
                if (clientProcessor && clientProcessor.ControledClient != null && !ClientManager.IsServer)
                {
                    clientProcessor.GenerateVehicleState(LastInput);
                    ClientManager.Instance.SendMessageToServer(clientProcessor.GetVehicleState(), Channel.Unreliable);
                }
            }

            // No input yet, or no driver, leaves the vehicle to physics alone.
            if (LastInput == null || !CurrentVehicle.IsHaveDriver)
                return;

            // Steer 1 with TurnSpeed 90 and a 0.02 s step turns 1.8 degrees a step, 90 degrees a
            // second.
            transform.rotation *= Quaternion.Euler(0, LastInput.Steer * TurnSpeed * Time.fixedDeltaTime, 0);
            var velocity = transform.forward * LastInput.Throttle * MaxSpeed;
            var body = CurrentVehicle.MainRigidbody;
            // Vertical velocity is kept so gravity and bumps still act; without a rigidbody the
            // transform is moved directly.
            if (body)
                body.velocity = new Vector3(velocity.x, body.velocity.y, velocity.z);
            else
                transform.position += velocity * Time.fixedDeltaTime;
        }
    }
}
