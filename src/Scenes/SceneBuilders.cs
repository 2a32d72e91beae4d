using System;
using TelraRio.Network;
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
            SceneManager.RegisterSceneBuilder(Constants.Scenes.Menu.ToString(), MenuScene.Build);
            SceneManager.RegisterSceneBuilder(Constants.Scenes.Game.ToString(), GameScene.Build);
            // Locations are loaded additively over the Game scene and hold nothing the network code looks up.
            foreach (Locations location in Enum.GetValues(typeof(Locations)))
            {
                if (location != Locations.None)
                {
                    SceneManager.RegisterSceneBuilder(location.ToString(), () => { });
                }
            }
        }
    }
}
