using System.Linq;
using TelraRio.Character;
using TelraRio.Network;
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// The five inventory slots of a character: 0 pistol, 1 rifle, 2 grenade, 3 flare gun,
    /// 4 ability. On the server the weapon slots hold the weapons the character carries: its first
    /// two weapons (the pistol and the rifle, whose slot is their weapon index) and its grenades; a
    /// client's slots take what the server sends.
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

        private void Update()
        {
            if (!ClientManager.IsServer)
                return;

            var weapons = GetComponent<WeaponController>();
            var changed = false;
            for (int slot = 0; slot < 2 && slot < weapons.Weapons.Length; slot++)
            {
                changed |= FillWeaponSlot(slot, weapons.Weapons[slot] as RangedWeapon);
            }
            changed |= FillWeaponSlot(2, weapons.Grenades);
            // A change goes to the owner at once rather than with the next periodic send.
            if (changed)
                GetComponent<InventoryPriorityController>().RaisePriority();
        }

        /// <summary>
        /// The slot's item id is its number; a weapon not carried leaves its slot empty.
        /// </summary>
        private bool FillWeaponSlot(int slot, RangedWeapon weapon)
        {
            var info = (WeaponeSingleAmmoInventoryItemInfo)slots[slot];
            var spare = info as WeaponeInventoryItemInfo;
            if (!weapon || !info.SlotIsEmpty && info.AmmoInCartridgeCount == weapon.AmmoInCartridgeCount && (spare == null || spare.AmmoOutOfCartridgeCount == weapon.AmmoOutOfCartridgeCount))
                return false;

            info.ItemId = slot;
            info.SlotIsEmpty = false;
            info.AmmoInCartridgeCount = weapon.AmmoInCartridgeCount;
            if (spare != null)
                spare.AmmoOutOfCartridgeCount = weapon.AmmoOutOfCartridgeCount;
            return true;
        }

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
