/*
 * Runs a turret that, on the server, regularly picks the nearest visible player or occupied
 * vehicle within Radius, other than those tied to its owner, and fires its weapons at it in turn.
 * Every instance turns its pivots toward the current target, and clients get that target through
 * SetTargetClientOnly. Init must run before Update, because it builds the slow-update proc that
 * calls FindeTarget every UpdateTargetDelay seconds. Owner and target are shared by searching,
 * firing and rotation, and DeInit clears both after spawning an explosion.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraRio.GlobalComponent;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using TelraRio.Network;
using TelraRio.Character.CharacterController;

public class Turret : MonoBehaviour, IInitable 
{
    private const float UpdateTargetDelay = 0.5f;
    public RangedWeapon[] Weapons;
    public Vector3 AimOffset;
    public float Radius;
    public TurretStateProcessor StateProcessor;
    private HitEntity target;
    private HitEntity owner;
    private int lastShootedWeaponIndex;
    private float timer;
    [SerializeField]
    private Transform horisontalPivot;
    [SerializeField]
    private Transform verticalPivot;
    private SlowUpdateProc slowUpdateProc;
    private ushort ownerId;
    [SerializeField]
    private VehicleExplosion ExplosionPrefab;

    public HitEntity GetTarget()
    {
        return target;
    }

    /// <summary>
    /// Gives the network id of a target player, or of the driver when the target is a vehicle. It
    /// returns 0 when there is no target, when the vehicle has no player driver, or when the target
    /// is neither type.
    /// </summary>
    public ushort TargetId()
    {
        if (HasTarget())
        {
            Player player = target as Player;
            if (null != player)
            {
                return AvatarManager.Instance.NPlayers[player].Id;
            }

            else
            {
                VehicleStatus vehicle = target as VehicleStatus;
                if (null != vehicle)
                {                   
                    player = vehicle.GetVehicleDriver() as Player;
                    if (player != null)
                    {
                        return AvatarManager.Instance.NPlayers[player].Id;
                    }
                }
            }
        }

        return 0;
    }

    public bool HasTarget()
    {
        return target != null;
    }

    public ushort OwnerId()
    {
        return ownerId;
    }

    /// <summary>
    /// The owner is left out of the target search and passed to each attack. Its id is cached here
    /// so OwnerId needs no later lookup.
    /// </summary>
    public void SetOwner(Player newOwner)
    {
        owner = newOwner;
        ownerId = AvatarManager.Instance.NPlayers[newOwner].Id;
    }

    public void SetTargetClientOnly(HitEntity newTarget)
    {
        target = newTarget;
    }

    /// <summary>
    /// Rotation runs on clients too, so they aim at the target they were given. Only the server
    /// searches and fires.
    /// </summary>
    void Update()
    {
        UpdateRotation();
        if (!ClientManager.IsServer)
        {
            return;
        }

        slowUpdateProc.ProceedOnFixedUpdate();

        // The timer counts down the delay set by the previous shot. While there is no target it
        // keeps falling, so a shot fires on the first frame a target exists.
        timer -= Time.deltaTime;
        if (timer <= 0f)
        {
            Shoot();
        }
    }


    /// <summary>
    /// Rebuilds the target from scratch on each call. If no candidate is in range with a clear line
    /// of sight, the target stays null.
    /// </summary>
    void FindeTarget()
    {
        target = null;

        List<HitEntity> entityList = new List<HitEntity>();

        foreach (KeyValuePair<ushort, NPlayer> pair in AvatarManager.Instance.AvatarList)
        {
            if (Vector3.Distance(pair.Value.Player.transform.position, transform.position) <= Radius && pair.Value.Player != owner)
            {
                entityList.Add(pair.Value.Player);
            }
        }

        foreach (DrivableVehicle vehicle in VehiclesManager.Instance.GetUsedVehicles())
        {
            if (Vector3.Distance(vehicle.transform.position, transform.position) <= Radius && vehicle.CurrentDriver != owner)
            {
                entityList.Add(vehicle.GetVehicleStatus());
            }
        }

        RaycastHit hit;
        foreach (HitEntity entity in entityList)
        {
            if(target == null)
            {
                // A candidate counts only if a ray toward its aim point first hits one of the
                // candidate's own colliders on the shooting mask within Radius, so one behind cover
                // is not chosen.
                if (Physics.Raycast(transform.position, (entity.transform.position + AimOffset) - transform.position, out hit, Radius, TargetManager.Instance.ShootingLayerMask)
                    && hit.collider.transform.IsChildOf(entity.transform))
                {
                    target = entity;
                }
            }
            else if (Vector3.Distance(entity.transform.position, transform.position) < Vector3.Distance(target.transform.position, transform.position) 
                && Physics.Raycast(transform.position, (entity.transform.position + AimOffset) - transform.position, out hit, Radius, TargetManager.Instance.ShootingLayerMask)
                && hit.collider.transform.IsChildOf(entity.transform))
            {
                // A later candidate replaces the current one only when it is strictly closer and
                // also visible, so on equal distance the earlier entry is kept.
                target = entity;
            }                      
        }
    }

    private void Shoot()
    {
        if(target == null)
        {
            return;
        }

        if(Weapons.Length <= 0)
        {
            return;
        }

        // Brings the index back to 0 if it is past the end of the array.
        if(lastShootedWeaponIndex >= Weapons.Length)
        {
            lastShootedWeaponIndex = 0;
        }

        Weapons[lastShootedWeaponIndex].Attack(owner, (target.transform.position + AimOffset) - Weapons[lastShootedWeaponIndex].Muzzle.position);
        lastShootedWeaponIndex = GetNextWeaponIndex(lastShootedWeaponIndex);
        // The delay comes from the weapon that fires next, not the one that just fired. With
        // delays 0.2 and 1.0, firing weapon 0 waits 1.0 s and firing weapon 1 waits 0.2 s.
        timer = Weapons[lastShootedWeaponIndex].AttackDelay;
    }

    /// <summary>
    /// Cycles the weapons in order; with three weapons, 0 goes to 1, 1 to 2, and 2 back to 0.
    /// </summary>
    private int GetNextWeaponIndex(int currentIndex)
    {
        currentIndex++;
        if (currentIndex >= Weapons.Length)
        {
            return 0;
        }
        return currentIndex;
    }

    private void UpdateRotation()
    {
        if (null != target)
        {
            // The horizontal pivot's direction is flattened to its own height, so it only yaws.
            // The vertical pivot points straight at the target plus AimOffset, which gives the
            // pitch.
            horisontalPivot.forward = new Vector3(target.transform.position.x, horisontalPivot.position.y, target.transform.position.z) - horisontalPivot.position;
            verticalPivot.forward = target.transform.position + AimOffset - verticalPivot.position;
        }
    }

    public void Init()
    {
        slowUpdateProc = new SlowUpdateProc(FindeTarget, UpdateTargetDelay);

        foreach(RangedWeapon weapon in Weapons)
        {
            weapon.Init();
        }
    }

    public void DeInit()
    {
        // With no prefab set this returns early, so owner and target are also left uncleared.
        if(null == ExplosionPrefab)
        {
            return;
        }

        VehicleExplosion explosion = PoolManager.Instance.GetFromPool<VehicleExplosion>(ExplosionPrefab);
        // The explosion is placed one unit above the turret, gets an empty object list, and is
        // credited to the owner.
        explosion.transform.position = transform.position + Vector3.up;
        explosion.Init(new GameObject[] { }, owner);

        owner = null;
        target = null;
    }
}
