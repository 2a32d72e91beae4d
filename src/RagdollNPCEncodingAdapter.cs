/*
 * Packs a ragdoll NPC's id, position, rotation, counter, up flag and velocity into a bit buffer,
 * and unpacks them in the same order. The y axis is clamped before writing and gets 10 bits over
 * -100 to 500, while x and z get 16 bits over -1000 to 1000. ReadFrom builds the NPCInput with the
 * Ragdoll controller type before it sets RagdollIsUp. The default state also carries a Ragdoll
 * input, so Input is not left empty.
 */
using Assets.Network.BitUtils;
using TelraRio.Enemy;
using static TelraRio.Enemy.BaseNPC;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using Network.BitUtils;
using UnityEngine;

public class RagdollNPCEncodingAdapter : BaseEncodingAdapter<RagdollNpcState>
{
    public RagdollNPCEncodingAdapter()
    {
       
    }

    public override byte GetAdapterId()
    {
        return AdapterId;
    }

    #region Encode
    public override void WriteTo(BitBuffer buffer, IEncodable encodable)
    {
        var state = encodable as RagdollNpcState;

        IdManager.WriteId(buffer,state.Id);
        buffer.WriteFloat(state.Position.x, bits: 16, min: -1000f, max: 1000f);
        // A height of 620 is written as 500 and one of -150 as -100, which keeps y inside the
        // range the 10-bit field covers.
        buffer.WriteFloat(Mathf.Clamp(state.Position.y,-100,500),bits: 10, min: -100f, max:500);
        buffer.WriteFloat(state.Position.z, bits: 16, min: -1000f, max: 1000f);
        buffer.WriteQuaternionWithAngle(state.Rotation, precision: 0.04f,
            axis : Network.BitUtils.EncodeAngleAxis.XYZ);
        // Increment goes out as 8 bits, 0 to 255, and is cast back to byte when read.
        buffer.WriteInt(state.Increment, bits: 8, min: 0, max: byte.MaxValue);
        buffer.WriteBool(state.Input.RagdollIsUp);
        buffer.WriteVector3(state.Velocity ,bits : 8,  min: -40f, max: 40f, 
            axis: EncodeAngleAxis.XYZ);
    }

    #endregion

    #region Decode
    public override IEncodable ReadFrom(BitBuffer buffer)
    {
        var state = new RagdollNpcState();
        
        state.Id = IdManager.ReadId(buffer);
        state.Position = new Vector3
        {
            x = buffer.ReadFloat(bits: 16, min: -1000f, max: 1000f, false),
            y = buffer.ReadFloat(bits: 10, min: -100f, max: 500f, false),
            z = buffer.ReadFloat(bits: 16, min: -1000f, max: 1000f, false)
        };
        

        state.Rotation =
            buffer.ReadQuaternionWithAngle(precision: 0.04f,
                axis : Network.BitUtils.EncodeAngleAxis.XYZ);
        state.Increment = (byte) buffer.ReadInt(bits: 8, min: 0, max: byte.MaxValue);

        state.Input = new NPCInput(NPCControllerType.Ragdoll);
        state.Input.RagdollIsUp = buffer.ReadBool();
        state.Velocity = buffer.ReadVector3(bits : 8,  min: -40f, max: 40f, 
            axis: EncodeAngleAxis.XYZ, false);

        return state;
    }

    #endregion
    
    public override IEncodable GetDefaultStateEntity()
    {
        RagdollNpcState state = new RagdollNpcState()
        {
            Input = new NPCInput(NPCControllerType.Ragdoll),
        };
        
        return state;
    }
    
}
