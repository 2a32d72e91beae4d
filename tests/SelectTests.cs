using System;
using System.Linq;
using System.Reflection;
using Assets.Code.Common.Firebase;
using Assets.Network.DataServer;
using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.CharacterSelectSystem;
using TelraRio.UIMark;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The selection tests: the menu's character selector, the training run, and the swipe control, through the
// scenes the program builds; a match is joined on a dedicated server started as a separate process.
[Collection("Backend")]
public class SelectTests : ProgramTest
{
    // The profile's character is shown; after buying a skin, the player picks it, the model turns and shows its
    // weapon's stats, and the avatar the server spawns in the match carries and wears the character and the skin.
    [Fact]
    public void CharacterAndSkinSelectedInTheMenuAreTheOnesTheAvatarSpawnsWith()
    {
        // A version of its own: a later test's Play must not pick this server while the backend still lists it.
        processes.Add(new GameProcess(GameProcess.Config(port, true, "'7.7'")));
        BackendFixture.NewWorld(BackendFixture.FunctionsUrl);
        SceneManager.LoadScene("Menu");
        Assert.True(BackendFixture.StepUntil(() => Stuff.Singletone && Stuff.Singletone.LockalStuffOnClient.PersonageStuffItems.Length > 0));
        // The timed reward's experience unlocks the second skin of the first character, which every player owns.
        bool bought = false;
        ExternalThreadExecuter.Instance.Run(() => DataServerManager.GetTimedReward(0, reward =>
            MainThreadExecuter.Instance.Run(() => NetworkStoreManager.Instance.BuyItem(6, false, ok => bought = ok, true, 1))));
        Assert.True(BackendFixture.StepUntil(() => bought && Stuff.Singletone.LockalStuffOnClient.Exist(6)));

        EngineLoop.Command("click Canvas/FirstPanel/Continue");
        EngineLoop.Command("click Canvas/DefaultPanel/Characters");
        Assert.Equal("Scout", Text("Canvas/CharacterPanel/Info/Name"));
        EngineLoop.Command("click Canvas/CharacterPanel/Skin");
        EngineLoop.Command("click Canvas/CharacterPanel/Select");
        Assert.Equal(new[] { 1, 6 }, new[] { StatsProfile.CharacterItemId, StatsProfile.SkinItemId });
        Assert.Equal(Color.green, Outline(1).color);

        var model = GameObject.Find("CharacterModel");
        EngineLoop.Command("drag CharacterModel 50 0");
        BackendFixture.StepUntil(() => model.transform.rotation.y != 0, 1);
        Assert.NotEqual(0f, model.transform.rotation.y);
        EngineLoop.Command("click CharacterModel/Weapon");
        Assert.Equal("Rifle", Text("Canvas/CharacterPanel/Info/Name"));
        Assert.Equal(30f, GameObject.Find("Canvas/CharacterPanel/Info/Fields").transform.GetChild(2).GetComponentInChildren<Slider>().value);

        FirebaseManager.ServerInfo listed = null;
        Assert.True(BackendFixture.StepUntil(() =>
        {
            var request = FirebaseManager.Instance.UpdateKnownServers();
            BackendFixture.StepUntil(() => request.Result != null);
            return (listed = request.Result.result?.FirstOrDefault(info => info.port == port)) != null;
        }));
        EngineLoop.Command("click Canvas/CharacterPanel/Back");
        ConnectManager.Instance.CurrentVersion = "7.7";
        ConnectManager.Instance.SetDirectServer(listed);
        ConnectManager.Instance.ProceedDirectConnectToServer();
        Assert.True(BackendFixture.StepUntil(() => AvatarManager.Instance && AvatarManager.Instance.IsLocal(AvatarManager.Instance.LocalId)));
        var avatar = AvatarManager.Instance.AvatarList[AvatarManager.Instance.LocalId].AvatarGameObject.GetComponent<CharacterSelector>();
        Assert.Equal(new[] { 1, 6 }, new[] { avatar.CurrentCharacterItemId, avatar.CurrentSkinItemId });
        // It wears that character's model with that skin, here and on the server.
        Assert.NotNull(avatar.transform.Find("Scout (Skin 1-2)"));
        Assert.True(processes[0].Shows("Scout (Skin 1-2)"));
    }

    // Next and previous skip characters not owned; skins are grouped by character and sorted by the
    // experience the data server gives; only owned choices are stored, and the select is announced either way; the next
    // start shows what was stored.
    [Fact]
    public void OnlyOwnedCharactersAndSkinsAreBrowsedAndStored()
    {
        var manager = Menu();
        Stuff.Singletone.SetCatalogue(new[] { Type(13, 300), Type(14, 200), Type(15, 100), Type(16, 0) });
        Stuff.Singletone.LockalStuffOnClient = Stuff.Singletone.AllStuff.GetOwned(new[] { Owned(1), Owned(3), Owned(5), Owned(15) });
        int announced = 0;
        manager.OnCharacterTypeSelect += () => announced++;

        manager.NextCharacter();
        Assert.Equal(CharacterType.Heavy, manager.CurrentCharacterType);
        Assert.Equal(new[] { 16, 15, 14, 13 }, manager.TypeToStuff[CharacterType.Heavy].CharacterSkins.Select(skin => skin.Id));
        Assert.All(manager.TypeToStuff[CharacterType.Soldier].CharacterSkins, skin => Assert.Equal(CharacterType.Soldier, skin.ForCharacter));
        manager.PrevCharacter();
        Assert.Equal(CharacterType.Scout, manager.CurrentCharacterType);
        manager.PrevCharacter();
        Assert.Equal(CharacterType.Heavy, manager.CurrentCharacterType);

        manager.ChangeSkinButton(2);
        manager.SelectCurrentCharacter();
        Assert.Equal(new[] { 3, 0, 1 }, new[] { StatsProfile.CharacterItemId, StatsProfile.SkinItemId, announced });
        manager.ChangeSkinButton(1);
        manager.SelectCurrentCharacter();
        Assert.Equal(new[] { 3, 15, 2 }, new[] { StatsProfile.CharacterItemId, StatsProfile.SkinItemId, announced });
        Assert.Equal(15, StatsProfile.GetCharacterSkinIndex(CharacterType.Heavy));

        manager.ShowCharacter(CharacterType.Sniper, true);
        manager.SelectCurrentCharacter();
        Assert.Equal(new[] { 3, 15, 3 }, new[] { StatsProfile.CharacterItemId, StatsProfile.SkinItemId, announced });
        Assert.Equal(Color.green, Outline(3).color);
        Assert.Equal(Color.yellow, Outline(4).color);
        Assert.Equal(Color.white, Outline(1).color);

        // A new start shows the stored character with its stored skin, in the catalogue's own order.
        manager = Menu();
        Assert.Equal(new[] { (int)CharacterType.Heavy, 2 }, new[] { manager.CurrentCharacterTypeIndex, manager.CurrentSkinIndex });
    }

    // The store's swipe area hands its presses to the scroll control: a tap on an edge or a swipe steps the
    // case carousel, a tap near the middle or a short swipe does nothing.
    [Fact]
    public void SwipeAreaStepsTheStoresCarousel()
    {
        Menu();
        UIMenu.Instance.ShowDefault();
        EngineLoop.Command("click Canvas/DefaultPanel/Store");
        EngineLoop.Command("click Canvas/Store/View/Tabs/Case");
        var scroll = GameObject.Find("Canvas/Store/View/Case/Scroll").GetComponent<InfiniteScroll>();
        Func<int> centre = () => scroll.GetCenterItem().GetComponent<CaseScrollItem>().Id;
        int first = centre();
        EngineLoop.Command("click Canvas/Store/View/Case/Swipe/Right");
        int second = centre();
        Assert.NotEqual(first, second);
        EngineLoop.Command("click Canvas/Store/View/Case/Swipe");
        EngineLoop.Command("drag Canvas/Store/View/Case/Swipe 15 0");
        Assert.Equal(second, centre());
        EngineLoop.Command("drag Canvas/Store/View/Case/Swipe 300 0");
        Assert.Equal(first, centre());
        EngineLoop.Command("drag Canvas/Store/View/Case/Swipe -300 0");
        EngineLoop.Command("click Canvas/Store/View/Case/Swipe/Left");
        Assert.Equal(first, centre());
    }

    // Offline, the local player follows the camera, walks by the typed axis and, while the typed fire button is
    // held, its rifle shoots where the crosshair is; the target there dies after two hits and a new one stands on its point a while later; the
    // training's character selector is built when its button opens it.
    [Fact]
    public void TrainingPlayerShootsThePracticeTargetUnderTheCrosshair()
    {
        Training();
        var player = Object.FindObjectOfType<TrainingPlayer>();
        var controller = player.GetComponent<TrainingRemoteControllerCharacter>();
        var camera = CameraManager.Instance.UnityCamera.transform;
        camera.rotation = Quaternion.LookRotation(new Vector3(-4, 1.5f, 12) - camera.position);
        Assert.True(BackendFixture.StepUntil(() => controller.LastInput != null && Vector3.Angle(player.transform.forward, new Vector3(camera.forward.x, 0, camera.forward.z)) < 1, 2));
        Assert.Equal(1, player.GetComponent<PlayerInitializer>().CharacterItemId);
        var target = Targets().Single(t => t.transform.position.x == -4);
        Assert.True(TargetManager.Instance.ColorCrosshair);
        BackendFixture.StepUntil(() => false, 0.05f);
        Assert.Equal(Color.red, GameObject.Find("Canvas/Crosshair").GetComponent<Image>().color);

        var ammo = GameObject.Find("Canvas/Ammo").GetComponent<Text>();
        EngineLoop.Command("axis Mouse0 1");
        try
        {
            Assert.True(BackendFixture.StepUntil(() => ammo.text == "29/90", 1));
            Assert.False(target.IsDead);
            Assert.True(BackendFixture.StepUntil(() => ammo.text == "28/90", 1));
        }
        finally
        {
            EngineLoop.Command("axis Mouse0 0");
        }
        Assert.True(target.IsDead);
        Assert.False(target.gameObject.activeSelf);
        Assert.True(BackendFixture.StepUntil(() => Targets().Count(t => t.transform.position.x == -4) == 1, 2));

        EngineLoop.Command("axis Vertical 1");
        try
        {
            Assert.True(BackendFixture.StepUntil(() => player.transform.position.magnitude > 1, 2));
        }
        finally
        {
            EngineLoop.Command("axis Vertical 0");
        }

        Assert.IsType<TrainingSectorManager>(SectorManager.Instance);
        Assert.Equal(0, Object.FindObjectOfType<CharacterSelectorGame>().Content.childCount);
        EngineLoop.Command("click Canvas/Characters");
        Assert.Equal(4, Object.FindObjectOfType<CharacterSelectorGame>().Content.childCount);
    }

    // A practice target takes hits until its health reaches zero, then dies once, gives its mark back and
    // returns to the pool; its death effect returns after 4 s.
    [Fact]
    public void PracticeTargetDiesAtZeroHealthAndReturnsToThePool()
    {
        Training();
        var target = Targets().First();
        int died = 0;
        target.DiedEvent += () => died++;
        target.OnHit(HitEntity.DamageType.Bullet, null, 49, target.transform.position, Vector3.forward);
        Assert.False(target.IsDead);
        target.OnHit(HitEntity.DamageType.Bullet, null, 1, target.transform.position, Vector3.forward);
        target.OnHit(HitEntity.DamageType.Bullet, null, 1, target.transform.position, Vector3.forward);
        Assert.Equal(1, died);
        Assert.False(target.gameObject.activeSelf);
        Assert.Equal(2, UIMarkController.Instance.Marks.Count);
        Assert.Empty(target.GetComponentsInChildren<UIMarkPointInWorld>(true));
        var fx = Object.FindObjectsOfType<ParticleSystem>().Single();
        Assert.True(BackendFixture.StepUntil(() => !fx.gameObject.activeSelf, 5));
        Assert.True(BackendFixture.StepUntil(() => target.gameObject.activeSelf, 2));
        Assert.Single(target.GetComponentsInChildren<UIMarkPointInWorld>(true));
        Assert.Equal(3, UIMarkController.Instance.Marks.Count);
    }

    // The Menu scene without a data server: the selector shows the profile's character.
    private static CharacterSelectorManager Menu()
    {
        SceneManager.LoadScene("Menu");
        EngineLoop.Step();
        EngineLoop.Step();
        return CharacterSelectorManager.Instance;
    }

    private static void Training()
    {
        SceneManager.LoadScene(Scenes.TrainingScene.Name);
        EngineLoop.Step();
        Object.FindObjectOfType<TrainingSpawner>().RespawnDelay = 0.1f;
        Assert.True(BackendFixture.StepUntil(() => Targets().Length == 3, 2));
    }

    private static TrainingHitEntity[] Targets()
    {
        return Object.FindObjectsOfType<TrainingHitEntity>().Where(target => target.gameObject.activeInHierarchy).ToArray();
    }

    private static string Text(string path)
    {
        return GameObject.Find(path).GetComponent<Text>().text;
    }

    private static Image Outline(int button)
    {
        return Object.FindObjectOfType<CharacterSelectorGame>().Content.GetChild(button - 1).GetComponent<SelectorButton>().Outline;
    }

    private static StuffType Type(int id, int exp)
    {
        return new StuffType { id = id, exp = exp, name = "Skin " + id };
    }

    private static PlayerStuff Owned(int id)
    {
        return new PlayerStuff { typeId = id, count = 1 };
    }
}
