/*
 * Records who took which pickup. WriteTo sends the pickup's id and then the picker's id through
 * IdManager, and ReadFrom reads them back in that order. A null or mistyped encodable writes
 * nothing, and the default state has both ids at 0.
 */
using Assets.Network.BitUtils;
using TelraRio.Network.Shooting;
using TelraRio.PickUps;
using Network.BitUtils;


namespace TelraRio.Network
{
    public class PickupTakedStateEncodingAdapter : BaseEncodingAdapter<PickupTakedState>
    {
        public PickupTakedStateEncodingAdapter() { }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as PickupTakedState;

            if (state == null)
            {
                return;
            }

            // Swapping these two writes would swap pickup and picker on the reading side.
            IdManager.WriteId(buffer, state.TakedPickupID);
            IdManager.WriteId(buffer, state.PickerID);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new PickupTakedState();

            state.TakedPickupID = IdManager.ReadId(buffer);
            state.PickerID = IdManager.ReadId(buffer);

            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            return new PickupTakedState()
            {
                TakedPickupID = 0,
                PickerID = 0
            };
        }
    }
}
