using UnityEngine;

namespace TelraRio.Character.Input
{
    /// <summary>
    /// The value of each on-screen control; the controls are not part of this module, so every control reads
    /// as untouched.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance;

        private void Awake()
        {
            Instance = this;
        }

        public T GetInput<T>(InputType type, T defaultValue = default(T))
        {
            return defaultValue;
        }
    }
}
