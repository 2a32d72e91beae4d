/*
 * Weapon controller for training. InvokedAttack forwards the pending attack to the current weapon
 * according to its AttackMethod, and Update aims ranged weapons each frame. Update casts a
 * 100-unit camera ray against the shooting layers, ignoring triggers, and fills
 * RangedWeaponHitResult. A hit player, a vehicle's player driver, or a body part rerouted to a
 * player becomes the target, and other players are highlighted. Hitting one's own player turns the
 * result into a miss, and the crosshair is coloured for other players and training targets.
 */
using TelraRio.Character.CharacterController;
using TelraRio.Character.Utils;
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using TelraRio.Weapon;
using UnityEngine;

public class TrainingWeaponController : WeaponController
{
    protected override void InvokedAttack()
    {
        switch (attackTargetParameters.AttackMethod)
        {
            // Any other AttackMethod value does nothing.
            case AttackMethod.Attack:
                CurrentWeapon.Attack(Owner, false);
                break;
            case AttackMethod.AttackByDirection:
                CurrentWeapon.Attack(Owner, attackTargetParameters.Direction);
                break;
            case AttackMethod.AttackEntity:
                CurrentWeapon.Attack(Owner, attackTargetParameters.Victim);
                break;
        }
    }

    protected override void Update()
    {
        // Only ranged weapons refresh RangedWeaponHitResult; otherwise it keeps its last values.
        if (currentWeapon && currentWeapon is RangedWeapon)
        {
            Ray ray = TargetManager.Instance.GetCameraScreenPointToRay();
            RaycastHit hit; 

            if (Physics.Raycast(ray, out hit, 100, TargetManager.Instance.ShootingLayerMask, QueryTriggerInteraction.Ignore))
            {
                HitEntity hitable = hit.collider.gameObject.GetComponent<HitEntity>();
                Player hittedPlayer = hitable as Player;

                TelraRio.Vehicle.VehicleStatus vehicleStatus = hitable as TelraRio.Vehicle.VehicleStatus;
                // A vehicle whose driver is a Player is treated as that player.
                if (null != vehicleStatus && vehicleStatus.GetVehicleDriver() as Player)
                {
                    hittedPlayer = vehicleStatus.GetVehicleDriver() as Player;
                }

                RangedWeaponHitResult.Hit = hit;
                RangedWeaponHitResult.IsHit = true;
                RangedWeaponHitResult.HitPoint = hit.point;
                RangedWeaponHitResult.HitEntity = hitable;

                // A body part passes to its RerouteEntity, which becomes the target if it is a
                // Player.
                if (!hittedPlayer)
                {
                    BodyPartDamageReciever bodyPartDamageReciever = (hitable as BodyPartDamageReciever);
                    if (bodyPartDamageReciever != null)
                        hittedPlayer = bodyPartDamageReciever.RerouteEntity as Player;
                }

                bool isOtherPlayer = hittedPlayer != null && hittedPlayer != player;

                if (isOtherPlayer)
                    hittedPlayer.AvatarHighlighted();

                // A self-hit is turned into a miss aimed 100 units along the ray, so the owner is
                // not the target.
                if (hittedPlayer == player)
                {
                    RangedWeaponHitResult.IsHit = false;
                    RangedWeaponHitResult.HitEntity = null;
                    RangedWeaponHitResult.HitPoint = ray.origin + ray.direction * 100;
                    TargetManager.Instance.ColorCrosshair = false;
                }

                // Training targets colour the crosshair even though they are not players.
                TargetManager.Instance.ColorCrosshair = isOtherPlayer || hitable as TrainingHitEntity != null;
            }
            else
            {
                RangedWeaponHitResult.IsHit = false;
                RangedWeaponHitResult.HitEntity = null;
                // A miss aims 100 units along the ray. For example, origin (0,1,0) looking along
                // +z gives (0,1,100).
                RangedWeaponHitResult.HitPoint = ray.origin + ray.direction * 100;
                TargetManager.Instance.ColorCrosshair = false;
            }
        }
    }
}
