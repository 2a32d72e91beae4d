/*
 * Copies its inspector flags into static properties in Awake, so code without a reference can read
 * them, and passes restart and disconnect requests on to ConnectManager.
 */
using TelraRio.Network;
using UnityEngine;

/// <summary>
/// Debug quick-connect helper behind UINetworkStatus.
/// </summary>
public class FastConnector : MonoBehaviour
{
    public static bool LAN { get; set; }
    public static bool OnEditor { get; set; }

    public bool ServerOnEditor;
    public bool IsLAN;

    private void Awake()
    {
        LAN = IsLAN;
        OnEditor = ServerOnEditor;
    }

    public void RestartServer()
    {
        ConnectManager.Instance.Disconnect();
        ConnectManager.Instance.ProceedConnect();
    }

    public void Disconnect()
    {
        ConnectManager.Instance.Disconnect();
    }
}
