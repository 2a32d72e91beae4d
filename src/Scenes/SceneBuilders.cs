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
            SceneManager.RegisterSceneBuilder("Game", GameScene.Build);
        }
    }
}
