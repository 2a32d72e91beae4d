using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// The Game scene's UI root.
    /// </summary>
    public class UIGame : MonoBehaviour
    {
        private static UIGame instance;

        public GameObject WaitPanel;
        // Shown while the local avatar is dead; its button asks the server to resurrect it.
        public GameObject DeathPanel;

        public static UIGame Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<UIGame>();
                return instance;
            }
        }

        private void Awake()
        {
            instance = this;
        }

        private void Update()
        {
            var avatars = AvatarManager.Instance;
            bool dead = avatars && avatars.IsLocal(avatars.LocalId) && avatars.AvatarList.ContainsKey(avatars.LocalId) && avatars.AvatarList[avatars.LocalId].Player.IsDead;
            if (DeathPanel && DeathPanel.activeSelf != dead)
                DeathPanel.SetActive(dead);
        }

        public void OpenWaitPanel()
        {
            WaitPanel.SetActive(true);
        }
    }
}
