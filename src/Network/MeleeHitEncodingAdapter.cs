/*
 * Turns a melee hit into bits and back. WriteTo puts the owner id, the attack state and the weapon
 * type into the buffer, and ReadFrom takes them out in that same order to build a fresh
 * MeleeHitState. GetDefaultStateEntity gives the starting value: owner 0 with the DoubleArmHit1
 * attack and the Hand weapon.
 */
using Assets.Network.BitUtils;
using TelraRio.Character;
using TelraRio.Network;
using TelraRio.Network.NState;
using static TelraRio.Weapon.MeleeWeapon;

namespace Network
{
    public class MeleeHitEncodingAdapter : BaseEncodingAdapter<MeleeHitState>
    {
        public MeleeHitEncodingAdapter()
        {
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as MeleeHitState;
            // Anything that is not a MeleeHitState, null included, leaves the buffer untouched.
            if (state == null)
            {
                return;
            }

            IdManager.WriteId(buffer, (ushort) state.OwnerId);
            // Six bits hold attack states 0 to 63, since (1 << 6) - 1 is 63; weapon types below
            // get three bits, 0 to 7.
            buffer.WriteInt((int) state.MeleeAttackState, bits: 6, min: 0, max: (1 << 6) - 1);
            buffer.WriteInt((int) state.MeleeWeaponType, bits: 3, min: 0, max: (1 << 3) - 1);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            // Field reads run in initializer order, which has to match the write order in WriteTo.
            MeleeHitState state = new MeleeHitState()
                {
                    OwnerId = IdManager.ReadId(buffer),
                    MeleeAttackState = (TelraRio.Character.CharacterController.MeleeAttackState)buffer.ReadInt(bits: 6, min: 0, max: (1 << 6) - 1),
                    MeleeWeaponType = (MeleeWeaponType)buffer.ReadInt(bits: 3, min: 0, max: (1 << 3) - 1)
                };

            return state;
        }
        
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            MeleeHitState state = new MeleeHitState()
                {
                    OwnerId = 0,
                    MeleeAttackState = TelraRio.Character.CharacterController.MeleeAttackState.DoubleArmHit1,
                    MeleeWeaponType = MeleeWeaponType.Hand
                };

            return state;
        }
    }
}
