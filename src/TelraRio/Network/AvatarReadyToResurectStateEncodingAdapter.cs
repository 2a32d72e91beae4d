/*
 * Encodes an AvatarReadyToResurectState as avatar id, spawn point id, character item id and skin
 * item id. The spawn point id goes through the EncodingHelperManager
 * WriteResPointId/ReadResPointId pair. Both item ids use 6 bits over 0..63, so ReadFrom must keep
 * this order and these arguments.
 */
using Assets.Network.BitUtils;
using Network.BitUtils;

namespace TelraRio.Network
{
    public class AvatarReadyToResurectStateEncodingAdapter : BaseEncodingAdapter<AvatarReadyToResurectState>
    {
        #region BaseEncodingAdapter<AvatarReadyToResurectState> overrides

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            // There is no type check: a null or other-typed argument throws at the first field
            // access.
            var state = encodable as AvatarReadyToResurectState;

            IdManager.WriteId(buffer, state.Id);
            EncodingHelperManager.Instance.WriteResPointId(buffer, state.SpawnPointId);
            buffer.WriteInt(state.CharacterItemId, 6, 0, 63);
            buffer.WriteInt(state.SkinItemId, 6, 0, 63);
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new AvatarReadyToResurectState();

            state.Id = IdManager.ReadId(buffer);
            state.SpawnPointId = EncodingHelperManager.Instance.ReadResPointId(buffer);
            state.CharacterItemId = buffer.ReadInt(6, 0, 63);
            state.SkinItemId = buffer.ReadInt(6, 0, 63);

            return state;
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            // Only Id is set; every other field keeps the value of a new
            // AvatarReadyToResurectState.
            return new AvatarReadyToResurectState()
            {
                Id = 0,
            }
            ;
        }
        #endregion
    }
}
