using System.Collections.Generic;
using UnityEngine;

namespace TelraRio.Character.Input
{
    /// <summary>
    /// Latest value of each control, set by the on-screen controls and read by the character.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public static InputManager Instance;

        private readonly Dictionary<InputType, object> values = new Dictionary<InputType, object>();

        private void Awake()
        {
            Instance = this;
        }

        public void SetInput<T>(InputType type, T value)
        {
            values[type] = value;
        }

        public T GetInput<T>(InputType type, T defaultValue = default(T))
        {
            object value;
            return values.TryGetValue(type, out value) && value is T ? (T)value : defaultValue;
        }
    }
}
