using TelraRio.Character;
using TelraRio.Character.CharacterController;
using TelraRio.Character.Extras;
using TelraRio.Character.Input;
using TelraRio.GlobalComponent;
using TelraRio.UIMark;
using TelraRio.Weapon;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// The Training scene: the local player with a rifle, the camera it aims by, practice targets the spawner keeps
    /// on their points, the crosshair and ammo, and the character selector behind its Characters button. No network.
    /// </summary>
    public static class TrainingScene
    {
        public const string Name = "Training";

        public static void Build()
        {
            var managers = new GameObject("Managers");
            managers.AddComponent<PoolManager>();
            managers.AddComponent<Stuff>().AllStuff = MenuStore.Catalogue();
            managers.AddComponent<UIMarkController>();
            managers.AddComponent<TrainingSectorManager>();
            managers.AddComponent<HitSurfaceSFX>().HitPrefab = EngineLoop.NewPrefab("HitFx");
            // The player's controller takes the input and the camera in its Awake, so both come first.
            new GameObject("Input").AddComponent<InputManager>();
            var camera = new GameObject("Main Camera");
            camera.transform.position = new Vector3(0, 1.6f, -0.5f);
            camera.AddComponent<Camera>();
            camera.AddComponent<CameraManager>();

            var canvas = MenuScene.Ui("Canvas", null);
            var aim = managers.AddComponent<TargetManager>();
            aim.ShootingLayerMask = ~0;
            aim.Crosshair = MenuScene.Ui("Crosshair", canvas).AddComponent<Image>();

            var spawner = managers.AddComponent<TrainingSpawner>();
            spawner.Player = Player(MenuScene.Ui("Ammo", canvas).AddComponent<Text>());
            spawner.TargetPrefab = Target();
            spawner.TargetPoints = new[] { Point(0, 10), Point(-4, 12), Point(4, 12) };

            var panel = MenuScene.Ui("CharacterPanel", canvas);
            panel.SetActive(false);
            var selector = MenuSelector.AddSelector<TrainingCharacterSelectorManager>(panel, null);
            MenuScene.AddButton(canvas, "Characters", () => { panel.SetActive(true); selector.InitCharacterSelector(); });
            MenuScene.AddButton(panel, "Back", () => { selector.DeInitCharacterSelector(); panel.SetActive(false); });
        }

        private static Player Player(Text ammo)
        {
            var go = new GameObject("Player");
            // No ground to stand on: the player keeps its height; it has no collider, so the camera ray behind it and its
            // own shots pass it.
            go.AddComponent<Rigidbody>().useGravity = false;
            var player = go.AddComponent<TrainingPlayer>();
            go.AddComponent<CharacterAnimationController>();
            var rifle = new GameObject("Rifle");
            rifle.transform.SetParent(go.transform, false);
            rifle.transform.localPosition = new Vector3(0, 1.4f, 0.5f);
            var weapon = rifle.AddComponent<RangedWeapon>();
            weapon.Name = "Rifle";
            weapon.Damage = 25f;
            weapon.AmmoInCartridgeCount = weapon.AmmoCartridgeCapacity;
            weapon.AmmoOutOfCartridgeCount = 90;
            var weapons = go.AddComponent<TrainingWeaponController>();
            weapons.Weapons = new Weapon[] { weapon };
            weapons.AmmoText = ammo;
            go.AddComponent<TrainingRemoteControllerCharacter>();
            var initializer = go.AddComponent<TrainingPlayerInitializer>();
            initializer.CharId = new StuffItemId { Id = 1 };
            initializer.SkinId = new StuffItemId { Id = 5 };
            return player;
        }

        /// <summary>
        /// A practice target: two rifle hits kill it; its mark and death effect come from the pool.
        /// </summary>
        private static TrainingHitEntity Target()
        {
            var prefab = EngineLoop.NewPrefab("Target");
            prefab.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            var target = prefab.AddComponent<TrainingHitEntity>();
            target.Health.Max = 50f;
            target.OnDieFx = EngineLoop.NewPrefab("DieFx").AddComponent<ParticleSystem>();
            target.MarkPointInWorldPrefab = EngineLoop.NewPrefab("Mark").AddComponent<UIMarkPointInWorld>();
            return target;
        }

        private static Transform Point(float x, float z)
        {
            var point = new GameObject("TargetPoint");
            point.transform.position = new Vector3(x, 1.5f, z);
            return point.transform;
        }
    }
}
