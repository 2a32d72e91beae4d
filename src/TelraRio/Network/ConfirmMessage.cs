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

        public bool IsMoreActualThan(IActualizable other)
        {
            // Any newer confirm replaces an older comparable one.
            return true;
        }
    }

    public class ConfirmMessageEncodingAdapter : BaseEncodingAdapter<ConfirmMessage>
    {
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var specialEntity = encodable as ConfirmMessage;
            if (specialEntity == null) return;

            // Adapter id takes 5 bits (0..31) and ObjectId 8 bits (0..255); values outside these
            // ranges cannot travel intact.
            buffer.WriteInt(specialEntity.TargetAdapterId, 5, 0, 31);
            buffer.WriteInt(specialEntity.ObjectId, 8, 0, 255);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var specialEntity = new ConfirmMessage();
            specialEntity.TargetAdapterId = (byte)buffer.ReadInt(5, 0, 31);
            specialEntity.ObjectId = (ushort)buffer.ReadInt(8, 0, 255);
            return specialEntity;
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
