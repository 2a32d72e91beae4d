using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using TelraRio;
using TelraRio.Character.CharacterController;
using TelraRio.Enemy;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using TelraRio.Network.Shooting;
using TelraRio.Vehicle;
using TelraRio.Weapon;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The world tests: the test process is a dedicated server whose location holds vehicles, NPCs, pickup spawners
// and props, and a client process shows what reaches it (its `screen` lists the bodies of its world by position). For
// the pickups the test process is the client of a server process.
[Collection("Backend")]
public class WorldTests : ProgramTest
{
    private ClientId client;

    // The server's vehicles spawn on the client, which shows the pose, the smoke and the wreck the server gives.
    [Fact]
    public void VehiclesSpawnOnTheClientWithTheServersPoseSmokeAndWreck()
    {
        var a = ServerWithClient();
        Assert.Equal(2, VehiclesManager.Instance.GetUsedVehicles().Count());
        var jeep = Jeep();
        Assert.True(BackendFixture.StepUntil(() => jeep.GetComponent<VehicleSpawnPriorityController>().IsClientRecieveConfirmed(client)));
        jeep.transform.position = new Vector3(10f, 0f, 70f);
        jeep.GetVehicleStatus().OnHit(HitEntity.DamageType.Bullet, null, 200f, jeep.transform.position, Vector3.forward);
        Assert.True(Lists(a, @"^PoliceJeep\(Clone\)(#2)? @ \(10\.0, -?0\.0, 70\.0\) \[Smoke, Seat"));
        jeep.GetVehicleStatus().Die();
        Assert.True(Lists(a, @"^PoliceJeep\(Clone\)(#2)? @ \(10\.0, -?0\.0, 70\.0\) \[Wreck, Seat"));
    }

    // A client's button turns its avatar into a jeep on the server, its Vertical axis drives the jeep there and
    // on the other client, and the button again brings it out, the jeep gone from its world.
    [Fact]
    public void AClientGetsInDrivesItsVehicleAndGetsOut()
    {
        var a = ServerWithClient();
        var b = Join();
        var player = AvatarManager.Instance.ServerOnlyAvatarList[client].Player;
        a.Type("click Canvas/Vehicle");
        Assert.True(BackendFixture.StepUntil(() => player.TransformerController.InitedVehicle), a.ToString());
        var vehicle = player.TransformerController.InitedVehicle;
        a.Type("axis Vertical 1");
        Assert.True(BackendFixture.StepUntil(() => vehicle.transform.position.z > 40f), a.ToString());
        Assert.True(Lists(b, @"^PoliceJeep\(Clone\)\S* @ \(-?[\d.]+, -?[\d.]+, [3-9]\d\."), b.ToString());
        a.Type("axis Vertical 0");
        a.Type("click Canvas/Vehicle");
        Assert.True(BackendFixture.StepUntil(() => player.InteractVehicleStatus == PlayerInteractVehicleStatus.OutVehicle && !player.TransformerController.InitedVehicle), a.ToString());
        Assert.True(BackendFixture.StepUntil(() => Listed(a, "^PoliceJeep") == 2), a.ToString());
    }

    // The server's NPCs (ids from IdManager) spawn on the client, walk where the server walks them, and a
    // killed smart NPC falls as a ragdoll there too.
    [Fact]
    public void NpcsSpawnOnTheClientWalkWhereTheServerWalksThemAndFallAsRagdolls()
    {
        var a = ServerWithClient();
        var npcs = Object.FindObjectsOfType<HumanoidNPC>();
        Assert.True(BackendFixture.StepUntil(() => npcs.All(NPCNetworkManager.Instance.NpcIsRegistered)));
        Assert.True(BackendFixture.StepUntil(() => npcs.All(npc => npc.GetComponent<NPCSpawnPriorityController>().IsClientRecieveConfirmed(client))));
        var pedestrian = npcs.Single(npc => npc.NPCName == NPCList.Pedestrian);
        pedestrian.transform.position = new Vector3(30f, 0f, 30f);
        Assert.True(BackendFixture.StepUntil(() => Vector3.Distance(Position(a, @"^Pedestrian\(Clone\)"), pedestrian.transform.position) < 5f));
        var soldier = npcs.Single(npc => npc.NPCName == NPCList.Soldier);
        soldier.StatusNpc.OnHit(HitEntity.DamageType.Bullet, null, 1000f, soldier.transform.position, Vector3.forward);
        Assert.True(Lists(a, @"^Ragdoll\(Clone\)/Hips"));
    }

    // The rules of the vehicles' and NPCs' spawns: a spawn goes out until the client confirms it; what the server stops updating for the
    // client (out of its sectors) goes back to the client's pool, and the next state respawns it from the cached spawn.
    [Fact]
    public void SpawnIsResentUntilConfirmedAndATimedOutObjectRespawnsFromTheCachedSpawn()
    {
        var a = ServerWithClient();
        var jeep = Jeep();
        var spawn = jeep.GetComponent<VehicleSpawnPriorityController>();
        Assert.True(BackendFixture.StepUntil(() => spawn.IsClientRecieveConfirmed(client)));
        spawn.ClearConfirm(client);
        Assert.True(BackendFixture.StepUntil(() => spawn.IsClientRecieveConfirmed(client)));

        var pedestrian = Object.FindObjectsOfType<HumanoidNPC>().Single(npc => npc.NPCName == NPCList.Pedestrian);
        Assert.True(Lists(a, @"^Pedestrian\(Clone\)"));
        jeep.transform.position = new Vector3(10f, 0f, 500f);
        pedestrian.transform.position = new Vector3(6f, 0f, 500f);
        Assert.True(BackendFixture.StepUntil(() => Listed(a, "^PoliceJeep") == 1 && Listed(a, "^Pedestrian") == 0));

        jeep.transform.position = new Vector3(10f, 0f, 40f);
        pedestrian.transform.position = new Vector3(6f, 0f, 40f);
        Assert.True(Lists(a, @"^PoliceJeep\(Clone\)(#2)? @ \(10\.0, -?0\.0, 40\.0\)") && Lists(a, @"^Pedestrian\(Clone\)"));
        Assert.True(spawn.IsClientRecieveConfirmed(client));
    }

    // The client gets each spawner's timer; the player walks onto a pickup, its client tells the server, and the
    // server's spawner starts its timer while the other keeps its pickup.
    [Fact]
    public void PickupSpawnersSendTheirTimerAndATakenPickupRestartsTheServersTimer()
    {
        StartClient();
        var taken = PickUpManager.Instance.GetPickupSpawnerByID(1).StateProcessor;
        var other = PickUpManager.Instance.GetPickupSpawnerByID(2).StateProcessor;
        Assert.True(BackendFixture.StepUntil(() => taken.LastPickupSpawnerState != null && other.LastPickupSpawnerState != null && PlayerInteractionsManager.LocalPlayer));
        Assert.Equal(0f, taken.LastPickupSpawnerState.NormalizedTimerValue);
        PlayerInteractionsManager.LocalPlayer.transform.position = taken.transform.position;
        Assert.True(BackendFixture.StepUntil(() => taken.LastPickupSpawnerState.NormalizedTimerValue > 0.9f));
        Assert.Equal(0f, other.LastPickupSpawnerState.NormalizedTimerValue);
    }

    // A pickup taken on the server's side (by the host's player) leaves the client's world too.
    [Fact]
    public void APickupTakenOnTheServerLeavesTheClientsWorld()
    {
        var a = ServerWithClient();
        Assert.True(Lists(a, @"^Money\(Clone\) @ \(0\.0, 0\.0, 8\.0\)"));
        PickUpManager.Instance.TakePickup(PickUpManager.Instance.GetPickupSpawnerByID(1).InitedPickup, null);
        Assert.True(BackendFixture.StepUntil(() => Listed(a, @"^Money\(Clone\)(#2)? @ \(0\.0") == 0 && Listed(a, @"^Money\(Clone\)(#2)? @ \(4\.0") == 1));
    }

    // A blast makes the static crate dynamic on the server, and the client sees it thrown.
    [Fact]
    public void ABlastThrowsAPropAndTheClientSeesItMove()
    {
        var a = ServerWithClient();
        Assert.True(Lists(a, @"^Crate2 @ \(0\.0, 0\.0, 15\.0\)"));
        Fire(new Vector3(0f, 0f, 11f), 1f);
        var crate = Object.FindObjectsOfType<PseudoDynamicObject>().Single(pdo => pdo.StaticId == 2);
        Assert.True(BackendFixture.StepUntil(() => crate.AlreadyDynamic));
        Assert.True(BackendFixture.StepUntil(() => Position(a, "^Crate2 ").z > 17f));
    }

    // The props' harness: PdoSyncTest copies a thrown prop's states to another with lag and swapped order; stale states
    // are dropped and the copy comes to rest beside the prop.
    [Fact]
    public void PdoSyncTestCopiesAThrownPropWithLagAndReordering()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        PdoSyncTest harness = null;
        SceneManager.RegisterSceneBuilder("PdoSync", () =>
        {
            harness = new GameObject("Harness").AddComponent<PdoSyncTest>();
            harness.From = Crate("From");
            harness.To = Crate("To");
            harness.MixOrder = true;
        });
        SceneManager.LoadScene("PdoSync");
        EngineLoop.Step();
        harness.From.GetComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 4f);
        Assert.True(BackendFixture.StepUntil(() => harness.From.transform.position.z > 3f && Vector3.Distance(harness.To.transform.position, harness.From.transform.position + harness.Shift) < 0.2f, 10f));
    }

    // A prop's correction on a client: a host state repeated before the prop has moved keeps the whole gap, which closes
    // by the same part at each physics step however many frames are drawn.
    [Fact]
    public void APropClosesTheGapToARepeatedHostStateAtThePhysicsRate()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        PdoStateProcessor crate = null;
        SceneManager.RegisterSceneBuilder("PdoGap", () => crate = Crate("Crate"));
        SceneManager.LoadScene("PdoGap");
        EngineLoop.Step();
        crate.ApplyEntity(new PdoState { Increment = 1, Position = new Vector3(0f, 0f, 1f), Rotation = Quaternion.identity });
        crate.ApplyEntity(new PdoState { Increment = 2, Position = new Vector3(0f, 0f, 1f), Rotation = Quaternion.identity });
        float start = Time.fixedTime;
        while (Time.fixedTime < start + 5 * Time.fixedDeltaTime)
        {
            EngineLoop.Step();
        }
        int steps = Mathf.RoundToInt((Time.fixedTime - start) / Time.fixedDeltaTime);
        Assert.Equal(1f - Mathf.Pow(1f - 5f * Time.fixedDeltaTime, steps), crate.transform.position.z, 3);
    }

    // A projectile fired on the server flies on the client until it detonates, then leaves the client's world.
    [Fact]
    public void AProjectileFliesOnTheClientUntilItDetonates()
    {
        var a = ServerWithClient();
        Fire(new Vector3(-20f, 0f, 0f), 5f);
        Assert.True(BackendFixture.StepUntil(() => Position(a, @"^Rocket\(Clone\)").z > 1f));
        Assert.True(BackendFixture.StepUntil(() => Listed(a, "^Rocket") == 0));
    }

    // A dedicated server here and a client process it accepted, which has loaded the location.
    private GameProcess ServerWithClient()
    {
        StartServer();
        var process = Join();
        client = RemoteClients().Single();
        return process;
    }

    private void StartClient()
    {
        var server = new GameProcess(GameProcess.Config(port, true));
        processes.Add(server);
        Assert.True(server.WaitFor("Take port"));
        StartGame(false);
    }

    private static DrivableVehicle Jeep()
    {
        return VehiclesManager.Instance.GetUsedVehicles().First(vehicle => vehicle.transform.position.x > 0f);
    }

    // What the server does for a client's rocket shot (the shooter's temporary id 7), with a slow rocket.
    private void Fire(Vector3 from, float speed)
    {
        var launcher = new GameObject("Launcher").AddComponent<RangeWeaponProjectile>();
        launcher.ProjectilePrefab = NetworkShootManager.Instance.ProjectilePrefabs[0];
        launcher.ProjectileSpeed = speed;
        launcher.Damage = 100f;
        launcher.AttackByState(client, new ShootProjectileState { ShootPosition = from, ShootDirection = Vector3.forward, TempId = 7 });
    }

    private static TelraRio.Network.NState.PdoStateProcessor Crate(string name)
    {
        var go = new GameObject(name);
        var body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.drag = 1f;
        go.AddComponent<PseudoDynamicObject>();
        return go.AddComponent<PdoStateProcessor>();
    }

    // The number of lines matching the pattern in one fresh `screen` of the process.
    private static int Listed(GameProcess process, string pattern)
    {
        int before = process.Count(pattern);
        int screens = process.Count("^Canvas/NetworkStatus$");
        process.Type("screen");
        process.WaitFor("^Canvas/NetworkStatus$", screens + 1, 2f);
        BackendFixture.StepUntil(() => false, 0.3f);
        return process.Count(pattern) - before;
    }

    private static bool Lists(GameProcess process, string pattern)
    {
        return BackendFixture.StepUntil(() => Listed(process, pattern) > 0);
    }

    // Where the process's last `screen` shows the first body matching the pattern; far away when none.
    private static Vector3 Position(GameProcess process, string pattern)
    {
        if (Listed(process, pattern) == 0)
        {
            return Vector3.one * 1e6f;
        }
        var match = Regex.Match(process.Last(pattern), @"\((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)");
        Func<int, float> axis = i => float.Parse(match.Groups[i].Value, CultureInfo.InvariantCulture);
        return new Vector3(axis(1), axis(2), axis(3));
    }
}
