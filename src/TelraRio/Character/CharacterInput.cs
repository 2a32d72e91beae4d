/*
 * Groups one frame of a character's controls, so the frame can be queued, copied and handed to the
 * player as a single object.
 */
using UnityEngine;

namespace TelraRio.Character
{
    /// <summary>
    /// One frame of a character's control input.
    /// </summary>
    public class CharacterInput
    {
        public Vector2 MoveInput;
        public Vector3 LookPos;
        public bool ShootRope;
        public bool Jump;
        public bool Sprint;
        public bool Walk;
        public bool Attack;
        public bool Aim;
        public bool Grenade;
        public bool DoAbility;
        public bool Crouch;
        public bool Reset;
        public bool Recharge;
        /// <summary>
        /// Weapon switch direction taken from the truncated axis value; zero means no switch.
        /// </summary>
        public int SwitchWeapon;
        public byte Increment;
        public PLayerRagdollStatus RagdollStatus;

        public CharacterInput Copy()
        {
            // MemberwiseClone makes a shallow copy, so setting a field on the copy leaves the
            // original frame unchanged.
            return (CharacterInput)MemberwiseClone();
        }
    }
}
