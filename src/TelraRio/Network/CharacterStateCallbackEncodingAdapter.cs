/*
 * Encodes a CallbackCharacterState: id, position, rotation, health, weapon id, increment, four
 * flags and a weapon-switch value. Position uses the same EncodingHelperManager helper and 0.05f
 * argument as the avatar snapshot, and rotation uses the same 2f argument. ReadFrom takes the
 * fields in exactly WriteTo's order, so a new field must be added at the same place in both
 * methods.
 */
using Assets.Network.BitUtils;

using TelraRio.GlobalComponent;

using Network.BitUtils;

using UnityEngine;

namespace TelraRio.Network
{
    public class CharacterStateCallbackEncodingAdapter : BaseEncodingAdapter<CallbackCharacterState>
    {
        public CharacterStateCallbackEncodingAdapter()
        {

        }

        public override void WriteTo(BitBuffer buffer, IEncodable encodable)
        {
            var state = encodable as CallbackCharacterState;

            IdManager.WriteId(buffer, state.Id);
            EncodingHelperManager.Instance.WritePosition(buffer, state.Position, 0.05f);

            buffer.WriteQuaternionWithAngle(state.Rotation, 2f, EncodeAngleAxis.XYZ);
            // Health is clamped before encoding, so 150 is sent as 100 and -1 as 0.
            buffer.WriteFloat(UnityEngine.Mathf.Clamp(state.Hp, 0, 100), 7, 0f, 100f);
            buffer.WriteInt(state.WeaponId, 6, 0, 63);
            buffer.WriteInt(state.Increment, 8, 0, 255);
            buffer.WriteBool(state.AmmoIsNull);
            buffer.WriteBool(state.WeaponNeedRecharge);
            buffer.WriteBool(state.IsDead);
            buffer.WriteBool(state.OnGround);
            // A 2-bit field over -1..1 holds the three values -1, 0 and 1. The read on the other
            // side uses identical arguments.
            buffer.WriteInt(state.SwitchWeaponOnServer, 2, -1, 1);
        }

        public override IEncodable ReadFrom(BitBuffer buffer)
        {
            var state = new CallbackCharacterState();

            state.Id = IdManager.ReadId(buffer);
            state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, 0.05f);
            state.Rotation = buffer.ReadQuaternionWithAngle(2f, EncodeAngleAxis.XYZ);
            state.Hp = buffer.ReadFloat(7, 0, 100, true);
            state.WeaponId = buffer.ReadInt(6, 0, 63);
            state.Increment = (byte)buffer.ReadInt(8, 0, 255);
            state.AmmoIsNull = buffer.ReadBool();
            state.WeaponNeedRecharge = buffer.ReadBool();
            state.IsDead = buffer.ReadBool();
            state.OnGround = buffer.ReadBool();
            state.SwitchWeaponOnServer = buffer.ReadInt(2, -1, 1);

            return state;
        }

        public override byte GetAdapterId()
        {
            return AdapterId;
        }

        public override IEncodable GetDefaultStateEntity()
        {
            // Velocity and AngularVelocity are set here but are never written or read, so decoded
            // states keep the values of a new CallbackCharacterState.
            return new CallbackCharacterState()
            {
                Id = 0,
                Position = UnityEngine.Vector3.zero,
                Rotation = UnityEngine.Quaternion.identity,
                Velocity = UnityEngine.Vector3.zero,
                AngularVelocity = UnityEngine.Vector3.zero,
                Increment = 0,
            }
            ;
        }
    }
}
