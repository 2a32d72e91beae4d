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

        private void Start()
        {
            // An avatar that carries an ability holds it in its inventory's ability slot (4).
            var inventory = GetComponent<TelraRio.GlobalComponent.InventoryController>();
            if (Ability && inventory)
                inventory.GetInfo(4).SlotIsEmpty = false;
        }

        public void UseAbility()
        {
            if (!Ability)
                return;

            var owner = GetComponent<HitEntity>();
            var wasUsing = Ability.IsUsing();
            Ability.Use(owner, null);
            if (!wasUsing && Ability.IsUsing())
                Debug.Log("avatar " + owner.GetEntityId() + " uses " + Ability.GetAbilityName());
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
