/*
 * Encodes a smart NPC's id, position, rotation, update counter, controller type, movement and
 * camera input, attack state, look target and HP into a fixed bit layout. Before writing, WriteTo
 * clamps the input vectors in place on the caller's state. The look target is sent relative to the
 * NPC's position and rebuilt by adding the decoded position back. ReadFrom and
 * GetDefaultStateEntity both build the nested Input, SmartInput and AttackState objects first, so
 * their fields can be assigned. Every bit width and range in WriteTo must match ReadFrom exactly.
 */
using Assets.Network.BitUtils;
using TelraRio.Character;
using TelraRio.Enemy;
using Network.BitUtils;
using UnityEngine;
using CharacterController = TelraRio.Character.CharacterController;

namespace TelraRio.Network
{
    public class SmartNPCEncodingAdapter : BaseEncodingAdapter<SmartNPCState>
    {
        public override byte GetAdapterId() => AdapterId;

        /// <summary>
        /// This modifies the passed state rather than a copy, so after WriteTo the caller's
        /// InputMove and CamMove stay clamped to -1..1.
        /// </summary>
        private void InputClamp(SmartNPCState state)
        {
            state.Input.SmartInput.InputMove = new Vector3()
            {
                x = UnityEngine.Mathf.Clamp(state.Input.SmartInput.InputMove.x, -1f, 1f),
                y = UnityEngine.Mathf.Clamp(state.Input.SmartInput.InputMove.y, -1f, 1f),
                z = UnityEngine.Mathf.Clamp(state.Input.SmartInput.InputMove.z, -1f, 1f),
            };

            state.Input.SmartInput.CamMove = new Vector3()
            {
                x = UnityEngine.Mathf.Clamp(state.Input.SmartInput.CamMove.x, -1f, 1f),
                y = UnityEngine.Mathf.Clamp(state.Input.SmartInput.CamMove.y, -1f, 1f),
                z = UnityEngine.Mathf.Clamp(state.Input.SmartInput.CamMove.z, -1f, 1f),
            };
        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as SmartNPCState;

            // Clamping first keeps the vectors inside the -1..1 range used by their 5-bit
            // encoding.
            InputClamp(state);

            IdManager.WriteId(buffer, state.Id);

            // The x and z axes use 16 bits over -1000..1000 and are not clamped. The y axis is
            // clamped to -100..500 and uses only 10 bits.
            buffer.WriteFloat(state.Position.x, 16, -1000, 1000);
            buffer.WriteFloat(UnityEngine.Mathf.Clamp(state.Position.y, -100, 500), 10, -100, 500);
            buffer.WriteFloat(state.Position.z, 16, -1000, 1000);

            buffer.WriteQuaternionWithAngle(state.Rotation, 0.04f, EncodeAngleAxis.XYZ);

            // The update counter is sent in 8 bits over 0..255. The reader casts it back to byte.
            buffer.WriteInt(state.Increment, 8, 0, 255);
            // The controller type is written as an int in 3 bits over -1..4.
            buffer.WriteInt((int)state.Input.ControllerType, 3, -1, 4);

            buffer.WriteVector3(state.Input.SmartInput.InputMove, 5, -1, 1, EncodeAngleAxis.XYZ);
            buffer.WriteVector3(state.Input.SmartInput.CamMove, 5, -1, 1, EncodeAngleAxis.XYZ);
            buffer.WriteBool(state.Input.SmartInput.SmoothAimRotation);
            buffer.WriteBool(state.Input.SmartInput.AimTurn);


            // A null AttackState is replaced by a fresh default, so the attack fields below are
            // always written in full.
            var attackState = (state.Input.SmartInput.AttackState != null) ? state.Input.SmartInput.AttackState : new CharacterController.AttackState();
            // Each attack field has its own bit width and range. The reader casts each back to its
            // enum using the same values.
            buffer.WriteInt((int)attackState.MeleeAttackState, 6, -2, 50);
            buffer.WriteInt((int)attackState.RangedAttackState, 3, -1, 4);
            buffer.WriteInt((int)attackState.RangedWeaponType, 4, -1, 9);
            buffer.WriteInt((int)attackState.MeleeWeaponType, 2, 0, 2);
            buffer.WriteBool(attackState.Aim);
            buffer.WriteBool(attackState.CanAttack);

            // The look target is sent as an offset from the NPC, clamped to ±10 per axis. For
            // example, with position (0,0,0) and LookPos (25,3,-4), (10,3,-4) is sent.
            var lookDir = state.Input.SmartInput.LookPos - state.Position;
            lookDir.x = UnityEngine.Mathf.Clamp(lookDir.x, -10, 10);
            lookDir.y = UnityEngine.Mathf.Clamp(lookDir.y, -10, 10);
            lookDir.z = UnityEngine.Mathf.Clamp(lookDir.z, -10, 10);

            buffer.WriteVector3(lookDir, 6, -10, 10, EncodeAngleAxis.XYZ);
            // HP uses 9 bits over 0..511 and is not clamped.
            buffer.WriteFloat(state.HP, 9, 0, 511);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            // The nested input objects are created before reading because the fields below are
            // assigned into them.
            var state = new SmartNPCState();
            state.Input = new NPCInput(BaseNPC.NPCControllerType.Smart);
            state.Input.SmartInput = new SmartHumanoidAnimationController.Input();
            state.Input.SmartInput.AttackState = new CharacterController.AttackState();

            state.Id = IdManager.ReadId(buffer);
            state.Position = new Vector3()
            {
                x = buffer.ReadFloat(16, -1000, 1000, false),
                y = buffer.ReadFloat(10, -100, 500, false),
                z = buffer.ReadFloat(16, -1000, 1000, false),
            };

            // The angle precision of 0.04 must match the writer.
            state.Rotation = buffer.ReadQuaternionWithAngle(0.04f, EncodeAngleAxis.XYZ);
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            var controllerType = (BaseNPC.NPCControllerType)buffer.ReadInt(3, -1, 4);
            state.Input.SmartInput.InputMove = buffer.ReadVector3(5, -1, 1, EncodeAngleAxis.XYZ, false);
            state.Input.SmartInput.CamMove = buffer.ReadVector3(5, -1, 1, EncodeAngleAxis.XYZ, false);
            state.Input.SmartInput.SmoothAimRotation = buffer.ReadBool();
            state.Input.SmartInput.AimTurn = buffer.ReadBool();

            state.Input.SmartInput.AttackState.MeleeAttackState = (CharacterController.MeleeAttackState)buffer.ReadInt(6, -2, 50);
            state.Input.SmartInput.AttackState.RangedAttackState = (CharacterController.RangedAttackState)buffer.ReadInt(3, -1, 4);
            state.Input.SmartInput.AttackState.RangedWeaponType = (Weapon.RangedWeaponType)buffer.ReadInt(4, -1, 9);
            state.Input.SmartInput.AttackState.MeleeWeaponType = (Weapon.MeleeWeapon.MeleeWeaponType)buffer.ReadInt(2, 0, 2);
            state.Input.SmartInput.AttackState.Aim = buffer.ReadBool();
            state.Input.SmartInput.AttackState.CanAttack = buffer.ReadBool();

            // The offset is added back to the position decoded above, so this must come after
            // Position is read. A far target arrives pulled to within 10 units per axis.
            state.Input.SmartInput.LookPos = buffer.ReadVector3(6, -10, 10, EncodeAngleAxis.XYZ, false) + state.Position;
            state.HP = buffer.ReadFloat(9, 0, 511, false);
            return state;
        }

        /// <summary>
        /// Builds the same nested objects as ReadFrom, so a default state has non-null Input,
        /// SmartInput and AttackState.
        /// </summary>
        public override IEncodable GetDefaultStateEntity()
        {
            var state = new SmartNPCState();
            state.Input = new NPCInput(BaseNPC.NPCControllerType.Smart);
            state.Input.SmartInput = new SmartHumanoidAnimationController.Input();
            state.Input.SmartInput.AttackState = new CharacterController.AttackState();

            return state;
        }
    }
}
