/*
 * Encodes an AvatarRegisterState as nickname, character item id and skin item id; no player id is
 * written. The nickname bound comes from PlayerAccountInfoManager.MaxCountLetters on both sides.
 * Both item ids use 6 bits over 0..63.
 */
using Assets.Network.BitUtils;

using Network.BitUtils;

using System;

namespace TelraRio.Network
{
    public class AvatarRegisterStateEncodingAdapter : BaseEncodingAdapter<AvatarRegisterState>
    {
        public AvatarRegisterStateEncodingAdapter()
        {
        }

        #region BaseEncodingAdapter<AvatarRegisterState> overrides

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            // The initializer order matches WriteTo: name first, then character item, then skin
            // item.
            var state = new AvatarRegisterState()
            {
                NickName = buffer.ReadString(PlayerAccountInfoManager.MaxCountLetters),
                CharacterItemId = buffer.ReadInt(6, 0, 63),
                SkinItemId = buffer.ReadInt(6, 0, 63),
            };

            return state;
        }

        /// <See cref="BaseEncodingAdapter.WriteTo"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as AvatarRegisterState;

            // A null nickname is replaced with an empty string on the caller's own state object,
            // so the change persists after WriteTo returns.
            if (state.NickName == null)
            {
                state.NickName = String.Empty;
            }
            buffer.WriteString(state.NickName, PlayerAccountInfoManager.MaxCountLetters);
            buffer.WriteInt(state.CharacterItemId, 6, 0, 63);
            buffer.WriteInt(state.SkinItemId, 6, 0, 63);
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            // Both item ids default to 1 rather than 0, and the nickname defaults to an empty
            // string.
            var state = new AvatarRegisterState()
            {
                NickName = String.Empty,
                CharacterItemId = 1,
                SkinItemId = 1,
            }
            ;
            return state;
        }
        #endregion
    }
}
