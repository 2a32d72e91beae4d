/*
 * Avatar snapshot that bundles character input, health, weapon, death and ability flags, moving
 * and attack input, transformer status and a vehicle id. IActualizable lets a receiver decide
 * whether an incoming snapshot replaces the one it holds.
 */
using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Vehicle;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Full character state; only states with the same Id are compared, and a newer Increment,
    /// across the byte's wrap, wins.
    /// </summary>
    public class AvatarState : NStateEntity, IActualizable
    {
        public CharacterInput Input;
        public float Hp;
        public int WeaponId;
        public bool IsDead;
        public bool WeaponNeedRecharge;
        public bool DoAbility;

        public AvatarMovingInput MovingInput;
        public AvatarAttackInput AttackInput;       

        public TransformerStatus CurrentTransformerStatus;

        public ushort VehicleId;

        public bool IsComparableWith(IActualizable other)
        {
            AvatarState syncInfo = other as AvatarState;

            return syncInfo != null
                && this.Id == syncInfo.Id;
        }

        public bool IsMoreActualThan(IActualizable other)
        {
            // A state for another avatar never replaces this one, so a type or Id mismatch returns
            // false before any increment is compared.
            if (!IsComparableWith(other))
            {
                return false;
            }

            AvatarState syncInfo = other as AvatarState;

            return syncInfo != null
                && BaseNStateProcessor.CheckIncrement(Increment, syncInfo.Increment);
        }
    }
}
