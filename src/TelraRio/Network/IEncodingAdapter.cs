/*
 * Encodes and decodes one state type under a fixed adapter id.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{
    public interface IEncodingAdapter
    {
        byte GetAdapterId();

        void WriteTo(BitBuffer buffer, IEncodable encodable);

        IEncodable ReadFrom(BitBuffer buffer);

        IEncodable GetDefaultStateEntity();
    }
}
