using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Sets up an avatar with the chosen character and skin items.
    /// </summary>
    public class PlayerInitializer : MonoBehaviour
    {
        public int CharacterItemId;
        public int SkinItemId;

        public virtual void Init(int characterItemId, int skinItemId)
        {
            CharacterItemId = characterItemId;
            SkinItemId = skinItemId;
        }
    }
}
