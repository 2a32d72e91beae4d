using UnityEngine;
using TelraRio.Network;
using Network;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UINetworkStatus : MonoBehaviour {
    private const string ConnectedText = "Connected";
    private const string DisconnectedText = "Disconnected";
    private const string ButtonTryConnectText = "Try connect";
    private const string ButtonRestartServer = "Restart server";
    private const string NowServerText = "NOW SERVER";
    private const string NowClientText = "NOW Client";

    [Separator("UI links")]
    public Text StatusText;
    public Text StatusTextTwo;
    public Text PingValueText;
    public Text PlayerCountText;
    public Text ButtonText;
    public Transform Button;
    public FastConnector Connector;

    public InputField FieldIp;
    public Transform IPPanel;

    public Toggle IsLANToggle;
    public Toggle IsServerToggle;

    private ClientId localClient;
    private bool isInit = false;

    void Start()
    {
        // Only the object is deactivated; the rest of Start still runs and subscribes to the
        // events.
        if (!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
        }

        SetPlayerCount(ClientManager.Instance.NetworkClients.Count);


        if (ClientManager.IsNetworkActiv)
        {
            UpdateState();
        }
        
        ClientManager.Instance.OnNetworkActiveEvent += UpdateState;
        ClientManager.Instance.OnClientConnectEvent += OnClientConnectDisconnect;
        ClientManager.Instance.OnClientDisconnectEvent += OnClientConnectDisconnect;
        ClientManager.Instance.OnNetworkDisconnectEvent += OnDisconet;

        // True when running in the Windows editor and ServerOnEditor is set, or outside it and
        // ServerOnEditor is clear.
        IsServerToggle.isOn = Application.platform.Equals(RuntimePlatform.WindowsEditor) == Connector.ServerOnEditor;
        IsLANToggle.isOn = Connector.IsLAN;
    }

    private void UpdateState()
    {
        localClient = ClientManager.Instance.LocalClient;

        // Set here but never read in the shown code.
        isInit = true;

        // Null is accepted because the handler ignores its argument and only recounts
        // NetworkClients.
        OnClientConnectDisconnect(null);
        SetNetworkStatus(ClientManager.IsNetworkActiv);
    }

    void OnDisconet()
    {
        SetNetworkStatus(false);
    }

    void OnClientConnectDisconnect(ClientId client)
    {
        SetPlayerCount(ClientManager.Instance.NetworkClients.Count);
    }

    // Update mian UI info
    public void SetNetworkStatus(bool connect)
    {
        StatusText.text = connect ? ConnectedText : DisconnectedText;
        
        // Read from ClientManager even when disconnected; the text is then replaced by " - ".
        var connectType = ClientManager.IsServer ? NowServerText : NowClientText;
        StatusTextTwo.text = connect ? connectType : " - ";

        StatusText.color = connect ? Color.green : Color.red;
        StatusTextTwo.color = connect ? Color.green : Color.red;

        // Follows the toggle, not the live role, so the label can disagree with the action
        // ProceedButtonAction picks from ClientManager.IsServer.
        ButtonText.text = IsServerToggle.isOn ? ButtonRestartServer : ButtonTryConnectText;
    }

    /// <summary>
    /// Update number of player in lobby
    /// </summary>
    /// <param name="count"></param>
    public void SetPlayerCount(int count)
    {
        // A missing reference counts as false for a UnityEngine.Object, so the label may be left
        // unassigned.
        if(!PlayerCountText)
        {
            return;
        }

        PlayerCountText.text = count.ToString();
    }

    /// <summary>
    /// Update ping value
    /// </summary>
    /// <param name="latency">Ping to server</param>
    public void SetPingLatency(int latency)
    {
        if (!PingValueText)
        {
            return;
        }

        PingValueText.text = latency.ToString();
    }

    /// <summary>
    /// set up connector to use local ip
    /// </summary>
    /// <param name="isLAN"></param>
    public void ISLAN(bool isLAN)
    {
        FastConnector.LAN = isLAN;
    }

    /// <summary>
    /// set up connector to server or client mode
    /// </summary>
    /// <param name="isServer"></param>
    public void IsServer(bool isServer)
    {
        // Same mapping as in Start: ticking the toggle in the Windows editor sets OnEditor true,
        // while elsewhere OnEditor becomes true only when the toggle is off.
        FastConnector.OnEditor = Application.platform.Equals(RuntimePlatform.WindowsEditor) == isServer;
    }

    /// <summary>
    /// set up connector address
    /// </summary>
    /// <param name="ip"></param>
    public void IpChange(string ip)
    {
        NetworkManager.singleton.networkAddress = ip;
    }


    public void ProceedButtonAction()
    {
        // Hidden before acting, and nothing shown here makes it visible again.
        Button.gameObject.SetActive(false);
        if(ClientManager.IsServer)
        {
            Connector.RestartServer();
        }
        else
        {
            Connector.Disconnect();
        }

    }

    void Update()
    {
        // Shows 0 when there is no local client yet or it has no UnityClient.
        var latency = localClient == null || null == localClient.UnityClient ? 0 : (int) localClient.UnityClient.Latency;
        SetPingLatency(latency);

        // Runs every frame, refreshing the client, player count and status even without any
        // network event.
        UpdateState();
    }

    
}
