using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    public class Human : HitEntity
    {
        /// <summary>
        /// Root of the visible model, searched for the character's renderers.
        /// </summary>
        public GameObject rootModel;
    }
}
