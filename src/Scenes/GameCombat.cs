/*
 * Builds the Game scene's combat setup from a managers object and the avatar prefab. Build reuses
 * or creates the shooting manager, gives it a hit-source prefab, layer masks and tracers, and adds
 * the combat managers and a ground. It then hands the grenade it made to AvatarCombat. That single
 * grenade instance is both registered with the shooting manager and used by the avatar's thrower,
 * so GrenadePrefab must run before AvatarCombat. The avatar prefab must already carry
 * WeaponController, Player and AbilityController, because AvatarCombat fetches them with
 * GetComponent and uses them at once.
 */
using System.Linq;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using TelraRio.Network.Shooting;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using UnityEngine;

namespace Scenes
{
    /// <summary>
    /// What the Game scene holds for combat: the shooting and melee managers with their layers and tracers, the
    /// aiming, hit indicator, sound and effect managers, a ground to build turrets on, and the avatar's hit layer,
    /// model, grenades and abilities.
    /// </summary>
    public static class GameCombat
    {
        /// <summary>
        /// The avatar's body goes on layer 8, and the TargetManager mask includes it.
        /// </summary>
        public const int CharacterLayer = 8;
        /// <summary>
        /// Layer 10 holds only the hit boxes, and it is the only layer the shot masks test.
        /// </summary>
        public const int NetworkShootingLayer = 10;

        public static void Build(GameObject managers, GameObject avatarPrefab)
        {
            // The world's managers may have put the shooting manager and the vehicles manager in already.
            var shooting = Object.FindObjectOfType<NetworkShootManager>() ?? new GameObject("Shooting").AddComponent<NetworkShootManager>();
            if (!shooting.SourceColliderPrefab)
            {
                var source = EngineLoop.NewPrefab("HitSource");
                source.AddComponent<NetworkHitBox>();
                shooting.SourceColliderPrefab = source.AddComponent<CapsuleCollider>();
            }
            shooting.SourceColliderPrefab.gameObject.layer = NetworkShootingLayer;
            var grenade = GrenadePrefab();
            // This appends rather than replaces, so projectiles already registered keep their
            // indices and null counts as empty. For example, two existing projectiles put the
            // grenade at index 2.
            shooting.ProjectilePrefabs = (shooting.ProjectilePrefabs ?? new Projectile[0]).Concat(new[] { grenade }).ToArray();
            // Shots test the hit boxes only: bodies sit on the Character layer, which rays pass through.
            shooting.ShootingLayerMask = 1 << NetworkShootingLayer;
            shooting.PreShootLayerMask = 1 << NetworkShootingLayer;
            // One link per tracer type. The avatar's ranged weapons use SimpleBullet and the
            // turret guns use Turret.
            shooting.TracerLinks = new[]
            {
                Tracer(TracerType.SimpleBullet), Tracer(TracerType.LongRedLaser), Tracer(TracerType.Turret)
            };
            // A vehicles manager is created only when none exists yet.
            if (!Object.FindObjectOfType<VehiclesManager>())
            {
                new GameObject("Vehicles").AddComponent<VehiclesManager>();
            }
            managers.AddComponent<MeleeSystemManager>();
            managers.AddComponent<WeaponManager>();
            managers.AddComponent<PlayerInteractionsManager>();
            managers.AddComponent<HitIndicators>();
            managers.AddComponent<PointSoundManager>();
            // AbilitySFX.EmitHit spawns this AbilityHit prefab from the pool.
            managers.AddComponent<AbilitySFX>().HitPrefab = EngineLoop.NewPrefab("AbilityHit");
            // Area damage and turrets look for the bodies of characters and vehicles.
            managers.AddComponent<TargetManager>().ShootingLayerMask = (1 << 0) | (1 << CharacterLayer) | (1 << 9);

            // The box is centred at y = -0.5 with height 1, so its top face is at y = 0. It spans
            // x and z from -100 to 100 and sits on layer 0, which is the layer turrets may be
            // placed on.
            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 0f);
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);

            AvatarCombat(avatarPrefab, grenade);
        }

        /// <summary>
        /// A thrown grenade, replicated to the clients like any projectile.
        /// </summary>
        private static Projectile GrenadePrefab()
        {
            var go = EngineLoop.NewPrefab("Grenade");
            go.AddComponent<Rigidbody>().useGravity = false;
            var grenade = go.AddComponent<Projectile>();
            grenade.ProjectileKind = Projectile.Kind.Launcher;
            var priority = go.AddComponent<ProjectilePriorityController>();
            // Both state processors sit on the grenade itself, and the priority controller chooses
            // between them.
            priority.normalProcessor = go.AddComponent<ProjectileStateProcessor>();
            priority.specificProcessor = go.AddComponent<ProjectileSpecificStateProcessor>();
            return grenade;
        }

        private static NetworkShootManager.TracerLink Tracer(TracerType type)
        {
            // Each prefab name is the enum name plus "Tracer", for example "SimpleBulletTracer".
            return new NetworkShootManager.TracerLink { TracerType = type, Tracer = EngineLoop.NewPrefab(type + "Tracer").AddComponent<TraceSFX>() };
        }

        /// <summary>
        /// The avatar's body on the Character layer, its model, and its abilities: the shield is the one it uses, the
        /// others sit beside it.
        /// </summary>
        private static void AvatarCombat(GameObject avatar, Projectile grenade)
        {
            avatar.layer = CharacterLayer;
            var grenades = new GameObject("Grenades");
            grenades.transform.SetParent(avatar.transform, false);
            var thrower = grenades.AddComponent<RangeWeaponProjectile>();
            thrower.WeaponType = WeaponType.Grenade;
            thrower.ProjectilePrefab = grenade;
            thrower.ProjectileSpeed = 10f;
            thrower.Damage = 50f;
            thrower.AttackDelay = 1f;
            // A one-round cartridge with one grenade loaded and two in reserve gives three throws,
            // and a recharge time of 0 reloads at once.
            thrower.AmmoCartridgeCapacity = 1;
            thrower.AmmoInCartridgeCount = 1;
            thrower.AmmoOutOfCartridgeCount = 2;
            thrower.RechargeTime = 0f;
            // This throws NullReferenceException if the avatar prefab lacks a WeaponController.
            avatar.GetComponent<WeaponController>().Grenades = thrower;
            var model = new GameObject("Model");
            model.transform.SetParent(avatar.transform, false);
            avatar.GetComponent<Player>().rootModel = model;
            // Only ranged weapons already in the controller's Weapons list get the bullet tracer.
            foreach (var weapon in avatar.GetComponent<WeaponController>().Weapons.OfType<RangedWeapon>())
            {
                weapon.TracerType = TracerType.SimpleBullet;
            }

            var abilities = new GameObject("Abilities");
            abilities.transform.SetParent(avatar.transform, false);
            // Only the shield becomes AbilityController.Ability. The other abilities are created
            // as children but are not assigned.
            var shield = Ability<AbilityShield>(abilities, "Shield");
            shield.SFXprefab = EngineLoop.NewPrefab("ShieldFX");
            avatar.GetComponent<AbilityController>().Ability = shield;
            Ability<AbilityAreaDamage>(abilities, "AreaDamage").SFXprefab = EngineLoop.NewPrefab("AreaDamageFX");
            var damagePerSecond = Ability<AbilityDamagePerSecond>(abilities, "DamagePerSecond");
            damagePerSecond.SFXprefab = EngineLoop.NewPrefab("DamagePerSecondFX");
            damagePerSecond.Damage = 10f;
            damagePerSecond.Colors = new[] { Color.red, Color.yellow };
            var turret = Ability<AbilityTurret>(abilities, "Turret");
            turret.TurretLifetime = 20f;
            // Turrets can only be placed on layer 0 colliders, such as the ground built above.
            turret.TurretPlaceLayerMask = 1 << 0;
            turret.TurretPrefab = TurretPrefab();
            var selfDestruction = Ability<SelfDestruction>(abilities, "SelfDestruction");
            selfDestruction.SFXprefab = EngineLoop.NewPrefab("SelfDestructionFX");
            selfDestruction.AreaFXPrefab = EngineLoop.NewPrefab("SelfDestructionAreaFX");
            selfDestruction.AdditionalFXPrefab = EngineLoop.NewPrefab("SelfDestructionAdditionalFX");
            selfDestruction.Colors = new[] { Color.red, Color.white };
        }

        private static T Ability<T>(GameObject parent, string name) where T : Ability
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// A turret: a base turning about the vertical, a head tilting toward the target, two guns taking turns, and
        /// its state sent to the clients.
        /// </summary>
        private static Turret TurretPrefab()
        {
            var go = EngineLoop.NewPrefab("Turret");
            // A body standing where it is built, so that "screen" lists it.
            go.AddComponent<Rigidbody>().isKinematic = true;
            var turret = go.AddComponent<Turret>();
            turret.Radius = 20f;
            turret.AimOffset = new Vector3(0f, 0.5f, 0f);
            // Base sits 1 unit above the turret root and the head sits at the base's origin. The
            // guns are ±0.3 on x with muzzles 0.5 forward, so the left muzzle is at local (-0.3,
            // 1, 0.5) from an unrotated root.
            var horisontal = Child(go, "Base", new Vector3(0f, 1f, 0f));
            var vertical = Child(horisontal, "Head", Vector3.zero);
            turret.Weapons = new[] { TurretGun(vertical, "GunLeft", -0.3f), TurretGun(vertical, "GunRight", 0.3f) };
            // These strings must match Turret's private field names exactly. Otherwise GetField
            // returns null and SetValue throws.
            Inspector(turret, "horisontalPivot", horisontal.transform);
            Inspector(turret, "verticalPivot", vertical.transform);
            turret.StateProcessor = go.AddComponent<TurretStateProcessor>();
            // The processor and the priority controller both point back at this turret, and the
            // controller's normal processor is the turret's own.
            turret.StateProcessor.CurrentTurret = turret;
            var priority = go.AddComponent<TurretPriorityController>();
            priority.CurrentTurret = turret;
            priority.normalProcessor = turret.StateProcessor;
            return turret;
        }

        private static RangedWeapon TurretGun(GameObject head, string name, float side)
        {
            var gun = Child(head, name, new Vector3(side, 0f, 0f)).AddComponent<RangedWeapon>();
            gun.Muzzle = Child(gun.gameObject, "Muzzle", new Vector3(0f, 0f, 0.5f)).transform;
            gun.TracerType = TracerType.Turret;
            gun.Damage = 5f;
            gun.AttackDelay = 0.5f;
            // Each gun gets 1000 reserve rounds, and its cartridge settings stay at their
            // defaults.
            gun.AmmoOutOfCartridgeCount = 1000;
            return gun;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 position)
        {
            var child = new GameObject(name);
            // Passing false keeps local values, so the localPosition set next is relative to the
            // parent.
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = position;
            return child;
        }

        // An inspector value the class keeps private.
        private static void Inspector(object target, string field, object value)
        {
            // Only non-public instance fields declared on the object's own runtime type are found.
            target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
        }
    }
}
