using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Animation state of a player character. Nothing is animated here, so wind-ups finish at once.
    /// </summary>
    public class CharacterAnimationController : MonoBehaviour
    {
        public bool OnGround = true;
        public bool CanShootInCurrentState = true;

        /// <summary>
        /// Plays the ability wind-up, which then fires the ability.
        /// </summary>
        public void UseAbility()
        {
            var abilityController = GetComponent<AbilityController>();
            if (abilityController)
                abilityController.UseAbility();
        }

        /// <summary>
        /// Plays a melee swing; the hit itself is only an animation.
        /// </summary>
        public void ProceedMeleeHit(MeleeAttackState attackState, MeleeWeapon.MeleeWeaponType weaponType)
        {
            var player = GetComponent<Player>();
            Debug.Log("avatar " + (player ? player.GetEntityId() : 0) + " swings " + weaponType + " " + attackState);
        }
    }
}
