/*
 * Defines the acknowledgement message, which names a target adapter id and an object id, and its
 * encoding adapter, which packs both fields into a BitBuffer and reads them back in the same
 * order.
 */
using Assets.Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    public class ConfirmMessage : IActualizable, IEncodable
    {
        public byte TargetAdapterId;

        public ushort ObjectId;

        public bool IsComparableWith(IActualizable other)
        {
            var otherState = other as ConfirmMessage;
            return otherState != null 
                && TargetAdapterId == otherState.TargetAdapterId 
                && ObjectId == otherState.ObjectId;
        }

        /// <summary>
        /// Returns true unconditionally, so this message never ranks as older than another.
        /// </summary>
        public bool IsMoreActualThan(IActualizable other)
        {
            return true;
        }
    }

    public class ConfirmMessageEncodingAdapter : BaseEncodingAdapter<ConfirmMessage>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var confirmMessage = encodable as ConfirmMessage;
            if (confirmMessage == null) return;

            // The adapter id takes 5 bits (0–31) and the object id 8 bits (0–255); ReadFrom must
            // read the same widths and ranges in the same order.
            buffer.WriteInt(confirmMessage.TargetAdapterId, 5, 0, 31);
            buffer.WriteInt(confirmMessage.ObjectId, 8, 0, 255);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var confirmMessage = new ConfirmMessage();
            confirmMessage.TargetAdapterId = (byte)buffer.ReadInt(5, 0, 31);
            confirmMessage.ObjectId = (ushort)buffer.ReadInt(8, 0, 255);
            return confirmMessage;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            return new ConfirmMessage()
            {
                TargetAdapterId = 0,
                ObjectId = 0
            };
        }
    }
}
