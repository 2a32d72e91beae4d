using System;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Weapon;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Scenes
{
    /// <summary>
    /// The project's scenes in build order, handed to the engine by name.
    /// </summary>
    public static class SceneBuilders
    {
        public static void RegisterAll()
        {
            // Script Execution Order: a Client flushes its buffers after the priority controllers and the packer filled them.
            EngineLoop.ExecutionOrder[typeof(Client)] = 100;
            // What "screen" tells of a moving body: an avatar's id, nick, health, weapon, death and the held gun's ammo its
            // inventory holds (on the server and its owner's client); a practice target's health.
            ConsoleCommands.DescribeWorldObject = go =>
            {
                var player = go.GetComponent<Player>();
                var target = go.GetComponent<TrainingHitEntity>();
                var turret = go.GetComponent<Turret>();
                return player ? string.Format(" avatar {0} {1} hp {2} weapon {3}{4}{5}", player.GetEntityId(), player.NickName, player.Health.Current, player.weaponController ? player.weaponController.currentWeaponIndex : -1, player.IsDead ? " dead" : string.Empty, Ammo(player))
                    : target ? " target hp " + target.Health.Current
                    : turret ? FormattableString.Invariant($" turret of avatar {turret.OwnerId()} aims {turret.transform.Find("Base/Head").forward} at avatar {turret.TargetId()}") : string.Empty;
            };
            SceneManager.RegisterSceneBuilder(Constants.Scenes.Menu.ToString(), MenuScene.Build);
            SceneManager.RegisterSceneBuilder(Constants.Scenes.Game.ToString(), GameScene.Build);
            SceneManager.RegisterSceneBuilder(TrainingScene.Name, TrainingScene.Build);
            // Locations are loaded additively over the Game scene.
            foreach (Locations location in Enum.GetValues(typeof(Locations)))
            {
                if (location != Locations.None)
                {
                    SceneManager.RegisterSceneBuilder(location.ToString(), () => LocationScene.Build(location));
                }
            }
        }

        private static string Ammo(Player player)
        {
            // A gun's inventory slot is its weapon index.
            var slot = player.weaponController && player.weaponController.CurrentWeapon is RangedWeapon && player.InventoryController
                ? player.InventoryController.GetInfo(player.weaponController.currentWeaponIndex) as WeaponeSingleAmmoInventoryItemInfo : null;
            if (slot == null || slot.SlotIsEmpty)
                return string.Empty;
            var spare = slot as WeaponeInventoryItemInfo;
            return " ammo " + slot.AmmoInCartridgeCount + (spare != null ? "/" + spare.AmmoOutOfCartridgeCount : string.Empty);
        }
    }
}
