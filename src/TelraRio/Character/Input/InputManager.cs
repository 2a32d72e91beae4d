using TelraRio.Network;
using UnityEngine;

namespace TelraRio.Character.Input
{
    /// <summary>
    /// The value of each control: movement from the Horizontal and Vertical axes, every other control a button
    /// named like its InputType; on an auto-controlled client the bot's controls.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance;

        private PlayerControllerSimulator simulator;

        private void Awake()
        {
            Instance = this;
            simulator = FindObjectOfType<PlayerControllerSimulator>();
        }

        public T GetInput<T>(InputType type, T defaultValue = default(T))
        {
            object value;
            if (simulator && ConnectManager.Instance && ConnectManager.Instance.AutoControlledClient)
                value = simulator.GetInput(type);
            else if (type == InputType.Move)
                value = new Vector2(UnityEngine.Input.GetAxis("Horizontal"), UnityEngine.Input.GetAxis("Vertical"));
            else
                value = UnityEngine.Input.GetAxis(type.ToString()) != 0;
            return value is T ? (T)value : defaultValue;
        }
    }
}
