/*
 * Carries a raw byte payload, taken from a BitBuffer by Fetch, as a UNET message.
 */
using Assets.Network.BitUtils;
using UnityEngine.Networking;

namespace TelraRio.Network
{
	public class SimpleBytesMessage : MessageBase
	{
		public const short Id = 48;

		public byte[] data { get; private set; }

		public void Fetch(BitBuffer buffer)
		{
			data = buffer.Fetch();
		}


		public override void Serialize(NetworkWriter writer)
		{
			// WriteBytesFull writes a length prefix, which ReadBytesAndSize reads back.
			writer.WriteBytesFull(data);
		}

		public override void Deserialize(NetworkReader reader)
		{
			data = reader.ReadBytesAndSize();
		}
	}
}
