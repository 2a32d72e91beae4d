/*
 * Encodes a ConnectState as id, the IsConnect flag and a name, and reads them back in that order.
 * The name bound is PlayerAccountInfoManager.MaxCountLetters on both sides, the same limit the
 * AvatarRegisterState nickname uses.
 */
using System;

using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    /// <summary>
    /// Адаптер для кодирования/декодирования состояния статуса игрока.
    /// </summary>
    public class ConnectStateEncodingAdapter : BaseEncodingAdapter<ConnectState>
    {
        #region BaseEncodingAdapter<ConnectState> overrides

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            ConnectState state = encodable as ConnectState;
            // A null argument, or one that is not a ConnectState, writes nothing, so no bits are
            // produced for that call.
            if (state == null)
            {
                return;
            }

            IdManager.WriteId(buffer, state.Id);
            buffer.WriteBool(state.IsConnect);
            buffer.WriteString(state.Name, PlayerAccountInfoManager.MaxCountLetters);
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new ConnectState();

            state.Id = IdManager.ReadId(buffer);
            state.IsConnect = buffer.ReadBool();
            state.Name = buffer.ReadString(PlayerAccountInfoManager.MaxCountLetters);

            return state;
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            // Name starts as an empty string rather than null, so a default state already holds a
            // string for the name field.
            return new ConnectState()
            {
                Name = String.Empty,
            }
            ;
        }
        #endregion
    }
}
