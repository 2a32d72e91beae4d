/*
 * Serializes a player's inventory slot by slot: pistol, rifle, grenade, flare gun and ability.
 * Each slot sends its item id in 8 bits, its ammo counts where the slot has them, and an
 * empty-slot flag. WriteTo clamps each ammo count into the range its field can hold and stores the
 * clamped value back on the passed state, so the caller's object changes. ReadFrom reads the same
 * fields in the same order into new item info objects. GetDefaultStateEntity fills every slot with
 * a new info object so none is null.
 */
using Assets.Network.BitUtils;
using TelraRio.GlobalComponent;
using UnityEngine;

namespace TelraRio.Network
{
    public class InventoryStateEncodingAdapter : BaseEncodingAdapter<InventoryState>
    {
        public InventoryStateEncodingAdapter()
        {
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = (InventoryState) encodable;
            
            // The id is cast to byte, so only its low 8 bits are sent; ReadFrom reads it back with
            // ReadByte.
            buffer.WriteByte((byte)state.Id);
            
            buffer.WriteInt(state.PistolItemInfo.ItemId, bits: 8, min: 0, max: 255);
            // Pistol ammo is clamped to 0..50 and sent in 6 bits, so a count of 64 is written as
            // 50.
            state.PistolItemInfo.AmmoInCartridgeCount = Mathf.Clamp(state.PistolItemInfo.AmmoInCartridgeCount, 0, 50);
            buffer.WriteInt(state.PistolItemInfo.AmmoInCartridgeCount, bits: 6, min: 0, max: 50);
            buffer.WriteBool(state.PistolItemInfo.SlotIsEmpty);
            
            buffer.WriteInt(state.RifleItemInfo.ItemId, bits: 8, min: 0, max: 255);
            // Rifle reserve ammo is clamped to 0..500 and takes 9 bits, which reach 511; the
            // loaded count is clamped to 0..255 in 8 bits.
            state.RifleItemInfo.AmmoOutOfCartridgeCount = Mathf.Clamp(state.RifleItemInfo.AmmoOutOfCartridgeCount, 0, 500);
            state.RifleItemInfo.AmmoInCartridgeCount = Mathf.Clamp(state.RifleItemInfo.AmmoInCartridgeCount, 0, 255);
            buffer.WriteInt(state.RifleItemInfo.AmmoOutOfCartridgeCount, bits: 9, min: 0, max: 500);
            buffer.WriteInt(state.RifleItemInfo.AmmoInCartridgeCount, bits: 8, min: 0, max: 255);
            buffer.WriteBool(state.RifleItemInfo.SlotIsEmpty);
            
            buffer.WriteInt(state.GrenadeItemInfo.ItemId, bits: 8, min: 0, max: 255);
            // The grenade count is clamped to 0..10 and sent in 4 bits, which reach 15.
            state.GrenadeItemInfo.AmmoInCartridgeCount = Mathf.Clamp(state.GrenadeItemInfo.AmmoInCartridgeCount, 0, 10);
            buffer.WriteInt(state.GrenadeItemInfo.AmmoInCartridgeCount, bits: 4, min: 0, max: 10);
            buffer.WriteBool(state.GrenadeItemInfo.SlotIsEmpty);
            
            buffer.WriteInt(state.FlareGunItemInfo.ItemId, bits: 8, min: 0, max: 255);
            // Flare gun reserve is clamped to 0..10 in 4 bits and loaded rounds to 0..7 in 3 bits,
            // so an 8-round count is written as 7.
            state.FlareGunItemInfo.AmmoOutOfCartridgeCount = Mathf.Clamp(state.FlareGunItemInfo.AmmoOutOfCartridgeCount, 0, 10);
            state.FlareGunItemInfo.AmmoInCartridgeCount = Mathf.Clamp(state.FlareGunItemInfo.AmmoInCartridgeCount, 0, 7);
            buffer.WriteInt(state.FlareGunItemInfo.AmmoOutOfCartridgeCount, bits: 4, min: 0, max: 10);
            buffer.WriteInt(state.FlareGunItemInfo.AmmoInCartridgeCount, bits: 3, min: 0, max: 7);
            buffer.WriteBool(state.FlareGunItemInfo.SlotIsEmpty);
            
            // The ability slot has no ammo, only its item id and empty flag.
            buffer.WriteInt(state.AbilityItemInfo.ItemId, bits: 8, min: 0, max: 255);
            buffer.WriteBool(state.AbilityItemInfo.SlotIsEmpty);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new InventoryState();

            state.Id = buffer.ReadByte();
            // Each initializer reads its fields from top to bottom, so the field order here must
            // stay the same as in WriteTo.
            state.PistolItemInfo = new WeaponeSingleAmmoInventoryItemInfo()
                {
                    ItemId = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    AmmoInCartridgeCount = buffer.ReadInt(bits: 6, min: 0, max: 50),
                    SlotIsEmpty = buffer.ReadBool()
                };
            
            state.RifleItemInfo = new WeaponeInventoryItemInfo()
                {
                    ItemId = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    AmmoOutOfCartridgeCount = buffer.ReadInt(bits: 9, min: 0, max: 500),
                    AmmoInCartridgeCount = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    SlotIsEmpty = buffer.ReadBool()
                };
            
            state.GrenadeItemInfo = new WeaponeSingleAmmoInventoryItemInfo()
                {
                    ItemId = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    AmmoInCartridgeCount = buffer.ReadInt(bits: 4, min: 0, max: 10),
                    SlotIsEmpty = buffer.ReadBool()
                };
            
            state.FlareGunItemInfo = new WeaponeInventoryItemInfo()
                {
                    ItemId = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    AmmoOutOfCartridgeCount = buffer.ReadInt(bits: 4, min: 0, max: 10),
                    AmmoInCartridgeCount = buffer.ReadInt(bits: 3, min: 0, max: 7),
                    SlotIsEmpty = buffer.ReadBool()
                };
            
            state.AbilityItemInfo = new AbilityInventoryItemInfo()
                {
                    ItemId = buffer.ReadInt(bits: 8, min: 0, max: 255),
                    SlotIsEmpty = buffer.ReadBool()
                };

            return state;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new InventoryState();
            state.PistolItemInfo = new WeaponeSingleAmmoInventoryItemInfo();
            state.GrenadeItemInfo = new WeaponeSingleAmmoInventoryItemInfo();
            state.FlareGunItemInfo = new WeaponeInventoryItemInfo();
            state.RifleItemInfo = new WeaponeInventoryItemInfo();
            state.AbilityItemInfo = new AbilityInventoryItemInfo();
            return state;
        }
    }
}
