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

        public void OpenWaitPanel()
        {
            WaitPanel.SetActive(true);
        }
    }
}
