using System;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Hit points of an entity.
    /// </summary>
    [Serializable]
    public class Health
    {
        public float Max = 100f;
        public float Current = 100f;

        public void Set(float value)
        {
            Current = value;
        }
    }
}
