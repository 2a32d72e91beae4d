using Assets.Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// An encoding adapter is a component of the Game scene's registry; EncodingAdapterHelper gives it
    /// its AdapterId, the code that heads each message on the wire.
    /// </summary>
    public abstract class BaseEncodingAdapter : MonoBehaviour, IEncodingAdapter
    {
        public byte AdapterId;

        public abstract byte GetAdapterId();

        public abstract void WriteTo(BitBuffer buffer, IEncodable encodable);

        public abstract IEncodable ReadFrom(BitBuffer buffer);

        public abstract IEncodable GetDefaultStateEntity();
    }

    public abstract class BaseEncodingAdapter<T> : BaseEncodingAdapter where T : IEncodable
    {
    }
}
