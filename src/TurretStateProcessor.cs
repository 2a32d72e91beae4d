/*
 * Syncs a turret's pose and target. GetEntity reads the turret's own transform and target, without
 * the base increment or velocities. ApplyEntity snaps position only when it is off by more than
 * 0.1 units and rotation only when it is off by more than 2°. It then turns the target id into a
 * player through AvatarManager and aims at the player's vehicle status when the player is
 * transformed into a vehicle that has one, at the player otherwise, or clears the target. There is
 * no increment filtering and no timeout behaviour.
 */
using TelraRio.Network;
using UnityEngine;

public class TurretStateProcessor : NStateProcessor<TurretSate>
{

    private const float minPosError = 0.1f;
    private const float minRotError = 2f;

    public Turret CurrentTurret;

    private TelraRio.Character.CharacterController.Player target;

    public override ushort GetId()
    {
        if (CurrentTurret)
        {
            // The id is the turret owner's id, or 0 when no turret is assigned.
            return CurrentTurret.OwnerId();
        }

        return 0;
    }

    public override TurretSate GetEntity()
    {
        TurretSate state = new TurretSate
        {
            Id = GetId(),
            Position = CurrentTurret.transform.position,
            Rotation = CurrentTurret.transform.rotation,
            TargetId = CurrentTurret.TargetId(),
            HasTarget = CurrentTurret.HasTarget()
        };

        return state;
    }

    public override void ApplyEntity(TurretSate entity)
    {
        if (Vector3.Distance(entity.Position, CurrentTurret.transform.position) > minPosError)
        {
            CurrentTurret.transform.position = entity.Position;
        }

        if (Quaternion.Angle(CurrentTurret.transform.rotation, entity.Rotation) > minRotError)
        {
            CurrentTurret.transform.rotation = entity.Rotation;
        }

        if (entity.HasTarget)
        {
            // TargetId is used directly as the key into AvatarList.
            target = AvatarManager.Instance.AvatarList[entity.TargetId].Player;

            if (target.TransformerController.CurrentTransformerStatus == TelraRio.Vehicle.TransformerStatus.Vehicle &&
                target.TransformerController.InitedVehicle != null && target.TransformerController.InitedVehicle.GetVehicleStatus() != null)
            {
                CurrentTurret.SetTargetClientOnly(target.TransformerController.InitedVehicle.GetVehicleStatus());
            }
            else
            {
                CurrentTurret.SetTargetClientOnly(target);
            }
        }
        else
        {
            CurrentTurret.SetTargetClientOnly(null);
        }
    }

    protected override void OnTimeoutAction()
    {
    }
}
