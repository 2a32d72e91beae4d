/*
 * Encodes a CharacterState input frame: id, move and look vectors, the packed movement and attack
 * enums, the weapon-switch direction, the increment and four flags; position and rotation are not
 * written. EncodeInput reduces the input booleans to one movement value and one attack value
 * before writing. DecodeInput turns them back into booleans after reading. WriteTo and ReadFrom
 * must list fields in the same order with the same bit and range arguments, and WriteTo leaves the
 * derived enums on the state it receives.
 */
using System;

using Assets.Network.BitUtils;

using TelraRio.Character;
using TelraRio.GlobalComponent;

using Network.BitUtils;

using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Адаптер для кодирования/декодирования состояния персонажа.
    /// </summary>
    public class CharacterStateEncodingAdapter : BaseEncodingAdapter<CharacterState>
    {
        #region BaseEncodingAdapter<CharacterState> overrides

        public CharacterStateEncodingAdapter()
        {

        }

        /// <See cref="BaseEncodingAdapter.WriteTo(BitBuffer,IEncodable)"/>
        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            // There is no type check: a null or other-typed argument throws inside EncodeInput.
            var state = encodable as CharacterState;

            // This must run before the enum writes, so that MovingInput and AttackInput reflect
            // the current input rather than earlier values.
            EncodeInput(state);

            IdManager.WriteId(buffer, state.Id);

            buffer.WriteVector2(state.Input.MoveInput, 3, -1, 1, EncodeAngleAxis.XY);

            buffer.WriteVector3(state.Input.LookPos, 6, -1, 1, EncodeAngleAxis.XYZ);

            buffer.WriteEnum(state.MovingInput);
            buffer.WriteEnum(state.AttackInput);
            // The weapon switch is sent as a 2-bit value in -1..1, and ReadFrom restores it into
            // Input.SwitchWeapon.
            buffer.WriteInt(state.Input.SwitchWeapon, 2, -1, 1);
            buffer.WriteInt(state.Increment, 8, 0, 255);
            buffer.WriteBool(state.GetInVehicle);
            buffer.WriteBool(state.GetOutVehicle);
            buffer.WriteBool(state.WeaponNeedRecharge);
            buffer.WriteBool(state.Input.DoAbility);
        }

        /// <See cref="BaseEncodingAdapter.ReadFrom(BitBuffer)"/>
        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            // Only Input is created. Position, Rotation, Velocity and other fields not on the wire
            // keep the values of a new CharacterState.
            var state = new CharacterState()
            {
                Input = new CharacterInput()
            }
            ;

            state.Id = IdManager.ReadId(buffer);
            // These arguments, including the trailing true and false, are identical to the avatar
            // snapshot's reads of the same two vectors.
            state.Input.MoveInput = buffer.ReadVector2(3, -1f, 1f, EncodeAngleAxis.XY, true);
            state.Input.LookPos = buffer.ReadVector3(6, -1f, 1f, EncodeAngleAxis.XYZ, false);

            state.MovingInput = buffer.ReadEnum<AvatarMovingInput>();
            state.AttackInput = buffer.ReadEnum<AvatarAttackInput>();

            // This runs once both enums are read. It changes only Input, so the reads that follow
            // are unaffected.
            DecodeInput(state);

            state.Input.SwitchWeapon = buffer.ReadInt(2, -1, 1);
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            state.GetInVehicle = buffer.ReadBool();
            state.GetOutVehicle = buffer.ReadBool();
            state.WeaponNeedRecharge = buffer.ReadBool();
            state.Input.DoAbility = buffer.ReadBool();

            return state;
        }

        /// <summary>
        /// Expands the two enums into input flags on a new input. Sprint sets only Sprint, and
        /// Attack sets both Aim and Attack, so an attack frame also decodes as aiming. Movement
        /// None clears Walk, Sprint, Jump and ShootRope. Attack None clears Aim and Attack, but
        /// Grenade is never cleared here.
        /// </summary>
        private void DecodeInput(CharacterState state)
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
                    state.Input.Aim = true;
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

        /// <summary>
        /// Both enums start at None. Movement is then chosen by the priority Ragdolled, ShootRope,
        /// Jump, Sprint, Walk, and attack by Attack over Aim, with Grenade checked last so it
        /// overrides both. For example, Walk with ShootRope sends ShootRope, and Aim with Grenade
        /// sends Grenade.
        /// </summary>
        private void EncodeInput(CharacterState state)
        {
            state.MovingInput = AvatarMovingInput.None;
            state.AttackInput = AvatarAttackInput.None;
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

        /// <See cref="BaseEncodingAdapter.GetAdapterId"/>
        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        /// <See cref="BaseEncodingAdapter.GetDefaultStateEntity()"/>
        public override IEncodable GetDefaultStateEntity()
        {
            // The default frame has zero position, LookPos and velocities, identity rotation, and
            // every listed input flag off.
            return new CharacterState()
            {
                Id = 0,
                Position = UnityEngine.Vector3.zero,
                Input = new CharacterInput()
                {
                    Crouch = false,
                    MoveInput = Vector2.zero,
                    Sprint = false,
                    Walk = false,
                    LookPos = Vector3.zero,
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
            }
            ;
        }
        #endregion
    }
}
