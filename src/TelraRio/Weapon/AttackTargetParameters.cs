using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Weapon
{
    /// <summary>
    /// How the pending attack is aimed.
    /// </summary>
    public class AttackTargetParameters
    {
        public AttackMethod AttackMethod;
        public Vector3 Direction;
        public HitEntity Victim;
    }
}
