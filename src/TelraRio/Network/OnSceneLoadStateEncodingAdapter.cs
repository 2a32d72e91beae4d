/*
 * Sends which location a scene load refers to: WriteEnum puts the state's Locations value into the
 * buffer, and ReadEnum reads it back into a new OnSceneLoadState. No other field is sent, and the
 * default state uses Locations.None.
 */
using Assets.Network.BitUtils;

namespace TelraRio.Network
{    
    public class OnSceneLoadStateEncodingAdapter : BaseEncodingAdapter<OnSceneLoadState>
    {
        public OnSceneLoadStateEncodingAdapter()
        {
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var stateEntity = new OnSceneLoadState()
            {
                Location = buffer.ReadEnum<Locations>()
            };
            return stateEntity;
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            // The cast throws if a non-null encodable of another type is passed.
            var state = (OnSceneLoadState) encodable;
            
            buffer.WriteEnum<Locations>(state.Location);
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var stateEntity = new OnSceneLoadState()
            {
                Location = Locations.None
            };
            return stateEntity;
        }
    }
}
