/*
 * Public entry points for UI buttons that forward to the ConnectManager, UIMenu and
 * NetworkSceneManager singletons. The fast-connect, direct-connect and server-select actions check
 * the device's reachability first. With no connection they show the no-internet panel instead of
 * going on.
 */
using TelraRio.Network;
using UnityEngine;

public class NetworkActionButton : MonoBehaviour
{
    public void Connect()
    {
        ConnectManager.Instance.ProceedConnect();
    }

    public void Disconnect()
    {
        // Disconnects before going back to Menu. ClientLoadMenuScene does nothing unless a
        // location is set or the Game scene is active.
        ConnectManager.Instance.Disconnect();
        NetworkSceneManager.Instance.ClientLoadMenuScene();
    }

    public void Cancel()
    {
        ConnectManager.Instance.Cancel();
    }

    public void FastConnect()
    {
        // Only NotReachable blocks. The loading panel is shown before the connect call, so it is
        // already up while the connection starts.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIMenu.Instance.ShowNoInternetPanel();
            return;
        }

        UIMenu.Instance.ShowLoadingPanel();
        ConnectManager.Instance.ProceedFastConnectToServer();
    }

    public void DataServerReconnect()
    {
        UIMenu.Instance.ShowDefault();
        ConnectManager.Instance.ConnectToDataserver();
    }

    public void DirectConnect()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            UIMenu.Instance.ShowNoInternetPanel();
            return;
        }

        UIMenu.Instance.ShowLoadingPanel();
        ConnectManager.Instance.ProceedDirectConnectToServer();
    }

    public void SelectServer()
    {
	    if (Application.internetReachability == NetworkReachability.NotReachable)
	    {
		    UIMenu.Instance.ShowNoInternetPanel();
		    return;
	    }

	    UIMenu.Instance.ShowSelectServerPanel();
    }

    public void TryLoginOnGooglePlay()
    {
	    ConnectManager.Instance.TryLoginOnGooglePlay();
    }

    public void OpenGooglePlay()
    {
      // Opens the store page for this app, built from the lowercased bundle identifier.
      Application.OpenURL(string.Format("market://details?id={0}", Application.bundleIdentifier.ToLower()));
    }

    public void OpenPlayGamesInstall()
    {
      // The install-wait coroutine starts before the store page opens.
      ConnectManager.Instance.StartWaitngPlayServicesInstalCoroutine();
      Application.OpenURL("market://details?id=com.google.android.play.games");
    }
}
