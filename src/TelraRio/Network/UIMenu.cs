/*
 * Switches the menu's panels: each public Show method funnels into ShowScreen or ShowPopup, which
 * pass the whole screen or popup group to SetActive, so exactly the named panel of that group is
 * enabled and the rest are disabled. Showing a screen also clears every popup, while showing a
 * popup leaves the current screen alone. The static ShowConnectionError flag carries a request
 * across a scene load and is consumed once by Start. Unassigned panel fields are skipped
 * everywhere, so a scene may leave some of them empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.Network
{
    /// <summary>
    /// Menu panels. One screen (default, first, select server) is shown at a time, and at most
    /// one popup (wait, loading, errors) over it.
    /// </summary>
    public class UIMenu : MonoBehaviour
    {
        // Set before the menu scene loads to show the connection error there.
        public static bool ShowConnectionError;

        /// <summary>
        /// Cached by Instance; Unity's null check makes a destroyed menu count as missing, so the
        /// next access searches the scene again.
        /// </summary>
        private static UIMenu instance;

        public static UIMenu Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<UIMenu>();
                return instance;
            }
        }

        #region Inspector

        public Text NicknameText;

        public GameObject DefaultPanel;
        public GameObject FirstPanel;
        public GameObject SelectServerPanel;

        public GameObject WaitPanel;
        public GameObject LoadingPanel;
        public GameObject NoInternetPanel;
        public GameObject ConnectionErrorPanel;
        public GameObject DataServerConnectErrorPanel;
        public GameObject GooglePlayServiceMissingPanel;
        public GameObject OldVersionPanel;
        public GameObject ServerIsFullPanel;
        public GameObject ServerNotFoundPanel;
        public GameObject AllServersAreFullPanel;

        #endregion

        private void Start()
        {
            // The flag is static, so it survives the scene change; clearing it keeps the error
            // from reappearing on the next load of the menu.
            if (ShowConnectionError)
            {
                ShowConnectionError = false;
                ShowPopup(ConnectionErrorPanel);
            }
        }

        #region Screens

        public void ShowDefault()
        {
            ShowScreen(DefaultPanel);
        }

        public void ShowFirstPanel()
        {
            ShowScreen(FirstPanel);
        }

        public void ShowSelectServerPanel()
        {
            ShowScreen(SelectServerPanel);
        }

        #endregion

        #region Popups

        public void ShowWaitPanel()
        {
            ShowPopup(WaitPanel);
        }

        public void ShowLoadingPanel()
        {
            ShowPopup(LoadingPanel);
        }

        public void ShowNoInternetPanel()
        {
            ShowPopup(NoInternetPanel);
        }

        public void ShowDataServerConnectErrorPanel()
        {
            ShowPopup(DataServerConnectErrorPanel);
        }

        public void ShowGooglePlayServiceMissingPanel()
        {
            ShowPopup(GooglePlayServiceMissingPanel);
        }

        public void ShowOldVersionPanel()
        {
            ShowPopup(OldVersionPanel);
        }

        public void ShowServerIsFullPanel()
        {
            ShowPopup(ServerIsFullPanel);
        }

        public void ShowServerNotFoundPanel()
        {
            ShowPopup(ServerNotFoundPanel);
        }

        public void ShowAllServersAreFullPanel()
        {
            ShowPopup(AllServersAreFullPanel);
        }

        #endregion

        public void ShowNickname(string nickname)
        {
            if (NicknameText)
                NicknameText.text = nickname;
        }

        private void ShowScreen(GameObject screen)
        {
            // Example: ShowScreen(FirstPanel) enables FirstPanel, disables DefaultPanel and
            // SelectServerPanel, then hides all popups.
            SetActive(new[] { DefaultPanel, FirstPanel, SelectServerPanel }, screen);
            // Null matches no panel, so every popup is disabled.
            ShowPopup(null);
        }

        private void ShowPopup(GameObject popup)
        {
            SetActive(new[] { WaitPanel, LoadingPanel, NoInternetPanel, ConnectionErrorPanel, DataServerConnectErrorPanel,
                GooglePlayServiceMissingPanel, OldVersionPanel, ServerIsFullPanel, ServerNotFoundPanel, AllServersAreFullPanel }, popup);
        }

        private static void SetActive(GameObject[] panels, GameObject shown)
        {
            foreach (var panel in panels)
            {
                // Unassigned fields are skipped; a null shown disables every assigned panel of the
                // group.
                if (panel)
                    panel.SetActive(panel == shown);
            }
        }
    }
}
