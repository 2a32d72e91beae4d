/*
 * Converts a full AvatarState snapshot to and from a BitBuffer: id, move and look input, position,
 * rotation, health, weapon, flags, transformer status and vehicle id. Before writing, EncodeInput
 * folds the separate movement and attack booleans of the input into one AvatarMovingInput and one
 * AvatarAttackInput. After reading, DecodeInput expands those two enums back into booleans. Each
 * read in ReadFrom mirrors a write in WriteTo at the same position with the same bit and range
 * arguments, so a field must be added or moved in both. WriteTo also stores the derived enums on
 * the state object it is given.
 */
using System;

using Assets.Network.BitUtils;

using TelraRio.Character;
using TelraRio.GlobalComponent;
using TelraRio.Vehicle;

using Network.BitUtils;

using UnityEngine;

namespace TelraRio.Network
{
    public class AvatarEncodingAdapter : BaseEncodingAdapter<AvatarState>
    {
        public AvatarEncodingAdapter()
        {

        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as AvatarState;

            // EncodeInput assigns both enums on every branch, so these resets are always
            // overwritten.
            state.MovingInput = AvatarMovingInput.None;
            state.AttackInput = AvatarAttackInput.None;
            EncodeInput(state);

            IdManager.WriteId(buffer, state.Id);
            buffer.WriteVector2(state.Input.MoveInput, 3, -1, 1, EncodeAngleAxis.XY);
            buffer.WriteVector3(state.Input.LookPos, 6, -1f, 1f, EncodeAngleAxis.XYZ);

            EncodingHelperManager.Instance.WritePosition(buffer, state.Position, 0.05f);

            buffer.WriteQuaternionWithAngle(TelraRio.GlobalComponent.Utils.Clamp(state.Rotation, -1, 1), 2f, EncodeAngleAxis.XYZ);

            buffer.WriteEnum(state.MovingInput);
            buffer.WriteEnum(state.AttackInput);
            // Health is clamped to 0..100 before encoding, so 120 is sent as 100 and -5 as 0. The
            // reader uses the same 7 and 0..100 arguments.
            buffer.WriteFloat(UnityEngine.Mathf.Clamp(state.Hp, 0, 100), 7, 0f, 100f);
            buffer.WriteInt(state.WeaponId, 6, 0, 63);
            buffer.WriteInt(state.Increment, 8, 0, 255);
            buffer.WriteBool(state.WeaponNeedRecharge);
            buffer.WriteBool(state.IsDead);
            // DoAbility has no value in either enum, so it travels as its own bit.
            buffer.WriteBool(state.Input.DoAbility);
            buffer.WriteEnum(state.CurrentTransformerStatus);

            IdManager.WriteId(buffer, state.VehicleId);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            // Only Input is created here. Fields that are not on the wire, such as Velocity,
            // AngularVelocity and Crouch, keep whatever a new AvatarState and CharacterInput hold.
            var state = new AvatarState
            {
                Input = new CharacterInput()
            }
            ;

            state.Id = IdManager.ReadId(buffer);
            state.Input.MoveInput = buffer.ReadVector2(3, -1f, 1f, EncodeAngleAxis.XY, true);
            state.Input.LookPos = buffer.ReadVector3(6, -1f, 1f, EncodeAngleAxis.XYZ, false);
            state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, 0.05f);
            state.Rotation = buffer.ReadQuaternionWithAngle(2f, EncodeAngleAxis.XYZ);
            state.MovingInput = buffer.ReadEnum<AvatarMovingInput>();
            state.AttackInput = buffer.ReadEnum<AvatarAttackInput>();

            // This needs both enums, so it can only run after they are read. It changes nothing
            // but Input, so the reads that follow are unaffected.
            DecodeInput(state);

            // This format does not carry SwitchWeapon, so it is reset to 0 on every read.
            state.Input.SwitchWeapon = 0;
            state.Hp = buffer.ReadFloat(7, 0, 100, true);
            state.WeaponId = buffer.ReadInt(6, 0, 63);
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            state.WeaponNeedRecharge = buffer.ReadBool();
            state.IsDead = buffer.ReadBool();
            state.Input.DoAbility = buffer.ReadBool();
            state.CurrentTransformerStatus = buffer.ReadEnum<TransformerStatus>();

            state.VehicleId = IdManager.ReadId(buffer);

            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            // The default snapshot is a robot with identity rotation, zero position and
            // velocities, and a LookPos of Vector3.one.
            return new AvatarState()
            {
                Id = 0,
                Position = UnityEngine.Vector3.zero,
                Input = new CharacterInput()
                {
                    Crouch = false,
                    MoveInput = Vector2.zero,
                    Sprint = false,
                    Walk = false,
                    LookPos = Vector3.one,
                    Reset = false,
                    Jump = false,
                    ShootRope = false,
                    SwitchWeapon = 0,
                    Attack = false,
                    Aim = false
                },
                Rotation = Quaternion.identity,
                Velocity = Vector3.zero,
                AngularVelocity = Vector3.zero,
                Increment = 0,
                CurrentTransformerStatus = TransformerStatus.Robot,
                VehicleId = 0,
            };
        }

        /// <summary>
        /// For movement, the priority is Ragdolled, then ShootRope, Jump, Sprint, Walk and None.
        /// For attack, Attack beats Aim, and Grenade is checked afterwards, so it overrides both.
        /// Only one value per enum is sent, so lower-priority flags are dropped: Jump with Sprint
        /// sends only Jump, and Attack with Grenade sends only Grenade.
        /// </summary>
        private void EncodeInput(AvatarState state)
        {
            if (state.Input.RagdollStatus.Equals(PLayerRagdollStatus.Ragdolled))
            {
                state.MovingInput = AvatarMovingInput.Ragdoll;
            }
            else if (state.Input.ShootRope)
            {
                state.MovingInput = AvatarMovingInput.ShootRope;
            }
            else if (state.Input.Jump)
            {
                state.MovingInput = AvatarMovingInput.Jump;
            }
            else if (state.Input.Sprint)
            {
                state.MovingInput = AvatarMovingInput.Sprint;
            }
            else if (state.Input.Walk)
            {
                state.MovingInput = AvatarMovingInput.Walk;
            }
            else
            {
                state.MovingInput = AvatarMovingInput.None;
            }
            if (state.Input.Attack)
            {
                state.AttackInput = AvatarAttackInput.Attack;
            }
            else if (state.Input.Aim)
            {
                state.AttackInput = AvatarAttackInput.Aim;
            }
            else
            {
                state.AttackInput = AvatarAttackInput.None;
            }
            if (state.Input.Grenade)
            {
                state.AttackInput = AvatarAttackInput.Grenade;
            }
        }

        /// <summary>
        /// Reverses EncodeInput on a freshly created input. Sprint sets both Walk and Sprint.
        /// Ragdoll, Jump, Aim, Attack and Grenade each set only their own flag. Movement None
        /// clears Walk, Sprint, Jump and ShootRope. Attack None clears Aim and Attack but leaves
        /// Grenade untouched.
        /// </summary>
        private void DecodeInput(AvatarState state)
        {
            switch (state.MovingInput)
            {
                case AvatarMovingInput.Ragdoll:
                    state.Input.RagdollStatus = PLayerRagdollStatus.Ragdolled;
                    break;
                case AvatarMovingInput.ShootRope:
                    state.Input.ShootRope = true;
                    state.Input.Walk = false;
                    state.Input.Sprint = false;
                    break;
                case AvatarMovingInput.Jump:
                    state.Input.Jump = true;
                    break;
                case AvatarMovingInput.Sprint:
                    state.Input.Walk = true;
                    state.Input.Sprint = true;
                    break;
                case AvatarMovingInput.Walk:
                    state.Input.Walk = true;
                    break;
                case AvatarMovingInput.None:
                    state.Input.Walk = false;
                    state.Input.Sprint = false;
                    state.Input.Jump = false;
                    state.Input.ShootRope = false;
                    break;
            }
            switch (state.AttackInput)
            {
                case AvatarAttackInput.Aim:
                    state.Input.Aim = true;
                    break;
                case AvatarAttackInput.Attack:
                    state.Input.Attack = true;
                    break;
                case AvatarAttackInput.Grenade:
                    state.Input.Grenade = true;
                    break;
                case AvatarAttackInput.None:
                    state.Input.Aim = false;
                    state.Input.Attack = false;
                    break;
            }
        }
    }
}
