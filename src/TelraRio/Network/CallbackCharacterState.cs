/*
 * Character status entity with health, weapon id, death, ammo, recharge and ground flags and an
 * int SwitchWeaponOnServer, ordered through IActualizable by Id first and then by Increment.
 */
using TelraRio.Network;

namespace TelraRio.Network
{
    public class CallbackCharacterState : NStateEntity, IActualizable
    {
        public float Hp;
        public int WeaponId;
        public bool IsDead;
        public bool AmmoIsNull;
        public bool WeaponNeedRecharge;
        public bool OnGround;
        public int SwitchWeaponOnServer;

        /// <summary>
        /// Both type and Id must match. A null or differently typed argument fails the cast and
        /// yields false, so such states are never ordered against this one.
        /// </summary>
        public bool IsComparableWith(IActualizable other)
        {
            CallbackCharacterState syncInfo = other as CallbackCharacterState;

            return syncInfo != null
                && this.Id == syncInfo.Id;
        }

        /// <summary>
        /// Newer only for the same Id with a newer Increment, across the byte's wrap.
        /// </summary>
        public bool IsMoreActualThan(IActualizable other)
        {
            if (!IsComparableWith(other))
            {
                return false;
            }

            CallbackCharacterState syncInfo = other as CallbackCharacterState;

            return syncInfo != null
                && BaseNStateProcessor.CheckIncrement(this.Increment, syncInfo.Increment);
        }
    }
}
