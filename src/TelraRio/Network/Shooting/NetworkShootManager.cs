/*
 * Performs lag-compensated hit scanning for networked shots and relays the results between server
 * and clients. Each registered HitEntity gets an id and two kinds of shadow colliders. Enlarged
 * target sources follow the real colliders and are used for a coarse pre-cast. Exact-shape hit
 * sources are moved by the server to where the entity was at the shot's time, using a short
 * history of sampled positions. Clients raycast locally, draw a tracer at once and send a miss or
 * a claimed target; the server checks sender, life and ammo, clamps the origin, recasts against
 * rewound colliders and sends hit, target or miss states to clients whose sectors cover the shot.
 * Entities must be registered before they shoot or are shot, because ids are read from
 * WorldHitEntities with the indexer.
 */
namespace TelraRio.Network.Shooting
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    using TelraRio.Character;
    using TelraRio.Character.CharacterController;
    using TelraRio.Character.CollisionSystem;
    using TelraRio.Enemy;
    using TelraRio.GlobalComponent;
    using TelraRio.Weapon;
    using TelraRio.Vehicle;

    /// <summary>
    /// The active instance is published through Instance in Awake and owns the registry maps,
    /// position history and message handlers; only PositionsLifeTime and the layer number are
    /// static.
    /// </summary>
    public class NetworkShootManager : MonoBehaviour
    {
        // Consts
        private const float SourceColliderSizeMultipler = 1.5f;

        /// <summary>
        /// Layer given to created hit sources and debug objects; its number is resolved once in
        /// Awake.
        /// </summary>
        private const string NetworkShootingLayerName = "NetworkShooting";

        /// <summary>
        /// The tracer is re-aimed at the hit point only when that point is farther than this many
        /// units from the tracer start; nearer hits keep the sent shoot direction.
        /// </summary>
        private const int MinRangeToModifyTraceDirection = 3;
        /// <summary>
        /// Largest distance, in world units, that a client's claimed shot origin may lie from the
        /// shooter's server position; farther origins are pulled back onto this radius.
        /// </summary>
        private const int MaxDistBwnPointAndShooter = 5;

        /// <summary>
        /// A dead shooter's shots are still accepted for this multiple of the client's latency
        /// after death.
        /// </summary>
        private const float ToMaxDeadTimeMultipler = 1.5f;

        // Converters
        private const int MillisecToSec = 1000;

        // Connected objects
        public static NetworkShootManager Instance;

        #region Properties

        /// <summary>
        /// Prefab instantiated for every target source; it must carry a NetworkHitBox, since
        /// CreateTargetSourceCollider writes to it.
        /// </summary>
        [Separator("Links")]
        public CapsuleCollider SourceColliderPrefab;
        /// <summary>
        /// Each prefab's ProjectileKind must be unique and the prefab must carry a
        /// BaseNStateProcessor, or Awake throws.
        /// </summary>
        public Projectile[] ProjectilePrefabs;
        /// <summary>
        /// Copied into TracerTypeToTrace in Awake; every tracer type other than None that a shot
        /// uses needs an entry here.
        /// </summary>
        public TracerLink[] TracerLinks;

        /// <summary>
        /// Seconds of position history kept per entity, and also the period by which server-side
        /// shot times are wrapped; with 2, a shot at level time 7.3 carries time 1.3.
        /// </summary>
        public static float PositionsLifeTime = 2;
        [Separator("Parametrs")]
        public LayerMask PreShootLayerMask;
        /// <summary>
        /// Layers for the real shot cast on both client and server; on the server the first
        /// collider here without a NetworkHitBox stops the shot.
        /// </summary>
        public LayerMask ShootingLayerMask;

        [Separator("Debug Parametrs")]
        public bool DebugShowShootRays;
        /// <summary>
        /// Spawns copies of the struck entity's shadow colliders, a marker at the hit point and a
        /// line from the shot origin; TargetMaterial paints target sources, HitMaterial paints hit
        /// sources and the line.
        /// </summary>
        public bool DebugShowHitedColliders;
        public float DebugCollidersLifeTime = 1;
        public Material TargetMaterial;
        public Material HitMaterial;
        /// <summary>
        /// When true, each new debug drawing destroys the previous one; when false, every drawing
        /// is destroyed after DebugCollidersLifeTime seconds.
        /// </summary>
        public bool ShowOnlyLastShot = true;

        // Cached objects
        private Player localPlayer;

        /// <summary>
        /// -1 means the layer name has not been looked up yet; static so later instances reuse the
        /// result.
        /// </summary>
        private static int networkShootingLayerNumber = -1;

        /// <summary>
        /// Client-side processors of server-spawned projectiles, keyed by the projectile id from
        /// ProjectileState; filled in SpawnAndRegisterProjectileByState.
        /// </summary>
        public IDictionary<ushort, ProjectileStateProcessor> ProjectilesProcessors
            = new Dictionary<ushort, ProjectileStateProcessor>();

        public IDictionary<byte, ProjectileStateProcessor> ClientSpawnedProjectiles
            = new Dictionary<byte, ProjectileStateProcessor>();

        /// <summary>
        /// Id-to-entity half of a two-way map kept in step with WorldHitEntities by the
        /// registration methods; an id maps to one entity, and registering under a taken id evicts
        /// the previous holder from this map only.
        /// </summary>
        public readonly Dictionary<int, HitEntity> IdToEntity = new Dictionary<int, HitEntity>();
        /// <summary>
        /// Filled from TracerLinks in Awake and read through GetTraceByType.
        /// </summary>
        public readonly Dictionary<TracerType, TraceSFX> TracerTypeToTrace = new Dictionary<TracerType, TraceSFX>();
        /// <summary>
        /// Per-entity shadow colliders and network id; every shooter and target must be present,
        /// since shots read ids here with the indexer.
        /// </summary>
        public readonly Dictionary<HitEntity, NetworkHitEntity> WorldHitEntities = new Dictionary<HitEntity, NetworkHitEntity>();
        /// <summary>
        /// Server-only position history: for each entity, the level time of a sample mapped to the
        /// position given at that time, pruned to the last PositionsLifeTime seconds whenever a new
        /// sample arrives.
        /// </summary>
        private readonly Dictionary<HitEntity, Dictionary<float, Vector3>> entitiesPositions = new Dictionary<HitEntity, Dictionary<float, Vector3>>();
        /// <summary>
        /// Remembers the colliders built for each body-part receiver so that registering it again,
        /// for example after its RerouteEntity changes, reuses them instead of creating new ones.
        /// </summary>
        private readonly Dictionary<BodyPartDamageReciever, HitRecieverStash> recieversInfos = new Dictionary<BodyPartDamageReciever, HitRecieverStash>();

        /// <summary>
        /// Pool key prefab per projectile kind, built in Awake.
        /// </summary>
        private readonly IDictionary<Projectile.Kind, GameObject> projectilePrefabDictionary = new Dictionary<Projectile.Kind, GameObject>();

        #endregion

        #region Debug elements

        /// <summary>
        /// Debug objects from the latest shot, destroyed on the next shot when ShowOnlyLastShot is
        /// set.
        /// </summary>
        private readonly List<GameObject> lastShootDebugObjects = new List<GameObject>();

        #endregion

        #region API

        /// <summary>
        /// Returns null for None; any other type missing from TracerLinks throws
        /// KeyNotFoundException.
        /// </summary>
        public TraceSFX GetTraceByType(TracerType type)
        {
            return type != TracerType.None ? TracerTypeToTrace[type] : null;
        }

        /// <summary>
        /// Returns null for unknown ids, so callers passing ids taken from network messages must
        /// handle null.
        /// </summary>
        public HitEntity GetEntityById(ushort id)
        {
            return IdToEntity.ContainsKey(id) ? IdToEntity[id] : null;
        }

        /// <summary>
        /// Stays true after UnregisterHitReciever, because the stash is kept for reuse.
        /// </summary>
        public bool IsRecieverRegistered(BodyPartDamageReciever damageReciever)
        {
            return recieversInfos.ContainsKey(damageReciever);
        }

        /// <summary>
        /// Registers an entity, or refreshes its id if it is already registered. When a collider is
        /// given, one enlarged target source is created under that collider and one exact hit
        /// source under the target source, with offset zero so rewinding moves it straight to the
        /// recorded entity position. Calling again with the same entity and id does nothing, and
        /// the collider is used only on first registration.
        /// </summary>
        public void RegistryNewNetworkHitEntity(HitEntity hitEntity, Collider entityCollider)
        {
            var id = hitEntity.GetEntityId();
            // Already known: only a changed id needs work. The old id is dropped, any other entity
            // holding the new id loses it in IdToEntity, and the new pair is added.
            if (this.WorldHitEntities.ContainsKey(hitEntity))
            {
                if (this.WorldHitEntities[hitEntity].Id != id)
                {
                    this.IdToEntity.Remove(this.WorldHitEntities[hitEntity].Id);
                    if (this.IdToEntity.ContainsKey(id))
                    {
                        this.IdToEntity.Remove(id);
                    }

                    this.WorldHitEntities[hitEntity].Id = id;
                    this.IdToEntity.Add(id, hitEntity);
                }

                return;
            }

            var networkHitEntity = new NetworkHitEntity() { Id = id };
            if (entityCollider != null)
            {
                var targetSource = this.CreateTargetSourceCollider(entityCollider, hitEntity);
                networkHitEntity.EntityTargetSources.Add(targetSource);
                networkHitEntity.HitSourcesAndOffsets.Add(this.CreateHitSourceCollider(entityCollider, hitEntity, targetSource.transform), Vector3.zero);

                // Players keep a reference to their target-source object.
                var player = hitEntity as Player;
                if (player != null)
                {
                    player.NetworkCollider = targetSource.gameObject;
                }
            }

            // An id already held by another entity is taken over; that entity stays in
            // WorldHitEntities but can no longer be found by id.
            if (this.IdToEntity.ContainsKey(networkHitEntity.Id))
            {
                this.IdToEntity.Remove(networkHitEntity.Id);
            }

            this.WorldHitEntities.Add(hitEntity, networkHitEntity);
            this.IdToEntity.Add(networkHitEntity.Id, hitEntity);
        }

        /// <summary>
        /// Does nothing when the id is unknown, because the entity overload ignores null.
        /// </summary>
        public void UnregisterHitEntity(ushort id)
        {
            var entity = GetEntityById(id);
            this.UnregisterHitEntity(entity);
        }

        /// <summary>
        /// Removes only the map entries; the created shadow colliders stay in the scene and any
        /// position history stays in entitiesPositions.
        /// </summary>
        public void UnregisterHitEntity(HitEntity entity)
        {
            if (entity == null || !this.WorldHitEntities.ContainsKey(entity))
            {
                return;
            }

            var networkHitEntity = this.WorldHitEntities[entity];

            this.IdToEntity.Remove(networkHitEntity.Id);
            this.WorldHitEntities.Remove(entity);
        }

        /// <summary>
        /// Gives a body-part damage receiver its own target and hit sources attached to the entity
        /// it forwards damage to. A receiver seen before reuses its stashed colliders: nothing
        /// changes if it still forwards to the same entity, otherwise they are re-parented and
        /// re-pointed. Receivers with SaveRecieverPositions are rewound from their own position
        /// history; others move with their entity by a fixed offset.
        /// </summary>
        public void RegistryHitReciever(BodyPartDamageReciever hitReciever, Collider recieverCollider)
        {
            // NetworkRegistration is expected to put the entity into WorldHitEntities; the indexer
            // below throws otherwise.
            if (!WorldHitEntities.ContainsKey(hitReciever.RerouteEntity))
            {
                hitReciever.RerouteEntity.NetworkRegistration();
            }

            var networkHitEntity = this.WorldHitEntities[hitReciever.RerouteEntity];
            if (this.recieversInfos.ContainsKey(hitReciever))
            {
                var stash = recieversInfos[hitReciever];

                // Same entity as last time means already attached. After UnregisterHitReciever
                // LastRerouteEntity is null, so this check lets the receiver attach again.
                if (hitReciever.RerouteEntity != null && hitReciever.RerouteEntity == stash.LastRerouteEntity)
                {
                    return;
                }

                stash.LastRerouteEntity = hitReciever.RerouteEntity;

                networkHitEntity.EntityTargetSources.Add(stash.TargetSource);
                // Local transform is reset so the target source sits exactly on the receiver
                // collider again; the hit source, being its child, follows it.
                stash.TargetSource.transform.parent = recieverCollider.transform;
                stash.TargetSource.transform.localPosition = Vector3.zero;
                stash.TargetSource.transform.localRotation = Quaternion.identity;
                stash.TargetSource.transform.localScale = Vector3.one;

                var targetSourceHitBox = stash.TargetSource.GetComponent<NetworkHitBox>();
                targetSourceHitBox.HitEntity = hitReciever.RerouteEntity;
                targetSourceHitBox.DamageMultipler = hitReciever.DamageCounter;
                targetSourceHitBox.IsHead = hitReciever.IsHead;
                targetSourceHitBox.DamageReciever = hitReciever;

                var hitSourceHitBox = stash.HitSource.GetComponent<NetworkHitBox>();
                hitSourceHitBox.HitEntity = hitReciever.RerouteEntity;
                hitSourceHitBox.DamageMultipler = hitReciever.DamageCounter;
                hitSourceHitBox.IsHead = hitReciever.IsHead;
                hitSourceHitBox.DamageReciever = hitReciever;

                if (hitReciever.SaveRecieverPositions)
                {
                    networkHitEntity.LinkedIndepDamageRecievers.Add(hitReciever);
                }
                else
                {
                    // Offset is the target source position in the entity's local space, the amount
                    // TimeShiftHitEntity adds to the rewound entity position for this hit source.
                    networkHitEntity.HitSourcesAndOffsets.Add(stash.HitSource, hitReciever.RerouteEntity.transform.InverseTransformPoint(stash.TargetSource.transform.position));
                }

                return;
            }

            // First registration builds new colliders. CreateTargetSourceCollider and
            // CreateHitSourceCollider already set HitEntity on both hit boxes, so only the damage
            // fields are set here.
            var targetSource = CreateTargetSourceCollider(recieverCollider, hitReciever.RerouteEntity);

            networkHitEntity.EntityTargetSources.Add(targetSource);

            var targetSourceHitboxNew = targetSource.GetComponent<NetworkHitBox>();
            targetSourceHitboxNew.DamageMultipler = hitReciever.DamageCounter;
            targetSourceHitboxNew.IsHead = hitReciever.IsHead;
            targetSourceHitboxNew.DamageReciever = hitReciever;

            var hitSource = CreateHitSourceCollider(recieverCollider, hitReciever.RerouteEntity, targetSource.transform);

            var hitSourceHitBoxNew = hitSource.GetComponent<NetworkHitBox>();
            hitSourceHitBoxNew.DamageMultipler = hitReciever.DamageCounter;
            hitSourceHitBoxNew.IsHead = hitReciever.IsHead;
            hitSourceHitBoxNew.DamageReciever = hitReciever;

            if (hitReciever.SaveRecieverPositions)
            {
                networkHitEntity.LinkedIndepDamageRecievers.Add(hitReciever);
            }
            else
            {
                var hitOffset = hitReciever.RerouteEntity.transform.InverseTransformPoint(targetSource.transform.position);
                networkHitEntity.HitSourcesAndOffsets.Add(hitSource, hitOffset);
            }

            // The stash outlives UnregisterHitReciever, so a later registration reuses these
            // colliders.
            recieversInfos.Add(hitReciever, new HitRecieverStash()
            {
                LastRerouteEntity = hitReciever.RerouteEntity,
                HitSource = hitSource,
                TargetSource = targetSource,
            });
        }

        /// <summary>
        /// Detaches a receiver from the entity it was last attached to while keeping its colliders
        /// in the stash. The receiver must be registered and currently attached, since both lookups
        /// use the indexer.
        /// </summary>
        public void UnregisterHitReciever(BodyPartDamageReciever hitReciever)
        {
            var stash = this.recieversInfos[hitReciever];
            var networkHitEntity = this.WorldHitEntities[stash.LastRerouteEntity];

            networkHitEntity.EntityTargetSources.Remove(stash.TargetSource);
            if (hitReciever.SaveRecieverPositions)
            {
                networkHitEntity.LinkedIndepDamageRecievers.Remove(hitReciever);
            }
            else
            {
                networkHitEntity.HitSourcesAndOffsets.Remove(stash.HitSource);
            }

            stash.LastRerouteEntity = null;
        }

        /// <summary>
        /// Server only: records an entity's position at the current level time and drops samples at
        /// least PositionsLifeTime old. A second call in the same frame keeps the first sample.
        /// With PositionsLifeTime 2 at time 5.0, samples at 2.9 and 3.0 are removed and 3.1 stays.
        /// Any entity that can be rewound needs at least one sample, because the lookup reads this
        /// map with the indexer.
        /// </summary>
        public void ControllHitEntityPositons(HitEntity hitEntity, Vector3 position)
        {
            if (!ClientManager.IsServer)
            {
                return;
            }

            if (!entitiesPositions.ContainsKey(hitEntity))
            {
                entitiesPositions.Add(hitEntity, new Dictionary<float, Vector3>());
            }

            if (!entitiesPositions[hitEntity].ContainsKey(Time.timeSinceLevelLoad))
            {
                entitiesPositions[hitEntity].Add(Time.timeSinceLevelLoad, position);
            }

            // Keys are collected first because a dictionary cannot be modified while it is
            // enumerated.
            var forRemoving = new List<float>();

            foreach (var pair in entitiesPositions[hitEntity])
            {
                if (Time.timeSinceLevelLoad - pair.Key >= NetworkShootManager.PositionsLifeTime)
                {
                    forRemoving.Add(pair.Key);
                }
            }

            for (var i = 0; i < forRemoving.Count; i++)
            {
                var removeKey = forRemoving[i];
                entitiesPositions[hitEntity].Remove(removeKey);
            }
        }

        /// <summary>
        /// Convenience overload that discards the returned hit point.
        /// </summary>
        public void ClientShooting(HitEntity owner, Vector3 shootPosition, Vector3 shootDirection, float damage, TracerType tracerType)
        {
            Vector3 _;
            this.ClientShooting(owner, shootPosition, shootDirection, damage, tracerType, out _);
        }

        /// <summary>
        /// Fires one hitscan shot from this machine. On the host the shot is resolved
        /// authoritatively at once and broadcast; on a client a local raycast picks a claimed
        /// target, the tracer is drawn immediately and the claim goes to the server to be checked.
        /// The out value is the world hit point on clients, or the point 100 units along the ray on
        /// a miss; on the host it is the state's HitPosition, which ServerShooting stores relative
        /// to the target, or zero.
        /// </summary>
        public void ClientShooting(HitEntity owner, Vector3 shootPosition, Vector3 shootDirection, float damage, TracerType tracerType, out Vector3 returnedHitPosition)
        {
            var shootResult = new ShootMissState()
            {
                ShootOwnerId = WorldHitEntities[owner].Id,

                ShootPosition = shootPosition,
                ShootDirection = shootDirection,

                TracerType = tracerType,
            };

            if (ClientManager.IsServer)
            {
                float damageMultipler;

                // Host shots use the current level time wrapped by PositionsLifeTime, the form
                // FindClosestHitEntityPostionOnTheTime expects.
                shootResult = ServerShooting(owner, shootPosition, shootDirection, damage, tracerType, Time.timeSinceLevelLoad % NetworkShootManager.PositionsLifeTime, out damageMultipler);
                this.SendMessageToClientsWithSectorCheck(shootResult, Channel.Unreliable);

                var shootHitState = shootResult as ShootHitState;
                if (shootHitState != null)
                {
                    returnedHitPosition = shootHitState.HitPosition;
                    // Damage is applied here with the struck hit box's multiplier; clients
                    // receiving the same hit state use 1.
                    OnShootHitMessageAction((ShootHitState)shootResult, true, damageMultipler);
                }
                else
                {
                    HitEntity hitEntity = null;
                    var hitPosition = Vector3.zero;
                    var shootTargetState = shootResult as ShootTargetState;
                    if (shootTargetState != null)
                    {
                        hitEntity = GetEntityById((ushort)shootTargetState.TargetId);
                        hitPosition = shootTargetState.HitPosition;
                    }

                    returnedHitPosition = hitPosition;
                    ShootTrace(owner, hitEntity, shootResult.ShootPosition, hitPosition, shootResult.ShootDirection, shootResult.TracerType);
                }
            }
            else
            {
                HitEntity hitEntity = null;
                var hitPosition = Vector3.zero;

                RaycastHit hit;
                // Only the first collider within 100 units counts on a client; the server redoes
                // the cast with RaycastAll and its own rules.
                if (Physics.Raycast(shootPosition, shootDirection, out hit, 100f, ShootingLayerMask))
                {
                    var networkHitBox = hit.collider.GetComponent<NetworkHitBox>();
                    if (networkHitBox != null)
                    {
                        hitEntity = networkHitBox.HitEntity;
                        // Local-space point used for this client's tracer only; the message
                        // carries HitPosition zero and the server computes its own.
                        hitPosition = hitEntity.transform.InverseTransformPoint(hit.point);

                        // The claim carries the target id, so the server rewinds that entity even
                        // if its pre-cast misses it, and the client's ShootTime for the rewind.
                        shootResult = new ShootTargetState(shootResult)
                        {
                            TargetId = WorldHitEntities[networkHitBox.HitEntity].Id,
                            ShootTime = PingChecker.ServerTimeIncrement,
                            HitPosition = Vector3.zero,
                        };
                    }

                    returnedHitPosition = hit.point;
                }
                else
                {
                    returnedHitPosition = shootPosition + shootDirection * 100f;
                }

                ShootTrace(owner, hitEntity, shootPosition, hitPosition, shootDirection, shootResult.TracerType);
                ClientManager.Instance.SendMessageToServer(shootResult, Channel.Unreliable);
            }
        }

        /// <summary>
        /// Clients only: reports a projectile or grenade launch to the server, tagged with the
        /// client's temporary projectile id. The host returns early and sends nothing.
        /// </summary>
        public void ClientProjectileShooting(HitEntity owner, Vector3 shootPosition, Vector3 shootDirection, byte projectileTempId, bool isGrenade, TracerType tracerType)
        {
            if (ClientManager.IsServer)
            {
                return;
            }

            var shootResult = new ShootProjectileState()
            {
                ShootOwnerId = WorldHitEntities[owner].Id,

                ShootPosition = shootPosition,
                ShootDirection = shootDirection,

                TracerType = tracerType,

                TempId = projectileTempId,
                IsGrenade = isGrenade,
            };

            ClientManager.Instance.SendMessageToServer(shootResult, Channel.Unreliable);
        }

        /// <summary>
        /// Clients only: takes a projectile of the state's kind from the pool, places it and
        /// registers its state processor under the server id. Init gets zeros and null, after which
        /// the applied state drives the projectile. Add throws if the id is already registered, and
        /// an unknown kind throws from the prefab lookup.
        /// </summary>
        public void SpawnAndRegisterProjectileByState(ProjectileState projectileState)
        {
            if (ClientManager.IsServer)
            {
                return;
            }

            var projectileObject = PoolManager.Instance.GetFromPool(projectilePrefabDictionary[projectileState.Kind]);
            projectileObject.transform.position = projectileState.Position;
            projectileObject.transform.rotation = projectileState.Rotation;
            var projectile = projectileObject.GetComponent<Projectile>();
            projectile.Init(0f, 0f, null);
            var stateProcessor = projectileObject.GetComponent<ProjectileStateProcessor>();
            ProjectilesProcessors.Add(projectileState.Id, stateProcessor);
            stateProcessor.ApplyEntity(projectileState);
            stateProcessor.Id = projectileState.Id;
            stateProcessor.InitialId = 0;
        }

        #endregion

        #region Privates

        /// <summary>
        /// Server-side ammunition gate run before a client's shot is accepted. A shooter in a
        /// vehicle with a weapon controller is limited by heat: the shot passes and heats the
        /// weapon unless it is already overheated. Otherwise the current weapon must be a
        /// RangedWeapon with enough rounds: 1 round and a cost of 1 passes and leaves 0, while 0
        /// rounds fails and nothing is taken. Unknown clients and other weapons fail.
        /// </summary>
        private bool CheckBulletsAndSubstractForClient(int bulletsAmount, ClientId client)
        {
            if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
            {
                return false;
            }

            var transformer = AvatarManager.Instance.ServerOnlyAvatarList[client].Player.TransformerController;

            // Unity's bool conversion treats destroyed vehicles and controllers as missing,
            // sending the shot to the on-foot branch.
            if (TransformerStatus.Vehicle.Equals(transformer.CurrentTransformerStatus)
                && transformer.InitedVehicle
                && transformer.InitedVehicle.InitedWeaponController)
            {
                var vehicleWeaponController = transformer.InitedVehicle.InitedWeaponController;

                var overheat = vehicleWeaponController.IsOverheat();
                if (!overheat)
                {
                    vehicleWeaponController.HeatUpByShot(null);
                }

                return !overheat;
            }
            else
            {
                var rangedWeapon = AvatarManager.Instance.ServerOnlyAvatarList[client].Player.weaponController.CurrentWeapon as RangedWeapon;
                if (rangedWeapon != null)
                {
                    var bulletsEnough = rangedWeapon.AmmoInCartridgeCount - bulletsAmount >= 0;
                    if (bulletsEnough)
                    {
                        rangedWeapon.AmmoInCartridgeCount -= bulletsAmount;
                    }

                    return bulletsEnough;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a reported miss. On the server the sender must be alive or just dead, own the
        /// shooter and have ammo; the miss is then relayed to every other client but not the
        /// sender, which drew its tracer when it fired. Both sides then draw the tracer and
        /// highlight a shooting player.
        /// </summary>
        private void ReceiveShootMissMessage(IEncodable message, ClientId client, bool fromServer)
        {
            var shootMissState = message as ShootMissState;
            if (shootMissState == null)
            {
                return;
            }

            if (ClientManager.IsServer)
            {
                if (!CheckPlayerAliveStatus(client))
                {
                    return;
                }

                // fromServer skips the ownership check; the alive and ammo checks still run for
                // the given client.
                if (!fromServer && !IsEntityOfClient(GetEntityById((ushort)shootMissState.ShootOwnerId), client))
                {
                    return;
                }

                if (!CheckBulletsAndSubstractForClient(1, client))
                {
                    return;
                }

                ClientManager.Instance.SendMessageToAllClientsWithException(shootMissState, client, Channel.Unreliable);
            }

            var owner = GetEntityById((ushort)shootMissState.ShootOwnerId);
            ShootTrace(owner, shootMissState.ShootPosition, shootMissState.ShootDirection, shootMissState.TracerType);

            var player = owner as Player;
            if (player != null)
            {
                player.AvatarHighlighted();
            }
        }

        /// <summary>
        /// Handles a claimed target. On the server the claim is only a hint: the shot is replayed
        /// with ServerShooting from a clamped origin with the shooter's own weapon damage, and the
        /// outcome may be a hit, a near-miss target or a plain miss whatever was claimed. On a
        /// client the message is an outcome to show: tracer, shooter highlight, incoming-fire
        /// indicator and optional debug drawing.
        /// </summary>
        private void ReceiveShootTargetMessage(IEncodable message, ClientId client, bool fromServer)
        {
            var shootTargetState = message as ShootTargetState;
            if (shootTargetState == null)
            {
                return;
            }

            if (ClientManager.IsServer)
            {
                if (!CheckPlayerAliveStatus(client))
                {
                    return;
                }

                HitEntity ownerShootTarget;
                // The shooter must resolve to an entity here because its position is needed for
                // the origin clamp below.
                if (!IdToEntity.TryGetValue(shootTargetState.ShootOwnerId, out ownerShootTarget) || ownerShootTarget == null)
                {
                    return;
                }

                if (!fromServer && !IsEntityOfClient(ownerShootTarget, client))
                {
                    return;
                }

                if (!CheckBulletsAndSubstractForClient(1, client))
                {
                    return;
                }

                var shootPosition = shootTargetState.ShootPosition;
                // Clamp example: an origin 8 units from the shooter is moved back along the
                // shooter-to-origin line by 8 - 5 = 3 units, ending 5 units away; closer origins
                // are used as sent.
                var distanceBetweenPointAndShooter = Vector3.Distance(ownerShootTarget.transform.position, shootPosition);
                if (distanceBetweenPointAndShooter > MaxDistBwnPointAndShooter)
                {
                    Debug.LogWarningFormat(
                        "Find exceeding max distance between shooter '{0}' with position '{1}' and shoot point '{2}'. "
                        + "Distance: '{3}'. Max distance: '{4}'.",
                        ownerShootTarget.gameObject.name,
                        ownerShootTarget.transform.position,
                        shootPosition,
                        distanceBetweenPointAndShooter,
                        MaxDistBwnPointAndShooter);

                    shootPosition -= ((shootPosition - ownerShootTarget.transform.position).normalized *
                         (distanceBetweenPointAndShooter - MaxDistBwnPointAndShooter));
                }

                if (!fromServer)
                {
                    // Client-supplied damage is replaced with the shooter's current weapon damage,
                    // or 0 without a weapon; damage in server-originated messages is kept.
                    shootTargetState.Damage = ownerShootTarget.GetCurrentWeapon() != null ? ownerShootTarget.GetCurrentWeapon().Damage : 0;
                }

                float damageMultipler;

                // The claimed TargetId is passed on so ServerPreshooting rewinds that entity as
                // well.
                var shootState = ServerShooting(
                    ownerShootTarget,
                    shootPosition,
                    shootTargetState.ShootDirection,
                    shootTargetState.Damage,
                    shootTargetState.TracerType,
                    shootTargetState.ShootTime,
                    out damageMultipler,
                    shootTargetState.TargetId);

                var shootHitState = shootState as ShootHitState;

                if (shootHitState != null)
                {
                    // Hits go to every client in range, the sender included, since damage and hit
                    // feedback come from the server.
                    this.SendMessageToClientsWithSectorCheck(shootState, Channel.Unreliable);
                    OnShootHitMessageAction(shootHitState, true, damageMultipler);
                }
                else
                {
                    // Non-hits skip the sender, which already drew its own tracer when it fired.
                    this.SendMessageToClientsWithSectorCheck(shootState, Channel.Unreliable, client);

                    HitEntity hitEntity = null;
                    var hitPosition = Vector3.zero;
                    var resultTargetState = shootState as ShootTargetState;
                    if (resultTargetState != null)
                    {
                        hitEntity = GetEntityById((ushort)resultTargetState.TargetId);
                        hitPosition = resultTargetState.HitPosition;
                    }

                    ShootTrace(ownerShootTarget, hitEntity, shootState.ShootPosition, hitPosition, shootState.ShootDirection, shootState.TracerType);
                }
            }
            else
            {
                var shootOwner = GetEntityById((ushort)shootTargetState.ShootOwnerId);
                var target = GetEntityById((ushort)shootTargetState.TargetId);

                ShootTrace(shootOwner, target, shootTargetState.ShootPosition, shootTargetState.HitPosition, shootTargetState.ShootDirection, shootTargetState.TracerType);

                var player = shootOwner as Player;
                if (player != null)
                {
                    player.AvatarHighlighted();
                }

                CheckShootForIndicate(target, shootTargetState.ShootPosition, false);

                if (DebugShowHitedColliders && !ClientManager.IsServer && (shootOwner == PlayerInteractionsManager.LocalPlayer))
                {
                    ShowHittedCollider(shootTargetState.TargetId, shootTargetState.HitPosition, shootTargetState.ShootPosition);
                }
            }
        }

        /// <summary>
        /// Sends a shot state to each client that has an avatar, except the excluded one, when the
        /// shot origin is in that client's active sector. If the origin is outside, a state that is
        /// a ShootTargetState is still sent when its target's position is in the sector; other
        /// states are dropped. The target id must still be registered, since IdToEntity is read
        /// with the indexer.
        /// </summary>
        private void SendMessageToClientsWithSectorCheck<T>(T shootState, Channel channel, ClientId exceptionClient = null) where T : ShootMissState
        {
            var networkClients = ClientManager.Instance.NetworkClients;
            for (var i = 0; i < networkClients.Count; i++)
            {
                var client = networkClients[i];
                if (client.Equals(exceptionClient))
                {
                    continue;
                }

                if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
                {
                    continue;
                }

                if (!SectorManager.Instance.IsInActiveSectorForClient(shootState.ShootPosition, AvatarManager.Instance.ServerOnlyAvatarList[client].Id))
                {
                    var shootResultTargetState = shootState as ShootTargetState;
                    if (shootResultTargetState == null)
                    {
                        continue;
                    }

                    var target = IdToEntity[shootResultTargetState.TargetId];
                    var targetPosition = target.transform.position;

                    if (!SectorManager.Instance.IsInActiveSectorForClient(targetPosition, AvatarManager.Instance.ServerOnlyAvatarList[client].Id))
                    {
                        continue;
                    }
                }

                ClientManager.Instance.SendMessageToClient(client, shootState, channel);
            }
        }

        /// <summary>
        /// Clients only. The local player's own shots drew their tracer when fired, so it is
        /// skipped for them except with turret tracers. Multiplier 1 applies the damage value as
        /// sent.
        /// </summary>
        private void ReceiveShootHitMessage(IEncodable message, ClientId client, bool fromServer)
        {
            if (ClientManager.IsServer)
            {
                return;
            }

            var shootHitState = message as ShootHitState;
            if (shootHitState == null)
            {
                return;
            }

            var owner = GetEntityById((ushort)shootHitState.ShootOwnerId);
            var drawTrace = (owner == null) || (owner != PlayerInteractionsManager.LocalPlayer) || (shootHitState.TracerType == TracerType.Turret);

            OnShootHitMessageAction(shootHitState, drawTrace, 1);

            if (DebugShowHitedColliders && !ClientManager.IsServer && (owner == PlayerInteractionsManager.LocalPlayer))
            {
                ShowHittedCollider(shootHitState.TargetId, shootHitState.HitPosition, shootHitState.ShootPosition);
            }
        }

        /// <summary>
        /// Shared end of a hit on server and clients: draws the tracer if asked, gives the shooter
        /// feedback (hit marker for the local player, highlight for others), shows an incoming-fire
        /// indicator when the local player or their vehicle was struck, and calls OnHit with Damage
        /// times damageMultipler. HitPosition is target-local and becomes a world point here. An
        /// unknown shooter stops after the tracer, and on the server a shooter without a weapon
        /// throws.
        /// </summary>
        private void OnShootHitMessageAction(ShootHitState state, bool drawTrace, float damageMultipler)
        {
            var owner = GetEntityById((ushort)state.ShootOwnerId);
            var target = GetEntityById((ushort)state.TargetId);

            if (drawTrace)
            {
                ShootTrace(owner, target, state.ShootPosition, state.HitPosition, state.ShootDirection, state.TracerType);
            }

            if (owner == null)
            {
                return;
            }

            var player = owner as Player;
            if (player != null)
            {
                if (player == PlayerInteractionsManager.LocalPlayer)
                {
                    HitIndicators.Instance.TargetHitted();
                }
                else
                {
                    player.AvatarHighlighted();
                }
            }

            if (target != null)
            {
                CheckShootForIndicate(target, state.ShootPosition, true);
                var hitPosition = target.transform.TransformPoint(state.HitPosition);

                var weapon = owner.GetCurrentWeapon();
                if (ClientManager.IsServer && weapon == null)
                {
                    throw new Exception(string.Format("Damage owner '{0}' has not weapon!", owner.name));
                }

                target.OnHit(HitEntity.DamageType.Bullet, owner, state.Damage * damageMultipler, hitPosition, state.ShootDirection, state.IsHeadShot, weapon);
            }
        }

        /// <summary>
        /// Handles a projectile launch report. On the server a client's report is accepted only
        /// when the sender owns the shooter, and is then echoed back to that same client; the
        /// shooter's weapon then performs the launch. Only players launch this way, and a
        /// non-player shooter is ignored.
        /// </summary>
        private void ReceiveShootProjectileMessage(IEncodable message, ClientId client, bool fromServer)
        {
            // Submessage check
            var shootProjectileState = message as ShootProjectileState;
            if (shootProjectileState == null)
            {
                return;
            }

            // A report from the server itself skips the ownership check and the echo.
            if (!fromServer && ClientManager.IsServer)
            {
                if (!IsEntityOfClient(GetEntityById((ushort)shootProjectileState.ShootOwnerId), client))
                {
                    return;
                }

                ClientManager.Instance.SendMessageToClient(client, shootProjectileState, Channel.Unreliable);
            }

            // Attack
            var owner = GetEntityById((ushort)shootProjectileState.ShootOwnerId) as Player;
            if (owner == null)
            {
                return;
            }

            var weaponController = owner.weaponController;
            // Grenade reports use the grenade weapon whatever is in hand; other reports need the
            // current weapon to be a RangeWeaponProjectile.
            RangeWeaponProjectile projectileWeapon = !shootProjectileState.IsGrenade
                ? weaponController.CurrentWeapon as RangeWeaponProjectile
                : weaponController.Grenades;
            if (projectileWeapon != null)
            {
                projectileWeapon.AttackByState(client, shootProjectileState);
            }
        }

        /// <summary>
        /// Tracer without a target keeps the sent direction.
        /// </summary>
        private void ShootTrace(HitEntity owner, Vector3 shootPosition, Vector3 shootDirection, TracerType tracerType)
        {
            this.ShootTrace(owner, null, shootPosition, Vector3.zero, shootDirection, tracerType);
        }

        /// <summary>
        /// Draws a tracer, moving its start from the reported origin to where the shooter visibly
        /// holds its weapon. Turret tracers use the raw origin and direction. For an active player
        /// on foot, the local player starts at the weapon muzzle and other players at the humanoid
        /// hold point, also firing their attack event. With an active target more than 3 units away
        /// the tracer aims at the hit: start (0,1,0) and hit (10,1,0) give direction (1,0,0).
        /// Nothing is drawn when neither shooter nor target is active.
        /// </summary>
        private void ShootTrace(HitEntity owner, HitEntity target, Vector3 shootPosition, Vector3 hitPosition, Vector3 shootDirection, TracerType tracerType)
        {
            if (tracerType == TracerType.None)
            {
                return;
            }

            if (tracerType == TracerType.Turret)
            {
                WeaponManager.Instance.StartTraceSfx(this.GetTraceByType(tracerType), shootPosition, shootDirection);
                return;
            }

            // Start position
            var start = shootPosition;

            if (EntityInGame(owner))
            {
                // Stamped for any active shooter, whichever branch follows.
                owner.LastShootTime = Time.time;

                var player = owner as Player;

                // Player shooting trace point modification
                if (player != null && player.InteractVehicleStatus == PlayerInteractVehicleStatus.OutVehicle)
                {
                    var weaponHoldPosition =
                        owner.transform.position + TargetManager.Instance.HumanoidWeaponHoldPosition;

                    // LocalPlayerShootTrace
                    if (owner == PlayerInteractionsManager.LocalPlayer)
                    {

                        var rangedWeapon = owner.GetCurrentWeapon() as RangedWeapon;
                        if (rangedWeapon != null && rangedWeapon.Muzzle != null)
                        {
                            start = rangedWeapon.Muzzle.transform.position;
                            // Muzzle position projected onto the shooter's local z = 0 plane; it
                            // becomes the start only when start still equals shootPosition below.
                            var modifEnd = owner.transform.InverseTransformPoint(rangedWeapon.Muzzle.position);
                            modifEnd.z = 0;
                            weaponHoldPosition = owner.transform.TransformPoint(modifEnd);
                        }
                    }
                    else
                    {
                        var weaponController = owner.GetComponent<WeaponController>();
                        if (weaponController)
                        {
                            weaponController.InvokPerformAttackEvent();
                        }
                    }

                    // Start unchanged means no muzzle was used, so the hold point is taken
                    // instead.
                    if (start == shootPosition)
                    {
                        start = weaponHoldPosition;
                    }
                }
            }

            // direction
            var direction = shootDirection;
            if (EntityInGame(target))
            {
                var worldHitPosition = target.transform.TransformPoint(hitPosition);
                if (Vector3.Distance(worldHitPosition, start) > MinRangeToModifyTraceDirection)
                {
                    direction = (worldHitPosition - start).normalized;
                }
            }

            if (EntityInGame(owner) || EntityInGame(target))
            {
                WeaponManager.Instance.StartTraceSfx(this.GetTraceByType(tracerType), start, direction);
            }
        }

        /// <summary>
        /// Resolves a shot authoritatively. Shadow hit sources are first rewound to shootTime, then
        /// every collider on ShootingLayerMask within 100 units is visited nearest first. The
        /// shooter's own hit boxes and the vehicle it drives are skipped, and any collider without
        /// a NetworkHitBox stops the ray. Hit sources give a hit, other hit boxes a near-miss
        /// target; the result is the hit if any, else the last target passed, else the miss.
        /// damageMultipler stays 1 unless a hit sets it from its hit box.
        /// </summary>
        private ShootMissState ServerShooting(HitEntity owner, Vector3 shootPosition, Vector3 shootDirection, float damage, TracerType tracerType, float shootTime, out float damageMultipler, int targetId = -1)
        {
            damageMultipler = 1;

            ShootMissState shootResult = new ShootMissState()
            {
                ShootOwnerId = WorldHitEntities[owner].Id,

                ShootPosition = shootPosition,
                ShootDirection = shootDirection,

                TracerType = tracerType,
            };

            ShootTargetState target = null;
            ShootHitState hit = null;

            // Rewinding runs before the real cast so that cast meets the moved colliders.
            this.ServerPreshooting(shootPosition, shootDirection, targetId, shootTime);

            if (DebugShowShootRays)
            {
                Debug.DrawRay(shootPosition, shootDirection * 100f, Color.red, 1f);
            }

            // RaycastAll gives no defined order, hence the sort by distance that the blocking and
            // first-hit rules below rely on.
            var hits = Physics.RaycastAll(shootPosition, shootDirection, 100f, ShootingLayerMask).OrderBy(h => h.distance).ToArray();
            for (var i = 0; i < hits.Length; i++)
            {
                var raycastHit = hits[i];
                var raycastHitBox = raycastHit.collider.GetComponent<NetworkHitBox>();
                if (raycastHitBox == null)
                {
                    // A collider without a hit box, such as level geometry, blocks everything
                    // behind it.
                    break;
                }

                var hitVehicleStatus = raycastHitBox.HitEntity as VehicleStatus;
                if (raycastHitBox.HitEntity == owner || (hitVehicleStatus != null && hitVehicleStatus.GetVehicleDriver() == owner))
                {
                    continue;
                }

                if (DebugShowShootRays)
                {
                    var rayStart = raycastHit.point;
                    var rayDirection = i + 1 < hits.Length ? hits[i + 1].point - raycastHit.point : shootDirection;
                    var color = raycastHitBox.IsHitCollider ? Color.green : Color.yellow;

                    Debug.DrawRay(rayStart, rayDirection, color, 5);
                }

                // Server
                var hitOffset = Vector3.zero;
                if (raycastHitBox.IsHitCollider)
                {
                    if (raycastHitBox.DamageReciever && raycastHitBox.DamageReciever.SaveRecieverPositions)
                    {
                        // Independently rewound receivers use the current entity-local position of
                        // the hit box's parent, the receiver's target source.
                        hitOffset = raycastHitBox.HitEntity.transform.InverseTransformPoint(raycastHitBox.transform.parent.position);
                    }
                    else
                    {
                        var cllider = raycastHitBox.GetComponent<Collider>();
                        if (this.WorldHitEntities[raycastHitBox.HitEntity].HitSourcesAndOffsets.ContainsKey(cllider))
                        {
                            hitOffset = this.WorldHitEntities[raycastHitBox.HitEntity].HitSourcesAndOffsets[cllider];
                        }
                    }
                }

                // The struck point is shifted back by the hit box's displacement from the entity,
                // taken into entity-local space, and the stored offset added. With an unrotated
                // unit-scale entity at the origin, a hit box at (0,1,0) struck at (0.2,1.1,0) and
                // offset (0,1,0): (0.2,1.1,0) - (0,1,0) = (0.2,0.1,0), plus (0,1,0) gives
                // (0.2,1.1,0).
                var hitPosition = raycastHitBox.HitEntity.transform.InverseTransformPoint(raycastHit.point - (raycastHitBox.transform.position - raycastHitBox.HitEntity.transform.position)) + hitOffset;

                var currTarget = new ShootTargetState(shootResult)
                {
                    TargetId = this.WorldHitEntities[raycastHitBox.HitEntity].Id,
                    ShootTime = shootTime,
                    HitPosition = hitPosition,
                    IsHeadShot = raycastHitBox.IsHead,
                    Damage = damage,
                };

                // A second hit is accepted only on a hit box under a DriverVehicleStatus;
                // otherwise the first hit stands and the loop ends.
                if (raycastHitBox.IsHitCollider)
                {
                    if (hit != null)
                    {
                        var driver = raycastHitBox.GetComponentInParent<DriverVehicleStatus>();
                        if (driver == null)
                        {
                            break;
                        }
                    }

                    hit = new ShootHitState(currTarget);
                    damageMultipler = raycastHitBox.DamageMultipler;

                    // Stops after a hit unless the struck entity's exact type is VehicleStatus, so
                    // hit boxes behind a vehicle are still examined by the rule above.
                    if (raycastHitBox.HitEntity.GetType() != typeof(VehicleStatus))
                    {
                        break;
                    }
                }
                else
                {
                    // Overwritten on each target source, so the farthest one passed before
                    // stopping wins.
                    target = currTarget;
                }
            }

            ShootMissState result;

            if (hit != null)
            {
                result = hit;
                // ShowHittedCollider returns at once unless DebugShowHitedColliders is set.
                ShowHittedCollider(hit.TargetId, hit.HitPosition, hit.ShootPosition);
            }
            else if (target != null)
            {
                result = target;
                ShowHittedCollider(target.TargetId, target.HitPosition, target.ShootPosition);
            }
            else
            {
                result = shootResult;
            }

            return result;
        }

        /// <summary>
        /// Rewinds to shootTime every entity with a hit box on the ray within PreShootLayerMask,
        /// plus the claimed target when targetId is not -1. Each entity is rewound once, together
        /// with its independently tracked receivers, so the exact cast that follows meets their
        /// colliders where they were at the shot's time.
        /// </summary>
        private void ServerPreshooting(Vector3 shootPosition, Vector3 shootDirection, int targetId, float shootTime)
        {
            var preshots = Physics.RaycastAll(shootPosition, shootDirection, 100f, PreShootLayerMask);

            var alreadyShifted = new List<HitEntity>();
            for (var i = 0; i < preshots.Length; i++)
            {
                var preHit = preshots[i];
                var networkHitBox = preHit.collider.GetComponent<NetworkHitBox>();
                if (networkHitBox != null)
                {
                    if (!alreadyShifted.Contains(networkHitBox.HitEntity))
                    {
                        alreadyShifted.Add(networkHitBox.HitEntity);
                        this.TimeShiftHitEntity(networkHitBox.HitEntity, shootTime);

                        for (var j = 0; j < this.WorldHitEntities[networkHitBox.HitEntity].LinkedIndepDamageRecievers.Count; j++)
                        {
                            var linkedIndepDamageReciever = this.WorldHitEntities[networkHitBox.HitEntity].LinkedIndepDamageRecievers[j];
                            this.TimeShiftHitEntity(linkedIndepDamageReciever, shootTime);
                        }
                    }
                }
            }

            if (targetId != -1)
            {
                var entity = GetEntityById((ushort)targetId);
                if (entity != null)
                {
                    if (!alreadyShifted.Contains(entity))
                    {
                        this.TimeShiftHitEntity(entity, shootTime);
                        alreadyShifted.Add(entity);

                        for (var j = 0; j < this.WorldHitEntities[entity].LinkedIndepDamageRecievers.Count; j++)
                        {
                            var linkedIndepDamageReciever = this.WorldHitEntities[entity].LinkedIndepDamageRecievers[j];
                            this.TimeShiftHitEntity(linkedIndepDamageReciever, shootTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves an entity's hit sources to its recorded position at shootTime. A body-part
        /// receiver moves only its own hit source; any other entity moves every hit source to that
        /// position plus its stored offset.
        /// </summary>
        private void TimeShiftHitEntity(HitEntity hitEntity, float shootTime)
        {
            var hitPosition = FindClosestHitEntityPostionOnTheTime(hitEntity, shootTime);

            var hitReciever = hitEntity as BodyPartDamageReciever;
            if (hitReciever != null)
            {
                this.recieversInfos[hitReciever].HitSource.transform.position = hitPosition;
                return;
            }

            foreach (var sourceOffsetPair in this.WorldHitEntities[hitEntity].HitSourcesAndOffsets)
            {
                sourceOffsetPair.Key.transform.position = hitPosition + sourceOffsetPair.Value;
            }
        }

        /// <summary>
        /// Returns the sample stored at exactly that time if present, else the latest sample at or
        /// before the shot moment worked out below, or the zero vector when no sample is that old;
        /// an entity with no history throws. With PositionsLifeTime 2 at level time 10.3: shot time
        /// 1.9 gives age (0.3 - 1.9 + 2) % 2 = 0.4 and moment 9.9, while shot time 0.5 gives age
        /// 1.8, over half the period, so the moment is 10.3.
        /// </summary>
        private Vector3 FindClosestHitEntityPostionOnTheTime(HitEntity hitEntity, float time)
        {
            if (entitiesPositions[hitEntity].ContainsKey(time))
            {
                return entitiesPositions[hitEntity][time];
            }

            var returnPosition = new Vector3();

            // The shot's time is wrapped by PositionsLifeTime: it stands for the nearest moment with that remainder (a
            // client's clock a little ahead of the server's means now), so a sample from one lifetime earlier is not
            // taken for a newer one.
            var now = Time.timeSinceLevelLoad;
            var age = ((now % NetworkShootManager.PositionsLifeTime) - time + NetworkShootManager.PositionsLifeTime) % NetworkShootManager.PositionsLifeTime;
            var shotTime = now - (age > NetworkShootManager.PositionsLifeTime / 2 ? 0 : age);
            var closestTime = float.MinValue;
            foreach (var pair in entitiesPositions[hitEntity])
            {
                if (pair.Key <= shotTime && pair.Key > closestTime)
                {
                    closestTime = pair.Key;
                    returnPosition = pair.Value;
                }
            }

            return returnPosition;
        }

        #endregion

        #region UnityEvents

        /// <summary>
        /// Inspector pair linking a tracer type to its effect.
        /// </summary>
        [Serializable]
        public class TracerLink
        {
            public TracerType TracerType;
            public TraceSFX Tracer;
        }

        /// <summary>
        /// Per-entity network record. EntityTargetSources are the enlarged capsules;
        /// HitSourcesAndOffsets maps each exact hit source to the entity-local offset added when
        /// rewinding; LinkedIndepDamageRecievers are receivers rewound from their own history
        /// instead.
        /// </summary>
        public class NetworkHitEntity
        {
            public int Id;
            public List<CapsuleCollider> EntityTargetSources = new List<CapsuleCollider>();
            public Dictionary<Collider, Vector3> HitSourcesAndOffsets = new Dictionary<Collider, Vector3>();
            public List<BodyPartDamageReciever> LinkedIndepDamageRecievers = new List<BodyPartDamageReciever>();
        }

        /// <summary>
        /// Colliders built for one body-part receiver and the entity it was last attached to, or
        /// null while detached.
        /// </summary>
        public class HitRecieverStash
        {
            public HitEntity LastRerouteEntity;

            public Collider HitSource;
            public CapsuleCollider TargetSource;
        }

        /// <summary>
        /// Sets up the singleton, resolves the layer and hooks network activation, now or when it
        /// happens, and client connection, then builds the lookup tables. Every projectile prefab
        /// is checked before throwing, so each missing state processor gets logged; a duplicate
        /// ProjectileKind or TracerType throws from Dictionary.Add.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            if (NetworkShootManager.networkShootingLayerNumber == -1)
            {
                NetworkShootManager.networkShootingLayerNumber = LayerMask.NameToLayer(NetworkShootManager.NetworkShootingLayerName);
            }

            if (ClientManager.IsNetworkActiv)
            {
                this.OnNetworkActive();
            }
            else
            {
                ClientManager.Instance.OnNetworkActiveEvent += this.OnNetworkActive;
            }

            ClientManager.Instance.OnClientConnectEvent += this.OnClientConnect;

            var isAnyErrors = false;
            foreach (var prefab in ProjectilePrefabs)
            {
                projectilePrefabDictionary.Add(prefab.ProjectileKind, prefab.gameObject);

                if (prefab.GetComponent<BaseNStateProcessor>() == null)
                {
                    Debug.LogErrorFormat("Projectile without StateProcessor (projectile = {0})", prefab.name);
                    isAnyErrors = true;
                }
            }

            if (isAnyErrors)
            {
                throw new Exception("Projectile error, projectile without StateProcessor. Check log errors.");
            }

            foreach (var tracerLink in TracerLinks)
            {
                TracerTypeToTrace.Add(tracerLink.TracerType, tracerLink.Tracer);
            }
        }

        /// <summary>
        /// Shows the incoming-fire indicator when the local player was the target, directly or as
        /// driver of the target vehicle.
        /// </summary>
        private static void CheckShootForIndicate(HitEntity target, Vector3 shootPosition, bool isHit)
        {
            var doIndicate = false;

            var player = target as Player;
            doIndicate = (player != null) && (player == PlayerInteractionsManager.LocalPlayer);

            if (!doIndicate)
            {
                var vehicle = target as VehicleStatus;
                if (vehicle != null)
                {
                    var driver = vehicle.GetVehicleDriver() as Player;
                    doIndicate = (driver != null) && (driver == PlayerInteractionsManager.LocalPlayer);
                }
            }

            if (doIndicate)
            {
                HitIndicators.Instance.LocalPlayerGetShoot(shootPosition, isHit);
            }
        }

        private void Start()
        {
            this.localPlayer = PlayerInteractionsManager.LocalPlayer;
        }

        /// <summary>
        /// Server only: listens for the four shot message types from all clients.
        /// </summary>
        private void OnNetworkActive()
        {
            if (!ClientManager.IsServer)
            {
                return;
            }

            ClientManager.Instance.SubscribeToMessageActionFromAllClients(this.ReceiveShootMissMessage, typeof(ShootMissState), true);
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(this.ReceiveShootTargetMessage, typeof(ShootTargetState), true);
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(this.ReceiveShootHitMessage, typeof(ShootHitState), true);
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(this.ReceiveShootProjectileMessage, typeof(ShootProjectileState), true);
        }

        /// <summary>
        /// Each handler casts the message to its own state type and ignores anything else.
        /// </summary>
        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, this.ReceiveShootMissMessage, typeof(ShootMissState), true);
            ClientManager.Instance.SubscribeToMessageAction(client, this.ReceiveShootTargetMessage, typeof(ShootTargetState), true);
            ClientManager.Instance.SubscribeToMessageAction(client, this.ReceiveShootHitMessage, typeof(ShootHitState), true);
            ClientManager.Instance.SubscribeToMessageAction(client, this.ReceiveShootProjectileMessage, typeof(ShootProjectileState), true);
        }

        /// <summary>
        /// Builds an exact copy of a collider's shape (box, capsule, sphere or mesh) on a new
        /// object under parent, placed at the source collider's position and flagged as a hit
        /// collider. This is the collider the server's shot cast meets and that rewinding moves.
        /// Only the shape fields are copied; local rotation and scale are reset under the parent.
        /// </summary>
        private Collider CreateHitSourceCollider(Collider fromCollider, HitEntity fromHitEntity, Transform parent)
        {
            var hitSource = new GameObject("Hit Source") { layer = networkShootingLayerNumber };
            hitSource.transform.parent = parent;
            hitSource.transform.position = fromCollider.transform.position;
            hitSource.transform.localEulerAngles = Vector3.zero;
            hitSource.transform.localScale = Vector3.one;
            hitSource.AddComponent<IgnoreCollision>();

            var networkHitBox = hitSource.AddComponent<NetworkHitBox>();
            networkHitBox.HitEntity = fromHitEntity;
            networkHitBox.IsHitCollider = true;

            Collider resultCollider = new UnityEngine.Collider();

            var fromBoxCollider = fromCollider as BoxCollider;
            if (fromBoxCollider != null)
            {
                var hitBoxCollider = hitSource.AddComponent<BoxCollider>();
                hitBoxCollider.size = fromBoxCollider.size;
                hitBoxCollider.center = fromBoxCollider.center;

                resultCollider = hitBoxCollider;
            }

            var fromCapsulCollider = fromCollider as CapsuleCollider;
            if (fromCapsulCollider != null)
            {
                var hitCapsulCollider = hitSource.AddComponent<CapsuleCollider>();
                hitCapsulCollider.radius = fromCapsulCollider.radius;
                hitCapsulCollider.height = fromCapsulCollider.height;
                hitCapsulCollider.direction = fromCapsulCollider.direction;
                hitCapsulCollider.center = fromCapsulCollider.center;

                resultCollider = hitCapsulCollider;
            }

            var fromSphereCollider = fromCollider as SphereCollider;
            if (fromSphereCollider != null)
            {
                var hitSphereCollider = hitSource.AddComponent<SphereCollider>();
                hitSphereCollider.radius = fromSphereCollider.radius;
                hitSphereCollider.center = fromSphereCollider.center;

                resultCollider = hitSphereCollider;
            }

            var fromMeshCollider = fromCollider as MeshCollider;
            if (fromMeshCollider != null)
            {
                var hitMeshCollider = hitSource.AddComponent<MeshCollider>();
                hitMeshCollider.sharedMesh = fromMeshCollider.sharedMesh;
                hitMeshCollider.convex = fromMeshCollider.convex;

                resultCollider = hitMeshCollider;
            }

            return resultCollider;
        }

        /// <summary>
        /// Instantiates the target-source prefab onto the given collider with zero local offset,
        /// sizes it and points its hit box at the entity. Being parented to the real collider, it
        /// follows it without rewinding.
        /// </summary>
        private CapsuleCollider CreateTargetSourceCollider(Collider fromCollider, HitEntity fromHitEntity)
        {
            var targetSource = Instantiate(SourceColliderPrefab);
            targetSource.transform.parent = fromCollider.transform;
            targetSource.transform.localPosition = Vector3.zero;
            targetSource.transform.localEulerAngles = Vector3.zero;
            targetSource.transform.localScale = Vector3.one;

            this.ConfigureTargetSourceColliderSize(targetSource, fromCollider);
            targetSource.GetComponent<NetworkHitBox>().HitEntity = fromHitEntity;

            return targetSource;
        }

        /// <summary>
        /// Fits the capsule around the source shape, enlarged by SourceColliderSizeMultipler. A box
        /// of size (1,2,0.6) gives radius max(1,0.6) * 1.5 = 1.5 and height 2; a capsule of radius
        /// 0.5 and height 2 gives 0.75 and 3; a sphere gives its radius times 1.5 and height 0; a
        /// mesh moves the capsule to the mesh bounds centre and uses half the larger horizontal
        /// extent.
        /// </summary>
        private void ConfigureTargetSourceColliderSize(CapsuleCollider sourceCollider, Collider fromCollider)
        {
            var fromBoxCollider = fromCollider as BoxCollider;
            if (fromBoxCollider != null)
            {
                sourceCollider.radius = Mathf.Max(fromBoxCollider.size.x, fromBoxCollider.size.z) * SourceColliderSizeMultipler;
                sourceCollider.height = fromBoxCollider.size.y;
                sourceCollider.center = fromBoxCollider.center;
            }

            var fromCapsulCollider = fromCollider as CapsuleCollider;
            if (fromCapsulCollider != null)
            {
                sourceCollider.radius = fromCapsulCollider.radius * SourceColliderSizeMultipler;
                sourceCollider.height = fromCapsulCollider.height * SourceColliderSizeMultipler;
                sourceCollider.center = fromCapsulCollider.center;
            }

            var fromSphereCollider = fromCollider as SphereCollider;
            if (fromSphereCollider != null)
            {
                sourceCollider.radius = fromSphereCollider.radius * SourceColliderSizeMultipler;
                sourceCollider.height = 0;
                sourceCollider.center = fromSphereCollider.center;
            }

            var fromMeshCollider = fromCollider as MeshCollider;
            if (fromMeshCollider != null)
            {
                sourceCollider.transform.position = fromMeshCollider.bounds.center;
                sourceCollider.radius = Mathf.Max(fromMeshCollider.sharedMesh.bounds.size.x, fromMeshCollider.sharedMesh.bounds.size.z) / 2 * SourceColliderSizeMultipler;
                sourceCollider.height = fromMeshCollider.sharedMesh.bounds.size.y * SourceColliderSizeMultipler;
            }
        }

        // ------- Debug functional -------
        private void ShowHittedCollider(int id, Vector3 hitPosition, Vector3 shootPosition)
        {
            if (!DebugShowHitedColliders)
            {
                return;
            }

            if (ShowOnlyLastShot && (lastShootDebugObjects.Count > 0))
            {
                foreach (var go in lastShootDebugObjects)
                {
                    UnityEngine.Object.Destroy(go);
                }

                lastShootDebugObjects.Clear();
            }

            var hittedEntity = IdToEntity[id];
            var networkEntity = WorldHitEntities[hittedEntity];

            foreach (var col in networkEntity.EntityTargetSources)
            {
                this.DrawCollider(col, true);
            }

            foreach (var col in networkEntity.HitSourcesAndOffsets.Keys)
            {
                this.DrawCollider(col, false);
            }

            var hitPositionInWorld = hittedEntity.transform.TransformPoint(hitPosition);
            var hitDebugObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            hitDebugObject.transform.position = hitPositionInWorld;
            hitDebugObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            hitDebugObject.layer = networkShootingLayerNumber;
            // The marker's collider is removed so shots cannot strike it.
            Destroy(hitDebugObject.GetComponent<Collider>());
            hitDebugObject.GetComponent<MeshRenderer>().material.color = Color.green;

            if (ShowOnlyLastShot)
            {
                lastShootDebugObjects.Add(hitDebugObject);
            }
            else
            {
                Destroy(hitDebugObject, DebugCollidersLifeTime);
            }

            var lineHitDebugObject = new GameObject();
            var lineHitDebugObjectRenderer = lineHitDebugObject.AddComponent<LineRenderer>();
            lineHitDebugObjectRenderer.SetPosition(0, shootPosition);
            lineHitDebugObjectRenderer.SetPosition(1, hitPositionInWorld);
            lineHitDebugObjectRenderer.material = HitMaterial;
            lineHitDebugObjectRenderer.SetWidth(0.01f, 0.01f);

            if (ShowOnlyLastShot)
            {
                lastShootDebugObjects.Add(lineHitDebugObject);
            }
            else
            {
                Destroy(lineHitDebugObject, DebugCollidersLifeTime);
            }
        }

        private void DrawCollider(Collider currCollider, bool targetCollider)
        {
            GameObject debugObject = null;
            var positionOffset = Vector3.zero;

            var boxCollider = currCollider as BoxCollider;
            if (boxCollider != null)
            {
                debugObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
                debugObject.transform.localScale = boxCollider.size;
                positionOffset = boxCollider.center;
            }

            var capsulCollider = currCollider as CapsuleCollider;
            if (capsulCollider != null)
            {
                debugObject = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                // The capsule primitive is 2 units tall at scale 1, so the y scale works out to
                // height / 2: height 4 gives 1 + 2 / 2 = 2.
                debugObject.transform.localScale = new Vector3(capsulCollider.radius * 2, 1 + ((capsulCollider.height - 2) / 2), capsulCollider.radius * 2);
                positionOffset = capsulCollider.center;
            }

            var sphereCollider = currCollider as SphereCollider;
            if (sphereCollider != null)
            {
                debugObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                // The sphere primitive has diameter 1, so scale is twice the radius.
                debugObject.transform.localScale = new Vector3(sphereCollider.radius * 2, sphereCollider.radius * 2, sphereCollider.radius * 2);
                positionOffset = sphereCollider.center;
            }

            var meshCollider = currCollider as MeshCollider;
            if (meshCollider != null)
            {
                debugObject = new GameObject();
                debugObject.AddComponent<MeshRenderer>();
                var filter = debugObject.AddComponent<MeshFilter>();
                filter.mesh = meshCollider.sharedMesh;
            }

            if (debugObject != null)
            {
                debugObject.transform.position = currCollider.transform.position + positionOffset;
                debugObject.transform.rotation = currCollider.transform.rotation;
                debugObject.layer = networkShootingLayerNumber;
                Destroy(debugObject.GetComponent<Collider>());
                debugObject.GetComponent<MeshRenderer>().material = targetCollider ? TargetMaterial : HitMaterial;

                if (ShowOnlyLastShot)
                {
                    lastShootDebugObjects.Add(debugObject);
                }
                else
                {
                    Destroy(debugObject, DebugCollidersLifeTime);
                }
            }
        }

        /// <summary>
        /// Unity's overloaded null check also treats destroyed entities as null here.
        /// </summary>
        private bool EntityInGame(HitEntity entity)
        {
            return entity != null && entity.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// True when the entity is the client's player, or a vehicle that player drives.
        /// </summary>
        private bool IsEntityOfClient(HitEntity entity, ClientId client)
        {
            NPlayer player;
            if (entity == null || !AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out player))
            {
                return false;
            }

            if (entity == player.Player)
            {
                return true;
            }

            var vehicle = entity as VehicleStatus;
            return vehicle != null && vehicle.GetVehicleDriver() == player.Player;
        }

        /// <summary>
        /// Accepts shots from a living player, and from a dead one for a short window scaled by
        /// latency: 200 ms gives 200 * 1.5 / 1000 = 0.3 s after DeadTime. Clients without an avatar
        /// are logged and rejected.
        /// </summary>
        private bool CheckPlayerAliveStatus(ClientId client)
        {
            NPlayer player;
            if (!AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out player))
            {
                Debug.LogWarningFormat("Not find player for client '{0}'.", client.UnityClient.name);
                return false;
            }

            if (!player.Player.Dead)
            {
                return true;
            }

            var deadTime = Time.time - player.Player.DeadTime;
            var waitingTime = (client.UnityClient.Latency * ToMaxDeadTimeMultipler) / MillisecToSec;
            return deadTime <= waitingTime;
        }

        #endregion
    }
}
