using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// The character and skin store items an avatar was spawned with.
    /// </summary>
    public class CharacterSelector : MonoBehaviour
    {
        public int CurrentCharacterItemId;
        public int CurrentSkinItemId;
    }
}
