using TelraRio.Character.CharacterController;
using UnityEngine;

namespace TelraRio.Character
{
    /// <summary>
    /// Runs the character's ability.
    /// </summary>
    public class AbilityController : MonoBehaviour
    {
        public Ability Ability;

        public AbilityList GetAbilityName()
        {
            return Ability ? Ability.GetAbilityName() : default(AbilityList);
        }

        public bool CanUse()
        {
            var owner = GetComponent<HitEntity>();
            return Ability && !Ability.IsUsing() && owner && !owner.IsDead;
        }

        public bool IsUsig()
        {
            return Ability && Ability.IsUsing();
        }

        public void UseAbility()
        {
            if (Ability)
                Ability.Use(GetComponent<HitEntity>(), null);
        }

        public void SetProceedTime(float normalizedTime)
        {
            if (Ability)
                Ability.SetProceedTime(normalizedTime);
        }

        /// <summary>
        /// Progress of the running ability in 0..1, the form the ability state is sent in.
        /// </summary>
        public float GetProceedTime()
        {
            return Ability ? Ability.GetNormolizeProceedTime() : 0f;
        }
    }
}
