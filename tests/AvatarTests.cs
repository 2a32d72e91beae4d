using System.Linq;
using TelraRio.Character.CharacterController;
using TelraRio.Network;
using UnityEngine;
using Xunit;

// The avatars' tests: the test process is the dedicated server; the players are the program started as client
// processes, driven by typed lines and read through "screen".
public partial class NetworkTests
{
    // A person's held axis moves its avatar on its client, the input reaches the server, which moves
    // the avatar there, and the other client sees it where the server put it.
    [Fact]
    public void PlayerInputMovesItsAvatarOnTheServerAndOnEveryClient()
    {
        StartServer();
        var a = Join();
        var avatar = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()];
        var b = Join();
        a.Type("axis Vertical 1");
        Assert.True(BackendFixture.StepUntil(() => avatar.AvatarGameObject.transform.position.z > 4f));
        a.Type("axis Vertical 0");
        Assert.True(b.ShowsMatch(", ([4-9]|\\d\\d)\\.\\d\\) avatar " + avatar.Id + " "));
        Assert.True(a.ShowsMatch(", ([4-9]|\\d\\d)\\.\\d\\) avatar " + avatar.Id + " "));
    }

    // Killed on the server, the avatar is dead on every client; its player asks to come back, and the server
    // resurrects it at a free respawn point, which every client sees.
    [Fact]
    public void DeadAvatarComesBackWhenItsPlayerAsks()
    {
        StartServer();
        var a = Join();
        var avatar = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()];
        var b = Join();
        avatar.Player.OnHit(HitEntity.DamageType.Bullet, null, 150f, Vector3.zero, Vector3.forward);
        Assert.True(avatar.Player.IsDead);
        Assert.True(b.ShowsMatch("avatar " + avatar.Id + " .* hp 0 weapon 0 dead"));
        Assert.True(b.Shows("AvatarRagdoll(Clone) @"));
        Assert.True(a.Shows("Canvas/DeathPanel/Respawn"));
        a.Type("click Canvas/DeathPanel/Respawn");
        Assert.True(BackendFixture.StepUntil(() => !avatar.Player.IsDead));
        Assert.Contains(avatar.AvatarGameObject.transform.position, AvatarManager.Instance.AvatarRespawnPoints.Select(point => point.transform.position));
        Assert.Equal(100f, avatar.Player.Health.Current);
        Assert.True(b.ShowsMatch("avatar " + avatar.Id + " .* hp 100 weapon 0 \\["));
        Assert.True(a.ShowsMatch("avatar " + avatar.Id + " .* hp 100 weapon 0 "));
        Assert.False(a.Shows("Canvas/DeathPanel/Respawn", 1));

        // Back as another character and skin, after the clients confirmed its spawn: every client shows the new model.
        avatar.Player.OnHit(HitEntity.DamageType.Bullet, null, 150f, Vector3.zero, Vector3.forward);
        var resurrect = new AvatarReadyToResurectState { Id = avatar.Id, CharacterItemId = 3, SkinItemId = 14 };
        typeof(AvatarManager).GetMethod("ReceiveAvatarReadyToResurectState", Private).Invoke(AvatarManager.Instance, new object[] { resurrect, avatar.ServerOnlyClient, false });
        Assert.True(b.ShowsMatch("avatar " + avatar.Id + " .* hp 100 .*Heavy \\(Skin 3-2\\)"));
    }

    // The owner's client receives its avatar's inventory (the status panel counts the messages it got by type),
    // which holds the ammo of the avatar's guns on the server.
    [Fact]
    public void OwnersInventoryReachesItsClient()
    {
        StartServer();
        var a = Join();
        Assert.True(a.ShowsMatch("Traffic .*InventoryState \\d+/[1-9]"));
        var avatar = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Single()];
        // The inventory is offered with its score, not with the zero of a send slot its own check took.
        var offers = (System.Collections.IDictionary)typeof(NPriorityController).GetField("prioritiesDictionary", Private).GetValue(avatar.AvatarGameObject.GetComponent<InventoryPriorityController>());
        Assert.True(offers.Values.Cast<NSendableObject>().Single().LastPriority > 0);
        Assert.True(a.ShowsMatch("avatar " + avatar.Id + " .* weapon 0 ammo 12 \\["));
        ((TelraRio.Weapon.RangedWeapon)avatar.Player.weaponController.Weapons[0]).AmmoInCartridgeCount = 5;
        Assert.True(a.ShowsMatch("avatar " + avatar.Id + " .* weapon 0 ammo 5 \\[", 4f));
    }

    // States of an avatar outside a client's active sector are not sent, so that client stops showing it; back
    // in the sector, it shows again.
    [Fact]
    public void AvatarOutsideAClientsSectorIsNotSentToIt()
    {
        StartServer();
        var a = Join();
        var b = Join();
        var far = AvatarManager.Instance.ServerOnlyAvatarList[RemoteClients().Last()];
        Assert.True(a.Shows("avatar " + far.Id + " "));
        far.AvatarGameObject.transform.position = new Vector3(1000f, 0f, 0f);
        Assert.True(BackendFixture.StepUntil(() => !Shown(a, far.Id), 15f));
        far.AvatarGameObject.transform.position = Vector3.zero;
        Assert.True(a.Shows("avatar " + far.Id + " "));
    }

    private static bool Shown(GameProcess process, ushort id)
    {
        return process.Shows("avatar " + id + " ", 1f);
    }
}

// The rules the avatars' replication rests on.
public class ReplicationRuleTests
{
    // What fits in the bit quota is sent; a state that does not fit makes room by dropping lower priorities, never higher.
    [Fact]
    public void PriorityListKeepsTheHighestPrioritiesWithinTheQuota()
    {
        var list = new PriorityList(100);
        var low = new NSendableObject(null, null, 40, 1f, 1f);
        var middle = new NSendableObject(null, null, 40, 2f, 2f);
        list.Add(low);
        list.Add(middle);
        var high = new NSendableObject(null, null, 40, 3f, 3f);
        list.Add(high);
        Assert.Equal(new[] { middle, high }, list.OrderBy(item => item.PriorityWithMultiplier));
        list.Add(new NSendableObject(null, null, 40, 0.5f, 0.5f));
        Assert.Equal(80, list.CurrentSize);
        Assert.DoesNotContain(low, list);
    }

    // A state is applied only when its byte increment is newer, across the wrap from 255 to 0.
    [Fact]
    public void StaleStatesAreDroppedByIncrementAcrossTheWrap()
    {
        Assert.True(BaseNStateProcessor.CheckIncrement(2, 250));
        Assert.False(BaseNStateProcessor.CheckIncrement(250, 2));
        Assert.False(BaseNStateProcessor.CheckIncrement(7, 7));
        Assert.True(BaseNStateProcessor.CheckIncrement(8, 7));
    }
}

// A client's handling of the server's avatar states (the local player's prediction, a ragdoll), through the Game
// scene, with no server.
[Collection("Backend")]
public class ReconciliationTests
{
    // The server's answer for an input increment is compared with what was predicted for it: far off, the avatar takes
    // the server's place at once; an answer for an increment never predicted moves nothing.
    [Fact]
    public void PredictionFarFromTheServersAnswerSnapsToIt()
    {
        LoadClientGameScene();
        AvatarManager.Instance.SpawnAvatar(null, true, 5, 0, "me", 0);
        var avatar = AvatarManager.Instance.AvatarList[5].AvatarGameObject;
        var processor = avatar.GetComponent<TelraRio.Network.NState.CharacterStateProcessor>();

        processor.ApplyEntity(new CallbackCharacterState { Id = 5, Increment = 9, Position = new Vector3(8f, 0f, 0f), Rotation = Quaternion.identity });
        BackendFixture.StepUntil(() => false, 0.2f);
        Assert.Equal(Vector3.zero, avatar.transform.position);

        processor.InputSnapShot(new TelraRio.Character.CharacterInput());
        processor.ApplyEntity(new CallbackCharacterState { Id = 5, Increment = processor.Increment, Position = new Vector3(8f, 0f, 0f), Rotation = Quaternion.identity });
        Assert.True(BackendFixture.StepUntil(() => Vector3.Distance(avatar.transform.position, new Vector3(8f, 0f, 0f)) < 0.01f, 2f));
    }

    // A ragdoll state for an avatar the client has not spawned (or has removed) is dropped.
    [Fact]
    public void RagdollStateOfAnUnknownAvatarIsDropped()
    {
        LoadClientGameScene();
        Object.FindObjectOfType<ReplicationManager>().RecieveRagdollAvatarState(new AvatarRagdollState { Id = 6 }, null, true);
    }

    private static void LoadClientGameScene()
    {
        BackendFixture.NewWorld(BackendFixture.DeadUrl);
        ClientManager.IsServer = false;
        ClientManager.IsNetworkActiv = false;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Game");
        EngineLoop.Step();
    }
}
