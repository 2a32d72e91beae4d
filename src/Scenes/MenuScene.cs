/*
 * Builds the whole Menu scene in code: a network manager, a Managers object for login and account
 * helpers, and a canvas whose UIMenu holds every panel. One NetworkActionButton on the canvas
 * supplies the handlers for the network buttons, so they all act on the same instance. Every panel
 * except DefaultPanel is created hidden, which leaves the choice of panel to UIMenu. The small
 * static helpers that create RectTransform objects, labels, panels and buttons are internal, so
 * MenuStore and MenuSelector build their parts with them too.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Scenes
{
    /// <summary>
    /// The Menu scene: the network root, the login helpers and the menu panels with their buttons.
    /// </summary>
    public static class MenuScene
    {
        public static void Build()
        {
            // The network root is built first and handed to the component that
            // GameScene.AddEncoding returns, before any button that connects exists.
            GameScene.AddEncoding().CustomNetworkManager = NetworkRoot.Build();

            var managers = new GameObject("Managers");
            managers.AddComponent<MainThreadExecuter>();
            // The components are added at run time rather than set up in a saved scene, so the
            // nickname pool has to be given here.
            managers.AddComponent<PlayerAccountInfoManager>().RandomNicks = new[] { "Rookie", "Ranger", "Falcon", "Nomad" };

            var canvas = Ui("Canvas", null);
            // The Play, Servers, Host, sign-in, Connect, Retry, Install, Update and Cancel buttons
            // all take their handlers from this one component.
            var buttons = canvas.AddComponent<NetworkActionButton>();
            var menu = canvas.AddComponent<UIMenu>();
            menu.NicknameText = Label(canvas, "Nickname", string.Empty);

            // DefaultPanel is the only panel created active, so the menu opens on Play, Servers
            // and Host.
            menu.DefaultPanel = Panel(canvas, "DefaultPanel", null, true);
            AddButton(menu.DefaultPanel, "Play", buttons.FastConnect);
            AddButton(menu.DefaultPanel, "Servers", buttons.SelectServer);
            AddButton(menu.DefaultPanel, "Host", buttons.Connect);
            menu.FirstPanel = Panel(canvas, "FirstPanel", "Sign in to play", false);
            AddButton(menu.FirstPanel, "GooglePlay", buttons.TryLoginOnGooglePlay);
            AddButton(menu.FirstPanel, "Continue", menu.ShowDefault);
            menu.SelectServerPanel = Panel(canvas, "SelectServerPanel", "Choose a server", false);
            var serverList = menu.SelectServerPanel.AddComponent<UIServerList>();
            serverList.Content = Ui("Servers", menu.SelectServerPanel).transform;
            // The server button is a template with a Text child, set up here beside Content rather
            // than under it.
            serverList.ServerButton = Ui("ServerButton", menu.SelectServerPanel).AddComponent<Button>();
            Label(serverList.ServerButton.gameObject, "Text", string.Empty);
            // The template is hidden so it never shows in the panel as an entry of its own.
            serverList.ServerButton.gameObject.SetActive(false);
            AddButton(menu.SelectServerPanel, "Connect", buttons.DirectConnect);
            AddButton(menu.SelectServerPanel, "Back", menu.ShowDefault);

            // WaitPanel is built without a button, so nothing here gives the user a way out of it.
            menu.WaitPanel = Panel(canvas, "WaitPanel", "Please wait...", false);
            menu.LoadingPanel = Panel(canvas, "LoadingPanel", "Connecting...", false);
            // Cancel first calls the action component's Cancel and then ShowDefault, so one click
            // both cancels and brings back the main panel.
            AddButton(menu.LoadingPanel, "Cancel", () => { buttons.Cancel(); menu.ShowDefault(); });
            // Popups are panels whose only button, Ok, returns to the default panel. Panels with
            // an action of their own, such as Retry or Update, use Panel and AddButton instead.
            menu.NoInternetPanel = Popup(canvas, menu, "NoInternetPanel", "No internet connection");
            menu.ConnectionErrorPanel = Popup(canvas, menu, "ConnectionErrorPanel", "Connection lost");
            menu.DataServerConnectErrorPanel = Panel(canvas, "DataServerConnectErrorPanel", "Cannot reach the data server", false);
            AddButton(menu.DataServerConnectErrorPanel, "Retry", buttons.DataServerReconnect);
            menu.GooglePlayServiceMissingPanel = Panel(canvas, "GooglePlayServiceMissingPanel", "Google Play services are missing", false);
            AddButton(menu.GooglePlayServiceMissingPanel, "Install", buttons.OpenPlayGamesInstall);
            menu.OldVersionPanel = Panel(canvas, "OldVersionPanel", "Please update the game", false);
            AddButton(menu.OldVersionPanel, "Update", buttons.OpenGooglePlay);
            menu.ServerIsFullPanel = Popup(canvas, menu, "ServerIsFullPanel", "The server is full");
            menu.ServerNotFoundPanel = Popup(canvas, menu, "ServerNotFoundPanel", "No server found");
            menu.AllServersAreFullPanel = Popup(canvas, menu, "AllServersAreFullPanel", "All servers are full");
            // The selector first: the store's character and skin tabs then use it rather than a selector of their own.
            MenuSelector.Build(canvas, managers, menu);
            MenuStore.AddStore(canvas, managers, menu);
        }

        /// <summary>
        /// The RectTransform is added before anything else, so it replaces the plain Transform.
        /// With a null parent the object stays at the scene root, as the canvas does.
        /// </summary>
        internal static GameObject Ui(string name, GameObject parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null)
            {
                // Passing false keeps the local position, rotation and scale as created, rather
                // than changing them to keep the world pose.
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        /// <summary>
        /// The returned Text is what fields such as NicknameText and the store's labels keep.
        /// </summary>
        internal static Text Label(GameObject parent, string name, string text)
        {
            var label = Ui(name, parent).AddComponent<Text>();
            label.text = text;
            return label;
        }

        internal static GameObject Panel(GameObject canvas, string name, string message, bool active)
        {
            var panel = Ui(name, canvas);
            // A null message leaves the panel without a Message label, as the default panel and
            // the store's tab panels are built.
            if (message != null)
            {
                Label(panel, "Message", message);
            }
            panel.SetActive(active);
            return panel;
        }

        private static GameObject Popup(GameObject canvas, UIMenu menu, string name, string message)
        {
            var panel = Panel(canvas, name, message, false);
            AddButton(panel, "Ok", menu.ShowDefault);
            return panel;
        }

        /// <summary>
        /// The name is both the object's name and the caption of its Text child, so, for example,
        /// the Play button reads Play.
        /// </summary>
        internal static Button AddButton(GameObject panel, string name, UnityAction onClick)
        {
            var button = Ui(name, panel);
            button.AddComponent<Image>();
            button.AddComponent<Button>().onClick.AddListener(onClick);
            Label(button, "Text", name);
            // GetComponent fetches the Button added above, because AddListener returns nothing
            // that could be kept.
            return button.GetComponent<Button>();
        }
    }
}
