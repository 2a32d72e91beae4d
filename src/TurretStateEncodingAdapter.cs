/*
 * Encodes a turret's state as its id, target id, position at 0.05 precision, rotation and a
 * has-target flag. ReadFrom reads the fields back in the same order with the same precisions. The
 * rotation is passed through Clamp(-1, 1) before being written with a 2-unit angle precision.
 */
using UnityEngine;
using TelraRio.Network;
using Assets.Network.BitUtils;
using Network.BitUtils;
using TelraRio.GlobalComponent;

public class TurretStateEncodingAdapter : BaseEncodingAdapter<TurretSate>
{
    public override void WriteTo(BitBuffer buffer, IEncodable encodable)
    {
        var state = encodable as TurretSate;
        if (state == null)
        {
            return;
        }

        IdManager.WriteId(buffer, state.Id);
        IdManager.WriteId(buffer, state.TargetId);
        // The reader must use the same 0.05 precision.
        EncodingHelperManager.Instance.WritePosition(buffer, state.Position, 0.05f);

        // The reader uses the same 2f precision and axis setting.
        buffer.WriteQuaternionWithAngle(state.Rotation.Clamp(-1, 1), 2f, EncodeAngleAxis.XYZ);
        buffer.WriteBool(state.HasTarget);
    }

    public override IEncodable ReadFrom(BitBuffer buffer)
    {
        var state = new TurretSate();
        state.Id = IdManager.ReadId(buffer);
        state.TargetId = IdManager.ReadId(buffer);

        state.Position = EncodingHelperManager.Instance.ReadPosition(buffer, 0.05f);

        state.Rotation = buffer.ReadQuaternionWithAngle(2f, EncodeAngleAxis.XYZ);

        state.HasTarget = buffer.ReadBool();

        return state;
    }

    public override byte GetAdapterId() => AdapterId;

    /// <summary>
    /// The default is a TurretSate with every field at its type default.
    /// </summary>
    public override IEncodable GetDefaultStateEntity() => new TurretSate();
}
