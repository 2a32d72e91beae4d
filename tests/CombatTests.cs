using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Network;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using TelraRio.Network.Shooting;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The combat tests: the test process is the dedicated server, the players are client processes driven by typed
// lines; a client's shot is its held fire button, and what other peers play of it is read from their output.
public partial class NetworkTests
{
    // A client holding the fire button hits the other player, whose death reaches
    // every peer and counts on the server's scoreboard; the server tests a client's shot where the target was at the
    // shot's time, from a live shooter, for its own avatar, with a bullet left (the last one too).
    [Fact]
    public void ClientShotIsTestedWhereTheTargetWasFromALiveOwnerWithABulletLeft()
    {
        var (a, shooter, b, target) = Duel();
        a.Type("axis Mouse0 1");
        Assert.True(BackendFixture.StepUntil(() => target.Player.IsDead, 10f));
        a.Type("axis Mouse0 0");
        Assert.True(b.ShowsMatch("avatar " + target.Id + " .* hp 0 weapon 0 dead"));
        Assert.True(StatisticsManager.Instance.IsOnFirstPlace(Client(shooter)));

        AvatarManager.Instance.ResurrectAvatar(target.Player);
        BackendFixture.StepUntil(() => false, 0.5f);
        float then = PingChecker.ServerTimeIncrement;
        BackendFixture.StepUntil(() => false, 0.3f);
        Place(target, target.AvatarGameObject.transform.position + new Vector3(3f, 0f, 0f));
        BackendFixture.StepUntil(() => false, 0.3f);
        var weapon = (RangedWeapon)shooter.Player.weaponController.CurrentWeapon;
        weapon.AmmoInCartridgeCount = 2;
        Shoot(shooter, shooter, target, PingChecker.ServerTimeIncrement);
        Assert.Equal(100f, target.Player.Health.Current);
        Shoot(shooter, shooter, target, then);
        Assert.Equal(90f, target.Player.Health.Current);
        Assert.Equal(0, weapon.AmmoInCartridgeCount);
        Shoot(shooter, shooter, target, then);
        Assert.Equal(90f, target.Player.Health.Current);

        weapon.AmmoInCartridgeCount = 5;
        Shoot(shooter, target, shooter, then);
        Assert.Equal(100f, shooter.Player.Health.Current);
        shooter.Player.Dead = true;
        shooter.Player.DeadTime = Time.time - 10f;
        Shoot(shooter, shooter, target, then);
        Assert.Equal(90f, target.Player.Health.Current);
        Assert.Equal(5, weapon.AmmoInCartridgeCount);
    }

    // A shot by the server's own shooter takes the same path and its hit reaches the clients; a
    // client's miss is relayed to the others, which draw its tracer. A swing on the server plays on every client; a
    // player who switches to its hand swings it, and the swing goes to the others, not back to it.
    [Fact]
    public void ServerShotsMissesAndSwingsReachTheOtherPeers()
    {
        var (a, shooter, b, target) = Duel();
        NetworkShootManager.Instance.ClientShooting(shooter.Player, shooter.AvatarGameObject.transform.position, Vector3.forward, 30f, TracerType.SimpleBullet);
        Assert.Equal(70f, target.Player.Health.Current);
        Assert.True(b.ShowsMatch("avatar " + target.Id + " .* hp (69\\.\\d+|70(\\.\\d+)?) weapon"), b.ToString());
        Assert.True(b.WaitFor("tracer SimpleBulletTracer"));

        var aside = target.AvatarGameObject.transform.position + new Vector3(5f, 0f, 0f);
        Place(target, aside);
        Assert.True(a.ShowsMatch(At(aside) + " avatar " + target.Id + " "), a.ToString());
        int tracers = b.Count("tracer SimpleBulletTracer");
        a.Type("axis Mouse0 1");
        Assert.True(b.WaitFor("tracer SimpleBulletTracer", tracers + 2));
        a.Type("axis Mouse0 0");
        Assert.Equal(70f, target.Player.Health.Current);

        MeleeSystemManager.Instance.SendMeleeHit(shooter.Player, MeleeAttackState.PunchLeft1, MeleeWeapon.MeleeWeaponType.Hand);
        Assert.True(a.WaitFor("avatar " + shooter.Id + " swings Hand PunchLeft1"));
        Assert.True(b.WaitFor("avatar " + shooter.Id + " swings Hand PunchLeft1"));

        // The target's player takes its hand, the third weapon, and holds the fire button. A switch is asked for until
        // the server's confirmation reaches the client, so the next one waits for it.
        foreach (int weapon in new[] { 1, 2 })
        {
            b.Type("axis SwitchWeapon 1");
            Assert.True(BackendFixture.StepUntil(() => target.Player.weaponController.currentWeaponIndex == weapon));
            b.Type("axis SwitchWeapon 0");
            BackendFixture.StepUntil(() => false, 0.5f);
        }
        Assert.IsType<MeleeWeapon>(target.Player.weaponController.CurrentWeapon);
        b.Type("axis Mouse0 1");
        Assert.True(a.WaitFor("avatar " + target.Id + " swings Hand PunchLeft1", 2), a.ToString());
        b.Type("axis Mouse0 0");
        BackendFixture.StepUntil(() => false, 0.5f);
        int swings = b.Count("avatar " + target.Id + " swings Hand");
        Assert.True(a.WaitFor("avatar " + target.Id + " swings Hand", swings));
        Assert.Equal(swings, b.Count("avatar " + target.Id + " swings Hand"));
    }

    // A client's grenade is thrown once, by the server, which replicates it to the other client; that client's
    // copy of the thrower throws none of its own.
    [Fact]
    public void GrenadeIsThrownOnceByTheServer()
    {
        var (a, _, b, _) = Duel();
        a.Type("axis Grenade 1");
        Assert.True(BackendFixture.StepUntil(() => Grenades().Length > 0));
        a.Type("axis Grenade 0");
        Assert.True(b.Shows("Grenade(Clone) @"));
        Assert.False(b.Shows("Grenade(Clone)#2 @", 2f), b.ToString());
        Assert.NotEqual(0, Grenades().Single().GetComponent<ProjectileStateProcessor>().InitialId);
    }

    // A player's shield makes its avatar immortal on the server while it lasts and plays on the other client;
    // its owner's client ends it after the server's last state, not before (which would take that state up anew).
    // Area damage, damage over time and self-destruction hurt those around the owner.
    [Fact]
    public void AbilitiesTakeEffectOnTheServerAndPlayOnTheOtherClient()
    {
        var (a, shooter, b, target) = Duel();
        a.Type("axis DoAbility 1");
        Assert.True(BackendFixture.StepUntil(() => shooter.Player.Immortal));
        a.Type("axis DoAbility 0");
        Assert.True(b.WaitFor("avatar " + shooter.Id + " uses Shield"));
        shooter.Player.OnHit(HitEntity.DamageType.Bullet, target.Player, 150f, Vector3.zero, Vector3.forward);
        Assert.Equal(100f, shooter.Player.Health.Current);
        Assert.True(BackendFixture.StepUntil(() => !shooter.Player.Immortal, 12f));
        BackendFixture.StepUntil(() => false, 1f);
        Assert.Equal(1, a.Count("avatar " + shooter.Id + " uses Shield"));

        Place(target, Ahead(shooter, 2f));
        var abilities = shooter.Player.GetComponent<AbilityController>();
        abilities.Ability = shooter.AvatarGameObject.GetComponentInChildren<AbilityDamagePerSecond>();
        abilities.UseAbility();
        Assert.True(BackendFixture.StepUntil(() => target.Player.Health.Current < 100f));
        abilities.Ability.EndUse();
        float health = target.Player.Health.Current;
        var areaDamage = shooter.AvatarGameObject.GetComponentsInChildren<AbilityAreaDamage>().First(ability => ability.GetType() == typeof(AbilityAreaDamage));
        areaDamage.Damage = 40f;
        abilities.Ability = areaDamage;
        abilities.UseAbility();
        Assert.Equal(health - 40f, target.Player.Health.Current);
        var selfDestruction = shooter.AvatarGameObject.GetComponentInChildren<SelfDestruction>();
        selfDestruction.Delay = 0.5f;
        abilities.Ability = selfDestruction;
        abilities.UseAbility();
        Assert.True(BackendFixture.StepUntil(() => target.Player.IsDead && shooter.Player.IsDead));
    }

    // A turret built by a player's ability aims at the nearest enemy and shoots it through the server's shots,
    // whose damage the clients see; the clients show the turret, where it aims and its target. An enemy behind a wall
    // is not taken. The parked jeeps are moved out of the turret's reach, as the shooter may spawn beside one.
    [Fact]
    public void TurretAimsAtTheNearestEnemyAndShootsIt()
    {
        var (_, shooter, b, target) = Duel();
        foreach (var vehicle in VehiclesManager.Instance.GetUsedVehicles())
        {
            vehicle.transform.position += new Vector3(0f, 0f, 100f);
        }
        var abilities = shooter.Player.GetComponent<AbilityController>();
        abilities.Ability = shooter.AvatarGameObject.GetComponentInChildren<AbilityTurret>();
        abilities.UseAbility();
        var wall = new GameObject("Wall");
        wall.transform.position = Ahead(shooter, 4f) + Vector3.up;
        wall.AddComponent<BoxCollider>().size = new Vector3(4f, 4f, 0.2f);
        var turret = Object.FindObjectsOfType<Turret>().Single();
        Assert.False(BackendFixture.StepUntil(() => turret.GetTarget() != null, 1.5f));
        Object.Destroy(wall);
        Assert.True(BackendFixture.StepUntil(() => turret.GetTarget() == target.Player));
        Assert.Equal(target.Id, turret.StateProcessor.GetEntity().TargetId);
        Assert.True(BackendFixture.StepUntil(() => target.Player.Health.Current < 100f));
        Assert.True(b.ShowsMatch("avatar " + target.Id + " .* hp [1-9]\\d(\\.\\d+)? weapon"));
        var aim = turret.transform.Find("Base/Head").forward;
        Assert.True(b.ShowsMatch("Turret\\(Clone\\) @ " + At(turret.transform.position) + " turret of avatar " + shooter.Id + " aims " + At(aim) + " at avatar " + target.Id + " "), b.ToString());
    }

    // A client firing until its cartridge is empty reloads it on the server too, where its next shots are counted.
    [Fact]
    public void ClientsOwnReloadReachesTheServer()
    {
        StartServer();
        var a = Join();
        var weapon = (RangedWeapon)AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()].Player.weaponController.CurrentWeapon;
        int spare = weapon.AmmoOutOfCartridgeCount;
        a.Type("axis Mouse0 1");
        Assert.True(BackendFixture.StepUntil(() => weapon.AmmoOutOfCartridgeCount < spare), a.ToString());
        a.Type("axis Mouse0 0");
    }

    // Two players: the shooter where it spawned, facing +z as every client looks, and the target 6 m ahead of it; both
    // clients show the target there.
    private (GameProcess, NPlayer, GameProcess, NPlayer) Duel()
    {
        StartServer();
        var a = Join();
        var shooter = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()];
        var b = Join();
        var target = AvatarManager.Instance.ServerOnlyAvatarList.Values.Single(player => player != shooter);
        // The target's player holds Sprint without moving: an idle client steers its next inputs toward where the server
        // has its avatar (CharacterStateProcessor.ModifyInputToСompensate), which would carry the moved target on.
        b.Type("axis Sprint 1");
        var controller = target.AvatarGameObject.GetComponent<RemoteControllerCharacter>();
        Assert.True(BackendFixture.StepUntil(() => controller.LastInput != null && controller.LastInput.Sprint));
        var place = Ahead(shooter, 6f);
        Place(target, place);
        Assert.True(a.ShowsMatch(At(place) + " avatar " + target.Id + " "), a.ToString());
        Assert.True(b.ShowsMatch(At(place) + " avatar " + target.Id + " "), b.ToString());
        return (a, shooter, b, target);
    }

    private static Vector3 Ahead(NPlayer player, float distance)
    {
        return player.AvatarGameObject.transform.position + new Vector3(0f, 0f, distance);
    }

    // A place on "screen", give or take 0.1 on each axis, zero may print as -0.0.
    private static string At(Vector3 position)
    {
        string Axis(float v)
        {
            var options = new[] { v - 0.1f, v, v + 0.1f }.Select(x => FormattableString.Invariant($"{x:0.0}")).ToList();
            options.AddRange(options.Where(x => x == "0.0").Select(x => "-0.0").ToList());
            return "(" + string.Join("|", options.Select(Regex.Escape)) + ")";
        }
        return "\\(" + Axis(position.x) + ", " + Axis(position.y) + ", " + Axis(position.z) + "\\)";
    }

    private static void Place(NPlayer player, Vector3 position)
    {
        player.AvatarGameObject.transform.position = position;
        player.AvatarGameObject.transform.rotation = Quaternion.identity;
    }

    private static ClientId Client(NPlayer player)
    {
        return AvatarManager.Instance.ServerOnlyAvatarList.Single(pair => pair.Value == player).Key;
    }

    // A client's ShootTargetState as the server receives it: sent by the player's client, for the owner's entity.
    private static void Shoot(NPlayer sender, NPlayer owner, NPlayer target, float time)
    {
        var state = new ShootTargetState
        {
            ShootOwnerId = owner.Id,
            TargetId = target.Id,
            ShootTime = time,
            ShootPosition = owner.AvatarGameObject.transform.position,
            ShootDirection = target.AvatarGameObject.transform.position.z > owner.AvatarGameObject.transform.position.z ? Vector3.forward : Vector3.back,
            TracerType = TracerType.SimpleBullet
        };
        typeof(NetworkShootManager).GetMethod("ReceiveShootTargetMessage", Private).Invoke(NetworkShootManager.Instance, new object[] { state, Client(sender), false });
    }

    private static Projectile[] Grenades()
    {
        return Object.FindObjectsOfType<Projectile>().Where(projectile => projectile.gameObject.activeInHierarchy).ToArray();
    }
}
