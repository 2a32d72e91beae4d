/*
 * Encodes a pickup spawner's id, counter, pickup type, subtype and a timer fraction, and decodes
 * them in the same order into a new PickupSpawnerState. The default is spawner 0 with a Money
 * pickup of subtype 0.
 */
using Assets.Network.BitUtils;
using TelraRio.Network.Shooting;
using TelraRio.PickUps;
using Network.BitUtils;


namespace TelraRio.Network
{
    public class PickupSpawnerStateEncodingAdapter : BaseEncodingAdapter<PickupSpawnerState>
    {
        public PickupSpawnerStateEncodingAdapter()
        {
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as PickupSpawnerState;

            // A null or mistyped encodable writes nothing.
            if (state == null)
            {
                return;
            }

            IdManager.WriteId(buffer, state.Id);
            buffer.WriteByte(state.Increment);
            buffer.WriteEnum<PickupType>(state.PickupType);    

            // The subtype range starts at -1; six bits cover -1 to 60.
            buffer.WriteInt(state.PickupSubType, bits: 6, min: -1, max: 60);
            // The timer is a fraction from 0 to 1 held in only 4 bits, which allow at most 16
            // distinct values.
            buffer.WriteFloat(state.NormalizedTimerValue, bits: 4, min: 0f, max: 1f);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new PickupSpawnerState();

            state.Id = IdManager.ReadId(buffer);
            state.Increment = buffer.ReadByte();
            state.PickupType = buffer.ReadEnum<PickupType>();
            state.PickupSubType = buffer.ReadInt(bits: 6, min: -1, max: 60);
            state.NormalizedTimerValue = buffer.ReadFloat(bits: 4, min: 0f, max: 1f, isRoundNull: true);

            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new PickupSpawnerState();

            state.Id = 0;
            state.PickupType = PickupType.Money;
            state.PickupSubType = 0;

            return state;
        }
    }
}
