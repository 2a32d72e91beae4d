/*
 * Network state entity holding one inventory's item info for the pistol, rifle, grenade, flare gun
 * and ability.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

public class InventoryState : NStateEntity {
  public WeaponeSingleAmmoInventoryItemInfo PistolItemInfo;
  public WeaponeInventoryItemInfo RifleItemInfo;
  public WeaponeSingleAmmoInventoryItemInfo GrenadeItemInfo;
  public WeaponeInventoryItemInfo FlareGunItemInfo;
  public AbilityInventoryItemInfo AbilityItemInfo;
}
