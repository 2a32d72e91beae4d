/*
 * Encodes the spawn of a player avatar as an id, a nickname, a local-avatar flag, character and
 * skin item ids, and a connection id. ReadFrom reads the fields back in the same order with the
 * same widths and length limit.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    public class SpawnAvatarEncodingAdapter : BaseEncodingAdapter<SpawnAvatarState>
    {
        public override byte GetAdapterId() => AdapterId;

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as SpawnAvatarState;

            IdManager.WriteId(buffer, state.Id);
            // The nickname is limited by PlayerAccountInfoManager.MaxCountLetters, and the reader
            // uses the same limit.
            buffer.WriteString(state.NickName, PlayerAccountInfoManager.MaxCountLetters);
            buffer.WriteBool(state.IslocalAvatar);
            // Character and skin item ids each get 6 bits over 0..63.
            buffer.WriteInt(state.ChracterItemId, 6, 0, 63);
            buffer.WriteInt(state.SkinItemId, 6, 0, 63);
            // The connection id is written as a full ushort.
            buffer.WriteUShort(state.ConnectionId);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new SpawnAvatarState();

            state.Id = IdManager.ReadId(buffer);
            state.NickName = buffer.ReadString(PlayerAccountInfoManager.MaxCountLetters);
            state.IslocalAvatar = buffer.ReadBool();
            state.ChracterItemId = buffer.ReadInt(6, 0, 63);
            state.SkinItemId = buffer.ReadInt(6, 0, 63);
            state.ConnectionId = buffer.ReadUShort();

            return state;
        }

        /// <summary>
        /// Only NickName is set explicitly. The other fields keep their type defaults.
        /// </summary>
        public override IEncodable GetDefaultStateEntity()
        {
            var state = new SpawnAvatarState();
            state.NickName = string.Empty;

            return state;
        }
    }
}
