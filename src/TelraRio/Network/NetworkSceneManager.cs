/*
 * Moves the server and its clients through a rotation of locations, each loaded as an additive
 * scene on top of the Game scene. The server advances the location in ServerLoadScene. On a
 * SlowUpdateProc driven from FixedUpdate, it resends OnSceneLoadState to every remote client whose
 * confirmed location differs from its own. Clients load the received location and confirm it with
 * the location's number, which the server stores in ConfirmList. The location and the init flag
 * are static, so they outlive scene reloads, and Reinit resets them when the Menu scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace TelraRio.Network
{
  public class NetworkSceneManager : MonoBehaviour
  {
    /// <summary>
    /// Seconds within which ClientLoadScene ignores a repeat request for the location that is
    /// already current.
    /// </summary>
    private const float TimeOut = 10;
    /// <summary>
    /// Passed with SendRateUpdate to the SlowUpdateProc created in OnNetworkActive. FixedUpdate
    /// drives that proc.
    /// </summary>
    private const float SendDeltaTime = 1;

    private static NetworkSceneManager instance;
    private static bool IsInit;
    private static DateTime lastLoadTime;
    
    /// <summary>
    /// Static, so the current location survives the Game scene reload. Reinit sets it back to None.
    /// </summary>
    private static Locations currentLocation;
    public static NetworkSceneManager Instance
    {
      get
      {
        // Unity's null check also catches a destroyed instance, which is then looked up again.
        if (!instance)
          instance = FindObjectOfType<NetworkSceneManager>();
        return instance;
      }
    }
    /// <summary>
    /// True once any location is set, or while the Game scene is active.
    /// </summary>
    public static bool IsOnNetScene {get { return currentLocation != Locations.None || SceneManager.GetActiveScene().name.Equals(Constants.Scenes.Game.ToString());}}
    public Locations FirstLocation = Locations.Location1;
    /// <summary>
    /// Maps each client to the last location number it confirmed. -1 means not yet confirmed, and
    /// only the server fills this list.
    /// </summary>
    Dictionary<ClientId, int> ConfirmList = new Dictionary<ClientId, int>();
    private Locations loadingLocation;

    public bool ServerOnlyClientLoadLocation(ClientId clientId)
    {
      // True when this client has confirmed the location the server moved to in ServerLoadScene.
      return ConfirmList.ContainsKey(clientId) && ConfirmList[clientId] == (int) nextLocationServerOnly;
    }

    public Action OnLocationLoad;

    public bool SceneIsLoaded()
    {
      // Same as currentLocation == None || isLoadedLocation. With no location set there is nothing
      // to wait for.
      return !(!currentLocation.Equals(Locations.None) && !isLoadedLocation);
    }

    public void ServerLoadScene()
    {
      if (!ClientManager.IsServer)
        return;
      // Resets every client to -1, so each one is sent the new location and must confirm it again.
      ClearConfirmList();
      nextLocationServerOnly = GetNextLocation(currentLocation);
      ShowLoadImage(nextLocationServerOnly);
      // A single-mode load unloads the old Game and location scenes. LoadLocation then adds the
      // new location on top.
      SceneManager.LoadScene(Constants.Scenes.Game.ToString());
      LoadLocation(nextLocationServerOnly);
      
    }

    [Serializable]
    public class LocationSettings
    {
      public Locations Location;
      public Sprite[] LoadingSprites;
    }
    public LocationSettings[] LocationSettingses;

    public Locations CurrentLocationOnClientOnly;
    Dictionary<Locations, LocationSettings> settingses;
    public void ClientLoadScene(Locations location)
    {
      // The first call always passes, because lastLoadTime starts at DateTime.MinValue. The server
      // resends the location until it is confirmed, and this check keeps those resends from
      // reloading the same location within 10 seconds.
      if (DateTime.Now.Subtract(lastLoadTime).TotalSeconds < TimeOut && currentLocation == location)
        return;
      CurrentLocationOnClientOnly = location;
      ShowLoadImage(location);
      SceneManager.LoadScene(Constants.Scenes.Game.ToString());
      LoadLocation(location);
      lastLoadTime = DateTime.Now;
    }

    private Locations nextLocationServerOnly;
    private bool isLoadedLocation = false;

    public void LoadLocation(Locations location)
    {
      // Cleared here. OnSceneLoaded sets it again once the additive scene named after this
      // location arrives.
      isLoadedLocation = false;
      currentLocation = location;
      StartCoroutine(LoadAsync(location));
    }

    private LocationSettings GetSetting(Locations location)
    {
      // Built once from the serialized array. Duplicate Location entries make Dictionary.Add
      // throw.
      if (settingses == null)
      {
        settingses = new Dictionary<Locations, LocationSettings>();
        foreach (LocationSettings setting in LocationSettingses)
        {
          settingses.Add(setting.Location, setting);
        }
      }
      LocationSettings result;
      // A location with no settings gives null, which ShowLoadImage treats as nothing to show.
      settingses.TryGetValue(location, out result);
      return result;
    }

    public void ShowLoadImage(Image img)
    {
      // While the round is about to restart, the client's location moves to the next one in the
      // rotation, and that location's image is shown.
      if (RoundManager.Instance.CurrentState == RoundState.AboutToRestart)
      {
        CurrentLocationOnClientOnly = GetNextLocation(CurrentLocationOnClientOnly);
      }
      ShowLoadImage(CurrentLocationOnClientOnly, img);
    }

    private void ShowLoadImage(Locations location)
    {
      ShowLoadImage(location, UIGame.Instance.WaitPanel.GetComponent<Image>());
    }

    private void ShowLoadImage(Locations location, Image img)
    {
      LocationSettings settings = GetSetting(location);
      if (settings == null)
        return;
      if (settings.LoadingSprites.Length <= 0)
        return;
      // Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
      // Length-1.
      var sprite = settings.LoadingSprites[UnityEngine.Random.Range(0, settings.LoadingSprites.Length )];
      img.sprite  = sprite;
    }
    private void ApplyLocationSettings(Locations location)
    {

      ShowLoadImage(location);
      LocationSettings settings = GetSetting(location);
      if (settings == null)
        return;
    }

    IEnumerator LoadAsync(Locations location)
    {
      ShowLoadImage(location);
      // Each location is a scene named after its enum value, added on top of Game.
      AsyncOperation loading =  SceneManager.LoadSceneAsync(location.ToString(),LoadSceneMode.Additive);
      yield return loading;
      Scene scene = SceneManager.GetSceneByName(location.ToString());
      // Made active so that objects created afterwards go into the location scene. Only then does
      // OnLocationLoad run.
      SceneManager.SetActiveScene(scene);
      ApplyLocationSettings(location);
      if (OnLocationLoad != null)
      {
        OnLocationLoad();
      }
    }
    private void FixedUpdate()
    {
      // slowUpdateProc stays null until OnNetworkActive, so nothing is sent before networking is
      // up.
      if (slowUpdateProc != null)
        slowUpdateProc.ProceedOnFixedUpdate();
    }

    private void SendRateUpdate()
    {
      ServerSendRateUpdate();
    }

    private bool needSend = false;
    void ServerSendRateUpdate()
    {
      if (!ClientManager.IsServer)
        return;
      if (!needSend)
        return;
      // With no location there is nothing to send, and needSend stays set for a later pass.
      if (currentLocation.Equals(Locations.None))
        return;
      // Raised again below for each client that is still behind, so sending repeats every pass
      // until all have confirmed. Example: a client at -1 while the server is on location 3 gets
      // the state every pass until its confirm stores 3.
      needSend = false;
      foreach (var clientId in ConfirmList.Keys)
      {
        UpdateConfirmList(clientId);
        if (ConfirmList[clientId] != (int)currentLocation)
        {
          // Sent unreliably. A lost message is covered by the resend on the next pass.
          ClientManager.Instance.SendMessageToClient<OnSceneLoadState>(clientId, generateOnSceneLoadState(), Channel.Unreliable);
          needSend = true;
        }
          
      }
    }

    void UpdateConfirmList()
    {
      foreach (var client in ClientManager.Instance.NetworkClients)
      {
        UpdateConfirmList(client);
      }
    }
    void UpdateConfirmList(ClientId client)
    {
      // The local player's client is never added, so the server does not send the location to its
      // own client.
      if (!ConfirmList.ContainsKey(client) && !(client.UnityClient.isLocalPlayer))
      {
        ConfirmList.Add(client, -1);
        needSend = true;
      }
    }

    /// <summary>
    /// ContextMenu also lets this run from the component's menu in the Editor.
    /// </summary>
    [ContextMenu("ClearConfirmList")]
    void ClearConfirmList()
    {
      ConfirmList.Clear();
      UpdateConfirmList();
      needSend = true;
    }
    private SlowUpdateProc slowUpdateProc;
    Locations GetNextLocation(Locations curLocation)
    {
      var nextLocation = curLocation;
      nextLocation++;
      // Wraps by the count of enum names. Example: with four names, value 3 becomes 4, which is
      // not below 4, so it goes back to Location1.
      if ((int)nextLocation >= Enum.GetNames(typeof(Locations)).Length)
      {
        nextLocation = Locations.Location1;
      }
      return nextLocation;
    }

    private void Awake()
    {
      Init();
    }
    private void Init()
    {
      // IsInit is static, so only the first instance to wake initialises until Reinit clears the
      // flag.
      if (IsInit)
        return;
      StopAllCoroutines();
      instance = this;
      // Removing before adding keeps a single sceneLoaded handler across repeated Init calls.
      SceneManager.sceneLoaded -= OnSceneLoaded;
      SceneManager.sceneLoaded += OnSceneLoaded;
      if (ClientManager.IsServer && !FirstLocation.Equals(Locations.None))
      {
        // Set one below FirstLocation so that GetNextLocation in the first ServerLoadScene lands
        // on FirstLocation.
        currentLocation = FirstLocation - 1;
      }
      IsInit = true;
    }

    public void ClientLoadMenuScene(bool connectionError = false)
    {
      if (!IsOnNetScene)
        return;
      Reinit();

      // Hands the error flag to UIMenu before the menu scene loads.
      UIMenu.ShowConnectionError = connectionError;

      SceneManager.LoadScene(Constants.Scenes.Menu.ToString());
    }
    private void Reinit()
    {
      currentLocation = Locations.None;
      CurrentLocationOnClientOnly = Locations.None;
      isLoadedLocation = false;
      IsInit = false;
      Init();
    }
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
      // Any Menu load resets the location state, including loads not started by this class.
      if (scene.name.Equals(Constants.Scenes.Menu.ToString()))
      {
        Reinit();
        return;
      }
      if (mode.Equals(LoadSceneMode.Additive))
      {
        // Only the additive load whose name matches the current location marks it as loaded.
        if (scene.name.Equals(currentLocation.ToString()))
          isLoadedLocation = true;
      }
      else
      {
        // A single-mode load, such as Game, waits for networking before subscribing to network
        // events.
        if (!ClientManager.IsNetworkActiv)
          ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        else
          OnNetworkActive();
      }
    }

    private void ShowLoadingImage()
    {
      UIGame.Instance.OpenWaitPanel();
      ShowLoadImage(CurrentLocationOnClientOnly);
    }
    void OnNetworkActive()
    {
      if (ClientManager.IsServer)
      {
        ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
        // The reconnect event keeps its handlers when the Game scene is reloaded each round, so
        // the handler is removed before being added.
        ClientManager.Instance.OnClientReconnectEvent -= OnClientConnect;
        ClientManager.Instance.OnClientReconnectEvent += OnClientConnect;
        ClientManager.Instance.OnClientDisconnectEvent += OnClientDisconnect;
        // Confirms for OnSceneLoadState arrive here, carrying the location number the client sent
        // back.
        ConfirmManager.Instance.SubscribeToConfirmMessage(DataEncoder.Instance.GetEncoderIdByType(typeof(OnSceneLoadState)),ReceiveOnSceneLoadStateConfirm);
        UpdateConfirmList();
      }
      else
      {
        ClientManager.Instance.SubscribeToMessageActionFromServer(ReceiveOnSceneLoadState, typeof(OnSceneLoadState),true);
        // Uses the same remove-then-add pattern as the reconnect handler, so each round restart
        // opens the panel once.
        RoundManager.Instance.RoundAboutToRestartTimeIsUpEvent -= ShowLoadingImage;
        RoundManager.Instance.RoundAboutToRestartTimeIsUpEvent += ShowLoadingImage;

      }
      // Each call replaces the previous proc.
      slowUpdateProc = new SlowUpdateProc(SendRateUpdate, SendDeltaTime);
    }

    void OnClientConnect(ClientId client)
    {
      if (!ConfirmList.ContainsKey(client))
        ConfirmList.Add(client, -1);
      // A reconnecting client is reset to -1, so it is sent the current location again.
      ConfirmList[client] = -1;
      needSend = true;
    }

    void OnClientDisconnect(ClientId client)
    {
      if (ConfirmList.ContainsKey(client))
        ConfirmList.Remove(client);
      // Raised so the next pass runs again over the remaining clients.
      needSend = true;
    }
    private OnSceneLoadState generateOnSceneLoadState()
    {
      var result = new OnSceneLoadState();
      result.Location = currentLocation;
      return result;
    }

    void ReceiveOnSceneLoadState(IEncodable stateEntity, ClientId client, bool fromServer)
    {
      var concreteState = stateEntity as OnSceneLoadState;
      if (concreteState == null)
        return;
      // None is never loaded on a client.
      if (concreteState.Location.Equals(Locations.None))
        return;

      ClientLoadScene(concreteState.Location);
      // Confirms even when ClientLoadScene skipped a repeat, so the server stops resending. The
      // location goes out as its number, which the server compares with (int)currentLocation.
      ConfirmManager.Instance.SendConfirmMessageToServer(DataEncoder.Instance.GetEncoderIdByType(typeof(OnSceneLoadState)), (ushort)concreteState.Location);
    }
    void ReceiveOnSceneLoadStateConfirm(ClientId client, ConfirmMessage confirmMessage)
    {
      // The indexer also adds a client that is missing, so a confirm from an unlisted client
      // enters the list.
      ConfirmList[client] = confirmMessage.ObjectId;
    }
  }
}
