using System.Linq;
using TelraRio.Character;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// The five inventory slots of a character: 0 pistol, 1 rifle, 2 grenade, 3 flare gun,
    /// 4 ability.
    /// </summary>
    public class InventoryController : MonoBehaviour
    {
        private const int AbilitySlot = 4;

        private readonly InventoryItemInfo[] slots =
        {
            new WeaponeSingleAmmoInventoryItemInfo(),
            new WeaponeInventoryItemInfo(),
            new WeaponeSingleAmmoInventoryItemInfo(),
            new WeaponeInventoryItemInfo(),
            new AbilityInventoryItemInfo()
        };

        public InventoryItemInfo GetInfo(int slot)
        {
            return slots[slot];
        }

        public void SetItemInfo(InventoryItemInfo info, int slot)
        {
            slots[slot] = info;
        }

        /// <summary>
        /// True when the ability slot is filled and holds the given ability; a copy whose ability is idle takes up the
        /// one named, if the character carries it.
        /// </summary>
        public bool ActualInfoOfAbility(AbilityList ability)
        {
            var abilityController = GetComponent<AbilityController>();
            if (abilityController && !abilityController.IsUsig())
                abilityController.Ability = GetComponentsInChildren<Ability>().FirstOrDefault(carried => carried.GetAbilityName() == ability) ?? abilityController.Ability;
            return !slots[AbilitySlot].SlotIsEmpty && abilityController && abilityController.GetAbilityName() == ability;
        }
    }
}
