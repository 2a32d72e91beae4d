/*
 * Debug-only panel showing connection state, player count, ping and per-connection traffic, and
 * letting the user pick LAN, server or client mode and an address. Start subscribes to
 * ClientManager events so counts and status follow connects and disconnects. Update also polls
 * latency and traffic and calls UpdateState every frame. The toggle and input handlers write
 * static FastConnector settings or the NetworkManager address, and the button restarts the server
 * or disconnects.
 */
using System.Linq;
using UnityEngine;
using TelraRio.Network;
using Network;
using Network.NetworkStats;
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
    public Text TrafficText;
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
        // Deactivating stops Update, but the rest of Start still runs, so the event subscriptions
        // below are made in release builds too.
        if (!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
        }

        // Clamps the count so a negative value is shown as 0.
        SetPlayerCount(Mathf.Max(0, ClientManager.Instance.NetworkClientsCount));


        // Covers the case where the network became active before the subscription below was made.
        if (ClientManager.IsNetworkActiv)
        {
            UpdateState();
        }
        
        ClientManager.Instance.OnNetworkActiveEvent += UpdateState;
        ClientManager.Instance.OnClientConnectEvent += OnClientConnectDisconnect;
        ClientManager.Instance.OnClientDisconnectEvent += OnClientConnectDisconnect;
        ClientManager.Instance.OnNetworkDisconnectEvent += OnDisconet;

        // Equality of two booleans: in the Windows editor the toggle equals ServerOnEditor,
        // elsewhere it is its inverse. IsServer applies the same comparison, so passing the toggle
        // value back restores the setting.
        IsServerToggle.isOn = Application.platform.Equals(RuntimePlatform.WindowsEditor) == Connector.ServerOnEditor;
        IsLANToggle.isOn = Connector.IsLAN;
    }

    private void UpdateState()
    {
        localClient = ClientManager.Instance.LocalClient;

        isInit = true;

        // Null is accepted because the handler ignores its argument and only recounts the
        // players.
        OnClientConnectDisconnect(null);
        SetNetworkStatus(ClientManager.IsNetworkActiv);
    }

    void OnDisconet()
    {
        SetNetworkStatus(false);
    }

    void OnClientConnectDisconnect(ClientId client)
    {
        SetPlayerCount(Mathf.Max(0, ClientManager.Instance.NetworkClientsCount));
    }

    // Update mian UI info
    public void SetNetworkStatus(bool connect)
    {
        StatusText.text = connect ? ConnectedText : DisconnectedText;
        
        // Picked from the current role but shown only while connected; otherwise a dash is shown.
        var connectType = ClientManager.IsServer ? NowServerText : NowClientText;
        StatusTextTwo.text = connect ? connectType : " - ";

        StatusText.color = connect ? Color.green : Color.red;
        StatusTextTwo.color = connect ? Color.green : Color.red;

        // The label follows the toggle, while ProceedButtonAction branches on the actual role, so
        // the two can disagree until the connection changes.
        ButtonText.text = IsServerToggle.isOn ? ButtonRestartServer : ButtonTryConnectText;
    }

    /// <summary>
    /// Update number of player in lobby
    /// </summary>
    /// <param name="count"></param>
    public void SetPlayerCount(int count)
    {
        // Unity's object check: an unassigned or destroyed Text skips the update.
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
    /// Update traffic of the last second: on the server one line per client, with its bit quota; on a client the line
    /// of its own connection
    /// </summary>
    public void SetTrafficStats()
    {
        if (!TrafficText || !NetworkStatsManager.Instance)
        {
            return;
        }

        // On the server this keeps the remote clients, since isLocalPlayer must be false; on a
        // client it keeps only the local one. Entries without a UnityClient are skipped.
        var clients = ClientManager.Instance.NetworkClients.Where(client => client.UnityClient && client.isLocalPlayer != ClientManager.IsServer);
        TrafficText.text = string.Join("\n", clients.Select(TrafficLine).ToArray());
    }

    // Bytes sent/received per channel, the loss of the other side's packets and the messages of each type.
    private static string TrafficLine(ClientId client)
    {
        CurrentNetworkStats reliable, unreliable;
        NetworkStatsManager.Instance.TryGetLastSecondStats(client, out reliable, out unreliable);
        // The percent format scales the loss factor, so 0.25 prints as "25%".
        var line = string.Format("{0}: ping {1} ms, reliable {2}/{3} B/s, unreliable {4}/{5} B/s, input loss {6:0%}",
            client.UnityClient.name, (int)client.UnityClient.Latency, reliable.CurrentSendSpeed, reliable.CurrentRecievedSpeed,
            unreliable.CurrentSendSpeed, unreliable.CurrentRecievedSpeed, client.UnityClient.InputLossFactor);
        if (ClientManager.IsServer)
        {
            line += string.Format(", quota {0} bits", NetworkStatsManager.Instance.GetCurrentQuotaForClient(client));
        }

        // Only the reliable dictionary is checked; the query below indexes the unreliable and
        // received dictionaries with its keys, so all four must share the same types.
        if (reliable.SendEntityTypeStats == null)
        {
            return line;
        }

        var types = reliable.SendEntityTypeStats.Keys
            .Select(type => new
            {
                type.Name,
                Sent = reliable.SendEntityTypeStats[type] + unreliable.SendEntityTypeStats[type],
                Recieved = reliable.RecievedEntityTypeStats[type] + unreliable.RecievedEntityTypeStats[type]
            })
            .Where(count => count.Sent + count.Recieved > 0)
            .Select(count => string.Format("{0} {1}/{2}", count.Name, count.Sent, count.Recieved))
            .ToArray();
        // Without any remaining type the line ends after the ping, traffic and quota part.
        return types.Length == 0 ? line : line + ", messages " + string.Join(", ", types);
    }

    /// <summary>
    /// set up connector to use local ip
    /// </summary>
    /// <param name="isLAN"></param>
    public void ISLAN(bool isLAN)
    {
        // Static setting, read by the connector on its next connect.
        FastConnector.LAN = isLAN;
    }

    /// <summary>
    /// set up connector to server or client mode
    /// </summary>
    /// <param name="isServer"></param>
    public void IsServer(bool isServer)
    {
        FastConnector.OnEditor = Application.platform.Equals(RuntimePlatform.WindowsEditor) == isServer;
    }

    /// <summary>
    /// set up connector address
    /// </summary>
    /// <param name="ip"></param>
    public void IpChange(string ip)
    {
        // Only changes the address used by the next connection attempt.
        NetworkManager.singleton.networkAddress = ip;
    }


    public void ProceedButtonAction()
    {
        // The button is hidden until the panel is shown again.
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
        // Shows 0 until a local client with a UnityClient exists.
        var latency = localClient == null || null == localClient.UnityClient ? 0 : (int) localClient.UnityClient.Latency;
        SetPingLatency(latency);
        SetTrafficStats();

        // Each frame this re-reads the local client, recounts players and rewrites the status
        // labels from IsNetworkActiv, so a missed event is corrected on the next frame.
        UpdateState();
    }

    
}
