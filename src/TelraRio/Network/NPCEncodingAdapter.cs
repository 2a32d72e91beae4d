/*
 * Packs an NPC's id, position, rotation, counter and controller type into a bit buffer, then a
 * padding bit, then a tail that depends on the controller type. Only the Simple, Smart and
 * Pedestrian types have a tail: a single move flag, written by SimpleWrite and read by SimpleRead.
 * Other types send nothing after the padding bit and leave Input as a fresh NPCState has it.
 * SimpleRead rebuilds the input's forward direction from the decoded rotation, so rotation has to
 * be read before the tail. The default state is an NPC at the origin with identity rotation and a
 * Simple input.
 */
using Assets.Network.BitUtils;
using TelraRio.Enemy;
using static TelraRio.Enemy.BaseNPC;
using TelraRio.Network.Shooting;
using Network.BitUtils;
using UnityEngine;

namespace TelraRio.Network
{
    public class NPCEncodingAdapter : BaseEncodingAdapter<NPCState>
    {
        public NPCEncodingAdapter()
        {
           
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        #region Encode
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as NPCState;
            

            IdManager.WriteId(buffer,state.Id);
            buffer.WriteFloat(state.Position.x, bits: 16, min: -1000f, max: 1000f);
            // Height is clamped to -100..500 before it gets its 10 bits; x and z are written
            // unclamped over -1000..1000.
            buffer.WriteFloat(Mathf.Clamp(state.Position.y,-100,500),bits: 10, min: -100f, max:500);
            buffer.WriteFloat(state.Position.z, bits: 16, min: -1000f, max: 1000f);
            
            buffer.WriteQuaternionWithAngle(state.Rotation, precision: 0.04f,
                axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            buffer.WriteInt(state.Increment, bits: 8, min: 0, max: 255);
            // Three bits cover the range -1 to 4 given here.
            buffer.WriteInt((int)state.Input.ControllerType, bits: 3, min: -1, max: 4);
            // This bit is always written as false; ReadFrom skips it.
            buffer.WriteBool(false);

            switch (state.Input.ControllerType)
            {
                case NPCControllerType.Simple:
                case NPCControllerType.Smart:
                case NPCControllerType.Pedestrian:
                    SimpleWrite(buffer, state);
                    break;
            }
        }

        #endregion

        #region Decode
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new NPCState();
            
            state.Id = IdManager.ReadId(buffer);
            state.Position = new Vector3
            {
                x = buffer.ReadFloat(bits: 16, min: -1000f, max: 1000f, false),
                y = buffer.ReadFloat(bits: 10, min: -100f, max: 500f, false),
                z = buffer.ReadFloat(bits: 16, min: -1000f, max: 1000f, false)
            };
            

            state.Rotation =
                buffer.ReadQuaternionWithAngle(precision: 0.04f,
                    axis : global::Network.BitUtils.EncodeAngleAxis.XYZ);
            state.Increment = (byte) buffer.ReadFloat(bits: 8, min: 0, max: 255, false);
            NPCControllerType controllerType = (NPCControllerType) buffer.ReadInt(bits: 3, min: -1, max: 4);
            // Reads and drops the padding bit so that the move flag which follows lines up.
            buffer.ReadBool();
          

            switch (controllerType)
            {
                case NPCControllerType.Simple:
                case NPCControllerType.Smart:
                case NPCControllerType.Pedestrian:
                    // Smart and Pedestrian inputs come back with the Simple controller type,
                    // because SimpleRead builds its NPCInput as Simple.
                    state.Input = SimpleRead(buffer, state);
                    break;
            }

            return state;
        }

        #endregion

        #region Simple

        /// <summary>
        /// Gives the same move flag as SimpleWrite, but as BitData instead of writing it to a
        /// buffer.
        /// </summary>
        private BitData SimpleEncode(NPCState state)
        {
            return BitData.FromBool(state.Input == null || state.Input.SimpleInput == null || state.Input.SimpleInput.Move);
        }

        private void SimpleWrite(BitBuffer buffer, NPCState state)
        {
            // A missing Input or SimpleInput is sent as Move true.
            buffer.WriteBool(state.Input == null || state.Input.SimpleInput == null || state.Input.SimpleInput.Move);
        }

        private NPCInput SimpleDecode(BitData data, NPCState state)
        {
            var npcInput = new NPCInput(NPCControllerType.Simple);
            // Keeps a SimpleInput the constructor may already have made, and creates one only when
            // it is null.
            npcInput.SimpleInput = npcInput.SimpleInput ?? new SimpleHumanoidController.Input();


            npcInput.SimpleInput.Move = data.ExtractBool(out data);
            // Forward is not sent; it is the decoded rotation applied to Vector3.forward, so an
            // identity rotation gives (0, 0, 1).
            npcInput.SimpleInput.RotationForward = state.Rotation * Vector3.forward;
             
            return npcInput;
        }

        private NPCInput SimpleRead(BitBuffer buffer, NPCState state)
        {
            var npcInput = new NPCInput(NPCControllerType.Simple);
            npcInput.SimpleInput = npcInput.SimpleInput ?? new SimpleHumanoidController.Input();


            npcInput.SimpleInput.Move = buffer.ReadBool();
            npcInput.SimpleInput.RotationForward = state.Rotation * Vector3.forward;
             
            return npcInput;
        }

        #endregion

        public override IEncodable GetDefaultStateEntity()
        {
            NPCState state = new NPCState()
            {
                Id = 0,
                Increment = 0,
                Position = Vector3.zero,
                Rotation = Quaternion.identity,
                Input = new NPCInput(NPCControllerType.Simple)
            };

            state.Input.SimpleInput = new SimpleHumanoidController.Input();
            return state;
        }
    }
}
