/*
 * Holds one character's melee and ranged attack states and weapon types, plus its aiming and
 * may-attack flags.
 */
using TelraRio.Weapon;

namespace TelraRio.Character.CharacterController
{
    public class AttackState
    {
        public MeleeAttackState MeleeAttackState;
        public RangedAttackState RangedAttackState;
        public RangedWeaponType RangedWeaponType;
        public MeleeWeapon.MeleeWeaponType MeleeWeaponType;
        public bool Aim;
        public bool CanAttack;
    }
}
