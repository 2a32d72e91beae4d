/*
 * Serializes a physics object's state: a 10-bit id, an 8-bit counter, then position, rotation and
 * velocity, read back in the same order. Position spans -5000 to 5000 and velocity -150 to 150,
 * each with 16 bits per axis. On decode, small velocity components are snapped to zero.
 * AngularVelocity is not part of the wire format and is set only in the default state.
 */
using Assets.Network.BitUtils;
using global::TelraRio.Network.NState;
using Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    public class PdoEncodingAdapter : BaseEncodingAdapter<PdoState>
    {
        public PdoEncodingAdapter()
        {
            
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = (PdoState)encodable;
            
            // Ten bits cover ids 0 to 1023; the value is cast to ushort when read.
            buffer.WriteInt(state.Id, bits: 10, min: 0, max: 1023);
            buffer.WriteInt(state.Increment, bits: 8, min: 0, max: 255);

            buffer.WriteVector3(state.Position, bits: 16, min: -5000f, max: 5000f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            // Rotation uses a precision of 1.0, much coarser than the 0.04 that the NPC adapters
            // use.
            buffer.WriteQuaternionWithAngle(state.Rotation, precision: 1.0f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            buffer.WriteVector3(state.Velocity, bits: 16, min: -150f, max: 150f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new PdoState();
            
            state.Id = (ushort) buffer.ReadInt(bits: 10, min: 0, max: 1023);
            state.Increment = (byte)buffer.ReadInt(bits: 8, min: 0, max: 255);

            state.Position = buffer.ReadVector3(bits: 16, min: -5000f, max: 5000f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ, isRoundNull: false);
            state.Rotation =
                buffer.ReadQuaternionWithAngle(precision: 1.0f,
                    axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            Vector3 velocity = buffer.ReadVector3(bits: 16, min: -150f, max: 150f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ, isRoundNull: false);

            // Components under 0.05 in magnitude become 0, so 0.03 reads as 0 while -0.07 stays
            // -0.07.
            velocity.x = Mathf.Abs(velocity.x) < 0.05f ? 0.0f : velocity.x;
            velocity.y = Mathf.Abs(velocity.y) < 0.05f ? 0.0f : velocity.y;
            velocity.z = Mathf.Abs(velocity.z) < 0.05f ? 0.0f : velocity.z;
            
            state.Velocity = velocity;
            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            var state = new PdoState();
            
            state.Id = 0;
            state.Position = Vector3.zero;
            state.Rotation = Quaternion.identity;
            state.Velocity = Vector3.zero;
            state.AngularVelocity = Vector3.zero;
            state.Increment = 0;

            return state;
        }

        
    }
    
}
