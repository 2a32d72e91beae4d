/*
 * Connects the game first to a data server and then, on clients, to a game server. Awake resolves
 * the network mode and Start searches the data servers through FirebaseManager; OnDataServerFound
 * then picks a login path (server token, stored static token, new registration, Google Play,
 * tester or robot), and OnDataServerLogin stores the result and updates the UI. Clients reach game
 * servers through the FastConnect or DirectConnect coroutines, which re-read the known server list
 * and retry JoinToLAN up to MaxReconnectAttempts times. Servers and hosts pick a port and start
 * hosting instead. The running flags, googlePlayLoginState and the coroutine handles coordinate
 * these paths, and StatsProfile.LoginState carries the chosen login method into the next run.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;
using Assets.Network.DataServer;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Code.Common.Firebase;

using GooglePlayGames.OurUtils;
using TelraRio.Character;
using TelraRio.Character.Stats;
using TelraRio.GlobalComponent;
using UITemplate.Analytics;

namespace TelraRio.Network
{
    /// <summary>
    /// Scene component reached through Instance. Login work runs on a worker thread through
    /// ExternalThreadExecuter, and its results return through MainThreadExecuter before any UI or
    /// field is touched.
    /// </summary>
    public class ConnectManager : MonoBehaviour
    {
        #region Versions managment

        [Separator("Versions managment")]
        [SerializeField]
        public string PathToSHAFile;
        /// <summary>
        /// Used in two directions: IsClientVersionCompatible accepts a client reporting this
        /// version, and FastConnect keeps only game servers whose compatible_versions list contains
        /// it.
        /// </summary>
        [SerializeField]
        public string CurrentVersion;
        /// <summary>
        /// FindDataServer keeps only data servers whose version string equals this exactly. The
        /// debug entry is tagged with it so that it passes the same filter.
        /// </summary>
        [SerializeField]
        public string DataServerCompatibleApiVersion;

        #endregion

        #region Internal classes

        /// <summary>
        /// None is set when a data server search starts and after a failed sign-in. ProceedLogin is
        /// set while GooglePlayLogin waits, and LoginComplite after success. CheckGooglePlay does
        /// not restart a search during ProceedLogin, and WaitngPlayServicesInstal stops once
        /// LoginComplite is reached.
        /// </summary>
        public enum GooglePlayLoginState
        {
			None,
			ProceedLogin,
			LoginComplite
        }

        /// <summary>
        /// Auto is replaced in Awake by a platform choice. Server and Host both count as IsServer.
        /// IntegrationTests makes Start skip the data server, and Disconnect does nothing for Auto
        /// or IntegrationTests.
        /// </summary>
        public enum NetworkGameMode
        {
			Server,
			Client,
			Host,
			Auto,
			IntegrationTests
        }
        #endregion

        // Constants																//
        //--------------------------------------------------------------------------//

        #region Constants

        private const float WaitngPlayServicesInstalDelay = 1f;							// waiting time before repeat checking
        /// <summary>
        /// The counter is incremented before this strict comparison, so the availability poll runs
        /// at most ten checks. This class only ever increments the counter, so the limit holds for
        /// the life of the component.
        /// </summary>
        private const float WaitngPlayServicesInstalCount = 10f;						// wainting attemp before login if google service is not instaled 
        /// <summary>
        /// OnDataServerLogin calls GetReward when a login of type GooglePlay succeeds and this
        /// field is assigned.
        /// </summary>
        public GetRewardObject RewardForGooglePLayLogin;										// reward for first google play login
        /// <summary>
        /// WaitingGooglePlayLogin waits loginGooglePlayCount times this value. The first attempt
        /// waits 6 seconds and the second waits 12.
        /// </summary>
        private const float WaitForLoginGooglePlayTimeout = 6f;                         // timeout atemp login to google play
        /// <summary>
        /// Trace with no saved static login: attempt 1 waits 6 s and attempt 2 waits 12 s; attempt
        /// 3 gives 3 &gt; 2, so sign-in is reported as failed. With a saved static login, the
        /// second attempt already fails because of the count &gt; 1 rule.
        /// </summary>
        private const int WaitForLoginGooglePlayMaxCount = 2;                           // max attemp

        /// <summary>
        /// IsPlayServicesAvailable compares the installed play games package's versionCode with
        /// this value using &gt;=, so a version exactly equal to it passes.
        /// </summary>
        public const int MinPlayGamesVersion = 39070030;           // google play version (if google play version < {this} then (LoginType = Token)).
        public const long ServerLastUpdateTimeTimeout = 30000;          // game server disconnect after {this} not connect with dataserver    
        /// <summary>
        /// With the default WaitForServerTimeout of 15 s, a connect coroutine can spend about 45 s
        /// waiting, plus the time its server list requests take.
        /// </summary>
        public const int MaxReconnectAttempts = 3;                          // number of reconnection attempts
        /// <summary>
        /// BaseProfile key that FindFreeServerPort uses to remember the port it handed out last.
        /// </summary>
        private const string PlayerPrefsPort = "last-used-port";
        #endregion

        // Events																	//
        //--------------------------------------------------------------------------//

        public System.Action OnDataServerConnected;
        #region Singleton

        /// <summary>
        /// Cached by Instance. It is refilled when the reference is null or the object has been
        /// destroyed, because Unity's object bool check is false for destroyed objects.
        /// </summary>
        private static ConnectManager instance;

        /// <summary>
        /// Finds the component lazily with FindObjectOfType and returns null if none exists in the
        /// loaded scenes.
        /// </summary>
        public static ConnectManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<ConnectManager>();
                }
                return instance;
            }
        }

        #endregion

        // Properties																//
        //--------------------------------------------------------------------------//

        #region Values

        public float EmulateOutboundLostPacketFactor; // 0 to 1. 0 is no lost packet, and 1 is all lost packet

        #region DataServer

        /// <summary>
        /// FindDataServer uses the single DebugDataServerIp and DebugDataServerPort entry only in
        /// the editor or in debug builds. Release builds ignore this flag and ask Firebase.
        /// </summary>
        public bool UseDebugDataServer = false;    
        public string DebugDataServerIp;
        public int DebugDataServerPort = 0;
        public bool AutoControlledClient;
        #endregion

        #endregion

        // Fields																	//
        //--------------------------------------------------------------------------//

        #region Inspector

        [UnityEngine.HideInInspector]
        public NetworkGameMode CurrentNetworkGameModeMode;
        /// <summary>
        /// Read in Awake to set CurrentNetworkGameModeMode, and in Start to detect
        /// IntegrationTests.
        /// </summary>
        [SerializeField]
        private NetworkGameMode presetNetworkGameMode = NetworkGameMode.Auto;

        /// <summary>
        /// Can be rewritten several times: forced to GooglePlay in Awake for release mobile builds,
        /// replaced by ProceedLoginType from the stored state on mobile, and set to Token by the
        /// token branch or after a failed sign-in.
        /// </summary>
        public DataServerLoginType LoginType = DataServerLoginType.GooglePlay;

        /// <summary>
        /// Sent as the login token for Tester and Robot logins, and also passed to
        /// DataServerManager.SetMasterToken.
        /// </summary>
        [SerializeField]
        public string MasterToken;

        /// <summary>
        /// In server mode this is handed to DataServerManager.SetToken directly and no login
        /// request is sent.
        /// </summary>
        [SerializeField]
        public string ServerToken;

        /// <summary>
        /// User id for Tester logins. Robot logins send a null id instead.
        /// </summary>
        [SerializeField]
        private string serviceAccountId;

        /// <summary>
        /// Set in Awake; true when the component starts on the network scene, which makes Start
        /// call ProceedConnect at once.
        /// </summary>
        [SerializeField, HideInInspector]
        private bool fastStart;

        /// <summary>
        /// Client versions that IsClientVersionCompatible accepts in addition to CurrentVersion.
        /// </summary>
        [SerializeField]
        public List<string> CompatibleVersions = new List<string>();

        /// <summary>
        /// Seconds each connect attempt waits after JoinToLAN before checking whether the client
        /// became active.
        /// </summary>
        [SerializeField]
        public float WaitForServerTimeout = 15f;
        public string ServerTitle = string.Empty;
        #endregion


        private NetworkClient connectingClient;

        /// <summary>
        /// Filled by SetDirectServer and read when ProceedDirectConnectToServer starts the
        /// coroutine.
        /// </summary>
        private FirebaseManager.ServerInfo serverForDirectConnect;
        /// <summary>
        /// While either connect flag is set, starting the other connect coroutine throws. Each exit
        /// path clears its own flag, and StopConnectCoroutines clears them when it stops a
        /// coroutine early.
        /// </summary>
        private bool isFastConnectRunning;
        private bool isDirectConnectRunning;
        /// <summary>
        /// Set for the whole of FindDataServer. Only UpdateDataServerList consults it, answering
        /// false to a second request.
        /// </summary>
        private bool isDataServerFindRunning;

        /// <summary>
        /// Kept so that a restart can stop the previous polling or watchdog coroutine first.
        /// </summary>
        private Coroutine waitngPlayServicesInstalCoroutine;
        private Coroutine waitngGooglePlaysLoginCoroutine;

        /// <summary>
        /// Counts GooglePlayLogin attempts; OnGooglePlayAuthenticated resets it to 0.
        /// </summary>
        private int loginGooglePlayCount = 0;
        private int waitngPlayServicesInstalCount;

        private GooglePlayLoginState googlePlayLoginState = GooglePlayLoginState.None;

        /// <summary>
        /// Copied from DataServerManager.Token after a successful Token login and passed into the
        /// next LogInDataServer call.
        /// </summary>
        private string authToken;

		/// <summary>
		/// Handles used by StopConnectCoroutines to end a connect attempt early.
		/// </summary>
		private Coroutine fastConnectCoroutine;
		private Coroutine directConnectCoroutine;

		/// <summary>
		/// Seconds before CheckConnectStatusForAnalytics reports a connect attempt that is still
		/// running.
		/// </summary>
		public float AnalyticsWaitTimeout = 20f;
		private Coroutine analyticsCheckCoroutine;

		// ApplicationFocus property											//
		//--------------------------------------------------------------------------//
		private bool isFocus = true;
		
		// Properties																//
		//--------------------------------------------------------------------------//

		#region Propeties
		public bool IsServer
		{
			get
			{
				// After Awake, Auto has been resolved. From then on, only Server and Host give
				// true.
				return CurrentNetworkGameModeMode == NetworkGameMode.Server || CurrentNetworkGameModeMode == NetworkGameMode.Host ;
			}
		}

		public bool IsOnNetScene
		{
			get
			{
				return NetworkSceneManager.IsOnNetScene;
			}
		}
		#endregion

		// Methods																	//
		//--------------------------------------------------------------------------//

		#region Public methods

		public bool IsClientVersionCompatible(string bundle, string version)
		{
			// Both parts must match: the bundle id exactly, and the version equal to
			// CurrentVersion or listed in CompatibleVersions. For example, with CurrentVersion
			// "1.2" and the list ["1.1"], the version "1.1" is accepted and "1.0" is not.
			return bundle == Application.bundleIdentifier && (version == CurrentVersion || CompatibleVersions.Contains(version));
		}

		public void SetNetworkGameMode(NetworkGameMode mode)
		{
			// Changes only the preset. CurrentNetworkGameModeMode is derived from it in Awake, so
			// a later call does not change IsServer.
			presetNetworkGameMode = mode;
		}
		#endregion

		// Monobehaviour methods													//
		//--------------------------------------------------------------------------//
		
		#region Monobehaviour methods
		private void Awake()
		{
			// Runs first because IsServer and the fastStart path in Start depend on the resolved
			// mode.
			ProceedNetworkGameMode();

			if (IsOnNetScene)
			{
				fastStart = true;
			}
			else
			{
				fastStart = false;
				// Starting off the network scene records the current scene as the network scene
				// name; DirectConnect later checks whether this name is empty.
				NetworkManager.networkSceneName = SceneManager.GetActiveScene().name;

				// Release mobile builds start from GooglePlay, though ProceedLoginType can still
				// replace this with the stored login state.
				if (Application.isMobilePlatform && !Debug.isDebugBuild)
				{
					LoginType = DataServerLoginType.GooglePlay;
				}
			}
		}

		
		private void Start()
		{
            // clear google play service authorization
            if (StatsProfile.LoginState == LoginState.TryGooglePlay)
	        {
                // next instace statrs with default methods
                StatsProfile.LoginState = LoginState.NotSet;
            }
			// Integration tests skip the data server. A client started by fastStart then keeps
			// waiting in ConnectToServerFromGameScene until DataSereverConnected is set elsewhere.
			if (presetNetworkGameMode != NetworkGameMode.IntegrationTests)
			{
				ConnectToDataserver();
			}

			if (fastStart)
			{
				ProceedConnect();
			}
		}

		#endregion

		/// <summary>
		/// Refreshes the data server list only and does not log in. The callback gets true once
		/// DataServerManager holds a compatible list.
		/// </summary>
		public void UpdateDataServerList(System.Action<bool> callback = null)
		{
			if (isDataServerFindRunning)
			{
				Debug.LogError("Trying to find new dataserver multiple times");
				if (callback != null)
				{
					callback(false);
				}
				return;
			}
			StartCoroutine(FindDataServer(callback));
		}

		#region Login methohs

		/// <summary>
		/// The pending install poll is stopped first so that it cannot start a second login.
		/// </summary>
		public void TryLoginOnGooglePlay()
		{	
			if (waitngPlayServicesInstalCoroutine != null)
			{
				StopCoroutine(waitngPlayServicesInstalCoroutine);
			}

			if (!IsPlayServicesAvailable())
			{
			    ShowGooglePlayServiceMissingPanel();
            }	
			else
			{
				// ProceedLoginType maps TryGooglePlay to GooglePlay on mobile. If the app restarts
				// before login finishes, Start turns this state back into NotSet.
				StatsProfile.LoginState = LoginState.TryGooglePlay;
				// wee need one more step if google play service is not insatll on phone (verification inside)
				// so we try to login before take login type
				ConnectToDataserver();
			}
		}

        /// <summary>
        /// Shared entry for Start, TryLoginOnGooglePlay, CheckGooglePlay and the sign-in failure
        /// fallback. The connected flag is cleared first, so waiters such as
        /// ConnectToServerFromGameScene block until the new login succeeds.
        /// </summary>
        public void ConnectToDataserver() 
		{	
			DataServerManager.DataSereverConnected = false;

			googlePlayLoginState = GooglePlayLoginState.None;

			if (!IsOnNetScene)
			{	
				UIMenu.Instance.ShowDefault();
				UIMenu.Instance.ShowWaitPanel();
			}
			StartCoroutine(FindDataServer(OnDataServerFound)); 
		}

		/// <summary>
		/// Runs on the main thread through MainThreadExecuter. Marking the data server connected
		/// releases ConnectToServerFromGameScene, and the OnDataServerConnected event fires right
		/// after.
		/// </summary>
		public void OnDataServerLogin(LoginResponse response)
		{	
			if(response.IsOk)
			{
				// Persists the method that worked. Tester and Robot are stored as NotSet, which
				// becomes Token on the next mobile launch.
				UpdateLoginState(LoginType);

				DataServerManager.DataSereverConnected = true;

				if(OnDataServerConnected != null)
				{
					OnDataServerConnected();
				}
				
				if (!IsOnNetScene)
				{
					UIMenu.Instance.ShowFirstPanel();
				}

				// give rewards fo google play registration
				if (LoginType == DataServerLoginType.GooglePlay && RewardForGooglePLayLogin != null)
				{
					RewardForGooglePLayLogin.GetReward();
				}

				if (LoginType == DataServerLoginType.Token)
				{
					// The data server token from this login is kept so that the next
					// LogInDataServer call can pass it along.
					authToken = DataServerManager.Token;
				}

                Debug.Log("##### Data Serever Connect: success");
			}
			else
			{
				Debug.Log("##### Data Serever Connect: fail. " + response.GetErrorMessage());
				
				if (!IsOnNetScene)
				{
					UIMenu.Instance.ShowDataServerConnectErrorPanel();
				}
			}

			// Sent for both outcomes, with "True" or "False" as the value.
			BaseAnalyticsManager.Instance.SendEvent("ds", "Login", response.IsOk.ToString());
		}

		/// <summary>
		/// Stores the handle so that TryLoginOnGooglePlay and CheckGooglePlay can stop the poll.
		/// </summary>
		public void StartWaitngPlayServicesInstalCoroutine()
		{	
			waitngPlayServicesInstalCoroutine = StartCoroutine(WaitngPlayServicesInstal());
		}

		#endregion

		#region Register methohs

		/// <summary>
		/// The request runs on a worker thread, and the response is moved back to the main thread
		/// because OnNewPlayerRegistred touches the UI and Unity objects.
		/// </summary>
		private void RegisterNewPlayer()
		{	
			ExternalThreadExecuter.Instance.Run(() => 
			{	
				DataServerManager.RegisterPlayer((PlayerRegisterResponse response) => 
				{	
					MainThreadExecuter.Instance.Run(() => 
					{
						OnNewPlayerRegistred(response);
					});
				});
			});
		}

		/// <summary>
		/// A failed response, or one missing the static token or the string id, shows the error
		/// panel and stops without saving anything.
		/// </summary>
		private void OnNewPlayerRegistred(PlayerRegisterResponse response)
		{
			BaseAnalyticsManager.Instance.SendEvent("ds", "StatcLogin", response.IsOk ? "RegstrSucc" : "RegstrFail");

			if (!response.IsOk)
			{
				UIMenu.Instance.ShowDataServerConnectErrorPanel();
				return;
			}

			if (string.IsNullOrEmpty(response.data.staticToken))
			{
				UIMenu.Instance.ShowDataServerConnectErrorPanel();
				Debug.LogError("OnNewPlayerRegistred: static token is null");
				return;
			}

			if (string.IsNullOrEmpty(response.data.stringId))
			{
				UIMenu.Instance.ShowDataServerConnectErrorPanel();
				Debug.LogError("OnNewPlayerRegistred: stringId is null");
				return;
			}

			// Saving the credentials makes StatsProfile.StaticLogin non-default, so the next
			// OnDataServerFound logs in with them instead of registering again.
			StatsProfile.StaticLogin = new StatsProfile.StaticLoginInfo
			{
				PlayerName = PlayerAccountInfoManager.SetRandomName(),
				Token = response.data.staticToken,
				UserId = response.data.stringId
			};

			DataServerManager.SetPlayerId(response.data.stringId);
			// The first login after registration passes the new string id. Later token logins from
			// OnDataServerFound pass null.
			PerformLoginToDataServer(response.data.stringId, response.data.staticToken);
		}

		#endregion

		// DataServer																//
		//--------------------------------------------------------------------------//
		#region Dataserver

		private bool ShouldLoginByToken()
		{
			// && binds tighter than ||, so this reads !IsServer && ((no services && GooglePlay) ||
			// Token). For example, a client with GooglePlay on a phone without services gives
			// true, while a server with Token gives false.
			return !IsServer && (!IsPlayServicesAvailable() && LoginType == DataServerLoginType.GooglePlay || LoginType == DataServerLoginType.Token); // hackFix: need or try to login via token on old phones
		}

		/// <summary>
		/// Callback of the FindDataServer run started by ConnectToDataserver. It chooses among the
		/// token login, the server setup and the sign-in login.
		/// </summary>
		private void OnDataServerFound(bool sucsess)
		{
			BaseAnalyticsManager.Instance.SendEvent("ds", "DataServer", sucsess ? "Found " : "NotFound");
			
			if (!sucsess)
			{
				if (!IsOnNetScene)
				{
					 UIMenu.Instance.ShowDataServerConnectErrorPanel();
                }	
				
				return;
			}

			// On mobile the stored login state replaces LoginType; on other platforms the
			// inspector value stays.
			ProceedLoginType(ref LoginType);

			if (ShouldLoginByToken())
			{
				// Forced to Token so that PerformLoginToDataServer sends Token and
				// UpdateLoginState stores StaticToken.
				LoginType = DataServerLoginType.Token;
				
				StatsProfile.StaticLoginInfo info = StatsProfile.StaticLogin;
				
				// IsDefault means no static credentials were saved, so a new player is registered
				// first and login continues in OnNewPlayerRegistred.
				if (info.IsDefault)
				{	
					RegisterNewPlayer();
					return;
				}

				DataServerManager.SetPlayerId(info.UserId);
                // A saved Google Play name takes precedence over the generated name kept with the
                // static login.
                string googlePlayName = StatsProfile.GooglePlayName;
                if (string.IsNullOrEmpty(googlePlayName)) PlayerAccountInfoManager.SetName(info.PlayerName);
                else PlayerAccountInfoManager.SetName(googlePlayName);

                // The user id is null here; DataServerManager.SetPlayerId above already holds the
                // saved id.
                PerformLoginToDataServer(null, info.Token);
			}
			else if (IsServer)
			{
				// A server skips the login request entirely: it installs ServerToken and marks the
				// data server connected right away.
				DataServerManager.SetToken(ServerToken);
				DataServerManager.DataSereverConnected = true;
				// Players who registered before the data server was found wait in its cache.
				DataServerManager.RestartCachedTasks();
				if (OnDataServerConnected != null)
					OnDataServerConnected();
			}
			else
			{
				// Token never reaches this switch, because a client with Token has already taken
				// the first branch.
				switch (LoginType)
				{	
					case DataServerLoginType.GooglePlay:
					{	
						GooglePlayLogin();
						
						break;
					}
					
					case DataServerLoginType.Tester:
					case DataServerLoginType.Robot:
					{
						// Tester and Robot also go through GooglePlayLogin, which reports success
						// immediately for non-GooglePlay types, so no platform sign-in happens.
						DataServerManager.SetServiceAccountId(serviceAccountId);
						DataServerManager.SetMasterToken(MasterToken);
						GooglePlayLogin();
						
						break;
					}
				}
			}
		}


		#endregion

		// Google LogIn																//
		//--------------------------------------------------------------------------//

		#region Google LogIn

		// if try laugh on phone wit gree play service
		// but we not use wait engin
		private void OnApplicationFocus(bool hasFocus)
		{	
			// Records focus for the polling coroutines, which pause while the app is in the
			// background, and re-checks the services when focus changes.
			isFocus = hasFocus;
			StartCoroutine(CheckGooglePlay(hasFocus));
		}
		
		/// <summary>
		/// After two end-of-frame waits, a regained focus with no data server connection restarts
		/// the connection once the services are present.
		/// </summary>
		private IEnumerator CheckGooglePlay(bool aplicationHasFocus)
		{	
			yield return new WaitForEndOfFrame();
			yield return new WaitForEndOfFrame();		
			
			if (!aplicationHasFocus)
			{
				yield break;
			}

			if (DataServerManager.DataSereverConnected)
			{
				yield break;
			}

			// Skipped while a sign-in is in progress, so a focus change during sign-in does not
			// start a second search.
			if (IsPlayServicesAvailable() && googlePlayLoginState != GooglePlayLoginState.ProceedLogin)
			{
				if (waitngPlayServicesInstalCoroutine != null)
				{
					StopCoroutine(waitngPlayServicesInstalCoroutine);
				}

				ConnectToDataserver();
			}
		}

		/// <summary>
		/// Availability poll: wait one second, keep waiting while unfocused, count the check, then
		/// log in if the services appeared or start another pass. It stops after the tenth check or
		/// once sign-in completed.
		/// </summary>
		private IEnumerator WaitngPlayServicesInstal()
		{	
			yield return new WaitForSeconds(WaitngPlayServicesInstalDelay);

			while (!isFocus) 
			{
				yield return new WaitForSeconds(WaitngPlayServicesInstalDelay);
			}

			waitngPlayServicesInstalCount++;
			
			if (waitngPlayServicesInstalCount > WaitngPlayServicesInstalCount || googlePlayLoginState == GooglePlayLoginState.LoginComplite)
			{
				yield break;
			}

			if (IsPlayServicesAvailable())
			{	
				TryLoginOnGooglePlay();
			}
			else
			{	
				// Each pass starts a fresh coroutine and stores its handle, so a StopCoroutine
				// call always hits the newest pass.
				waitngPlayServicesInstalCoroutine = StartCoroutine(WaitngPlayServicesInstal());
			}
		}

		/// <summary>
		/// Watchdog started by GooglePlayLogin. If no sign-in result arrives before the wait ends,
		/// it retries GooglePlayLogin, and past the attempt limit it reports failure.
		/// </summary>
		private IEnumerator WaitingGooglePlayLogin()
		{	
			StatsProfile.StaticLoginInfo info = StatsProfile.StaticLogin;
			
			// Parsed as (saved static login && count > 1) || count > 2. With a saved static login,
			// only one retry is allowed before falling back.
			if (!info.IsDefault && loginGooglePlayCount > 1 || loginGooglePlayCount > WaitForLoginGooglePlayMaxCount)
			{
				if (info.IsDefault)
				{
					BaseAnalyticsManager.Instance.SendEvent("gs", "GoogleServ", "LgInTmeOut");
				}

				OnGooglePlayAuthenticated(false);
				yield break;
			}

			// Attempt 1 waits 6 s and attempt 2 waits 12 s.
			yield return new WaitForSeconds(loginGooglePlayCount * WaitForLoginGooglePlayTimeout);
			
			while (!isFocus) 
			{
				yield return new WaitForSeconds(WaitngPlayServicesInstalDelay);
			}

            // GooglePlayLogin increments the count and replaces this coroutine with a new
            // watchdog.
            GooglePlayLogin();
		}

		/// <summary>
		/// Reached from the platform callback, directly from GooglePlayLogin, or from the watchdog.
		/// Stopping the watchdog first keeps a late timeout from overriding a result.
		/// </summary>
		private void OnGooglePlayAuthenticated(bool success)
		{
			if (waitngGooglePlaysLoginCoroutine != null)
			{
				StopCoroutine(waitngGooglePlaysLoginCoroutine);
			}

			googlePlayLoginState = success ? GooglePlayLoginState.LoginComplite : GooglePlayLoginState.None;
			
			loginGooglePlayCount = 0;

			BaseAnalyticsManager.Instance.SendEvent("gs", "GoogleServ", "LogIn" + success);

			if (!success)
			{
                Debug.Log("GooglePlayAuthenticated: fail");

                // fallback to token; the stored state is set too, so the reconnect's
                // ProceedLoginType keeps the token on mobile
                LoginType = DataServerLoginType.Token;
                StatsProfile.LoginState = LoginState.StaticToken;
                // The full search runs again; with Token set, ShouldLoginByToken sends the stored
                // static token or registers a new player.
                ConnectToDataserver();
                return;
			}

			// Credentials depend on the login type, and any type not listed logs in with a null
			// token and id.
			string token = null;
			string id = null;
			
			switch (LoginType)
			{
				case DataServerLoginType.GooglePlay:
					id = Social.localUser.id;
					// The ID token is available because GooglePlayLogin builds its configuration
					// with RequestIdToken.
					token = GooglePlayGames.PlayGamesPlatform.Instance.GetIdToken();
					StatsProfile.GooglePlayName = Social.localUser.userName;
					PlayerAccountInfoManager.SetName(Social.localUser.userName);
					break;
				
				case DataServerLoginType.Tester:
					token = MasterToken;
					id = serviceAccountId;
					break;

				case DataServerLoginType.Robot:
					token = MasterToken;
					// With a null id the player id becomes just "Robot-".
					id = null;
					break;
				
				default:
					token = null;
					id = null;
					break;
			}
			
			Debug.Log("GooglePlayAuthenticated: success. User: " + LoginType + "-" + id);
			// For example, Tester with serviceAccountId "svc1" gives the player id "Tester-svc1".
			DataServerManager.SetPlayerId(LoginType + "-" + id);


			if (LoginType == DataServerLoginType.GooglePlay) 
			{	
				// For Google Play the id only forms the player id; the login itself sends just the
				// ID token.
				id = null;
			}
			
			PerformLoginToDataServer(id, token);
		}

		private void PerformLoginToDataServer(string dsUserId, string token)
		{
			// LoginType, like authToken, is read when the worker runs, not when this method is
			// called.
			ExternalThreadExecuter.Instance.Run(() => 
			{
				// authToken is read inside the worker thread, so the login uses whatever token is
				// present when the thread runs. It holds the data server token from the last
				// successful Token login.
				// The timeout argument is 10 000, ten seconds if it is in milliseconds.
				DataServerManager.LogInDataServer(
					token, LoginType, dsUserId, 1000 * 10, authToken, 
					(LoginResponse response) =>
					{
						MainThreadExecuter.Instance.Run(() => 
						{
							OnDataServerLogin(response);
						});
					}
				);
			});
			
			// Sent at once on the main thread, before any response, so it records the type that
			// was attempted.
			BaseAnalyticsManager.Instance.SendEvent("ds", "LoginType", LoginType.ToString());
		}

		/// <summary>
		/// Asks Android's PackageManager through JNI for the play games package and compares its
		/// versionCode. This returns false on unsupported platforms or when the lookup throws.
		/// </summary>
		public bool IsPlayServicesAvailable()
		{
			if (!PlatformUtils.Supported)
			{
				return false;
			}

			AndroidJavaClass playerClas = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject activity = playerClas.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");

			int version = 0;
			
			try
			{
				version = packageManager.Call<AndroidJavaObject>("getPackageInfo", "com.google.android.play.games", 0).Get<int>("versionCode");
			}
			catch (System.Exception)
			{
				// getPackageInfo throws when the package is not installed, and that case counts as
				// unavailable.
				return false;
			}

			Debug.LogFormat("##### IsPlayServicesAvailable version: {0}", version);

			return version >= MinPlayGamesVersion;
		}
		#endregion

		// Server version management 												//
		//--------------------------------------------------------------------------//
		#region Server versions

		private void ShowGooglePlayServiceMissingPanel()
		{
			// On the network scene no menu UI is shown, so the panel is skipped there.
			if (IsOnNetScene)
			{
				return;
			}

			UIMenu.Instance.ShowGooglePlayServiceMissingPanel();
		}

		/// <summary>
		/// The state, the counter and the watchdog are set before any result can arrive. This
		/// matters because the immediate success path below calls OnGooglePlayAuthenticated, which
		/// stops the watchdog and resets the counter.
		/// </summary>
		private void GooglePlayLogin()
		{	
			if (!IsOnNetScene)
			{
				UIMenu.Instance.ShowDefault();
				UIMenu.Instance.ShowWaitPanel();
			}

			googlePlayLoginState = GooglePlayLoginState.ProceedLogin;
			
			loginGooglePlayCount++;
			
			if (waitngGooglePlaysLoginCoroutine != null)
			{
				StopCoroutine(waitngGooglePlaysLoginCoroutine);
			}
			
			waitngGooglePlaysLoginCoroutine = StartCoroutine(WaitingGooglePlayLogin());

			// The editor and the Tester or Robot types count as signed in without a platform call.
			if (Application.isEditor || LoginType != DataServerLoginType.GooglePlay)
			{
				OnGooglePlayAuthenticated(true);
				return;
			}

			if (!IsPlayServicesAvailable())
			{
				BaseAnalyticsManager.Instance.SendEvent("gs", "GoogleServ", "NotFound");
                // Missing services lead to the token fallback in OnGooglePlayAuthenticated.
                OnGooglePlayAuthenticated(false);
				return;
			}

			GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder configBuilder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();

			var config = configBuilder.RequestIdToken().Build();

			// The platform is initialized with the configuration and activated before
			// Authenticate, whose result goes to OnGooglePlayAuthenticated.
			GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
			
			GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = Debug.isDebugBuild;
			GooglePlayGames.PlayGamesPlatform.Activate();
			
			Social.localUser.Authenticate(OnGooglePlayAuthenticated);
		}

		/// <summary>
		/// Fills DataServerManager with usable data servers and reports through the callback. Every
		/// exit clears isDataServerFindRunning and calls the callback exactly once when one is
		/// given.
		/// </summary>
		private IEnumerator FindDataServer(System.Action<bool> callback)
		{
			Debug.Log("FindDataServer");
			isDataServerFindRunning = true;


			if (UseDebugDataServer)
			{
				// Release builds ignore UseDebugDataServer and fall through to the Firebase
				// lookup.
				if (Application.isEditor || Debug.isDebugBuild)
				{
					var dsList = new List<FirebaseManager.DataServerInfo>();
					dsList.Add(new FirebaseManager.DataServerInfo { ip = DebugDataServerIp, port = DebugDataServerPort, version = DataServerCompatibleApiVersion });
					DataServerManager.SetDSList(dsList);

					isDataServerFindRunning = false;
					if (callback != null)
					{
						callback(true);
					}
					yield break;
				}
			}
			
			var request = FirebaseManager.Instance.UpdateDataServers();
			// The request is yielded as a coroutine, and its Result is read only after it
			// finishes.
			yield return request;
			

			var info = request.Result;
			var infoList = info.result;
			var requestResult = request.Result.resultInfo;
			
			// A failed request or a missing list reports false without showing a panel.
			if (requestResult != FirebaseManager.RequestResult.Ok || infoList == null)
			{
				Debug.Log("FindDataServer error: " + requestResult);
				isDataServerFindRunning = false;
				if (callback != null)
				{
					callback(false);
				}
				yield break;
			}
			
			int serversOnlineCount = infoList.Count();
			// Compatibility is an exact string match with DataServerCompatibleApiVersion.
			int compatibleServersOnlineCount = infoList.Count(item => item.version == DataServerCompatibleApiVersion);

			Debug.Log("FindDataServer. Total count: " + serversOnlineCount + ". Compatible count: " + compatibleServersOnlineCount);
			// An empty list shows the error panel off the network scene and reports false.
			if (serversOnlineCount <= 0)
			{
				if (!IsOnNetScene)
				{
					UIMenu.Instance.ShowDataServerConnectErrorPanel();
				}
				if (callback != null)
				{
					callback(false);
				}

				isDataServerFindRunning = false;
				yield break;
			}

			// When servers exist but none matches DataServerCompatibleApiVersion, the callback
			// reports failure and the old-version panel is shown over its error panel.
			if (serversOnlineCount > 0 && compatibleServersOnlineCount <= 0)
			{
				if (callback != null)
				{
					callback(false);
				}
				if (!IsOnNetScene)
				{
					UIMenu.Instance.ShowOldVersionPanel();
				}
				
				isDataServerFindRunning = false;
				yield break;
			}
			
			// Compatible servers are sorted by ascending load, so loads 40 and 10 put the 10
			// first; OrderBy is stable for equal loads.
			var serverList = infoList
												.Where(item => item.version == DataServerCompatibleApiVersion)
												.OrderBy(item => item.load)
												.ToList();

			DataServerManager.SetDSList(serverList);
			
			isDataServerFindRunning = false;
			if (callback != null)
			{
				callback(true);
			}
		}
		
		/// <summary>
		/// Must be set before ProceedDirectConnectToServer, because DirectConnect matches the
		/// refreshed list by this server's id.
		/// </summary>
		public void SetDirectServer(FirebaseManager.ServerInfo selectedServer)
		{
			serverForDirectConnect = selectedServer;
		}
		#endregion

		// Connect Managment														//
		//--------------------------------------------------------------------------//
		#region ConnectionManagment

		public void Disconnect()
		{
			// Stops whatever the resolved mode started; Auto and IntegrationTests fall through
			// without action.
			switch (CurrentNetworkGameModeMode)
			{
				case NetworkGameMode.Client:
					NetworkManager.singleton.StopClient();
					break;

				case NetworkGameMode.Server:
					StopLANServer();
					break;

				case NetworkGameMode.Host:
					NetworkManager.singleton.StopHost();
					break;
			}
		}

		/*
 		* Find free port for the server
		* Port saved in player prefs
		* If for some reason, port is not available, NetworkServer.Listen fail
		*/
		private int FindFreeServerPort()
		{
			// With PortMin 7000 and PortMax 7002: a stored 7000 gives 7001, a stored 7002 gives
			// 7003 and wraps to 7000, and an out-of-range or missing value gives 7000.
			CustomNetworkManager networkManager = FindObjectOfType<CustomNetworkManager>();
			int port;

			try
			{
				port = BaseProfile.GetValue<int>(PlayerPrefsPort);
				if (networkManager.PortMin > port || port > networkManager.PortMax)
				{
					port = networkManager.PortMin;
				}
				else
				{
					port++;
				}
			}
			catch (BaseProfile.NullValueStoredExeption)
			{
				port = networkManager.PortMin;
			}
			
			if (port > networkManager.PortMax)
			{
				port = networkManager.PortMin;
			}
			
			// Stored before the listen attempt, so the next call moves on even if this port fails.
			BaseProfile.StoreValue(port, PlayerPrefsPort);
			
			networkManager.networkPort = port;
			Debug.LogFormat("Take port {0}", port);
			return port;
		}

		/// <summary>
		/// A client waits for the data server before joining; a server or host tries ports until
		/// StartHost succeeds.
		/// </summary>
		public void ProceedConnect()
		{
			switch(CurrentNetworkGameModeMode)
			{
				case NetworkGameMode.Client:
					StartCoroutine(ConnectToServerFromGameScene());
					break;
				
				case NetworkGameMode.Server:
				case NetworkGameMode.Host:
					// If the host fails to start, the next port is taken; each FindFreeServerPort
					// call stores the port, so the attempts walk once through PortMin..PortMax and wrap.
					var manager = (CustomNetworkManager)NetworkManager.singleton;
					// If StartHost fails on every port, the loop ends without a host running.
					for (int attempt = manager.PortMin; attempt <= manager.PortMax; attempt++)
					{
						if (CreateLanHost(FindFreeServerPort()))
							break;
					}
					break;
			}
		}

		/// <summary>
		/// Joins the address and port already set on the NetworkManager once the data server login
		/// has succeeded.
		/// </summary>
		private IEnumerator ConnectToServerFromGameScene()
		{	
			yield return new WaitUntil(() => DataServerManager.DataSereverConnected);

			JoinToLAN(NetworkManager.singleton.networkAddress, NetworkManager.singleton.networkPort);
		}

		/// <summary>
		/// The analytics watchdog runs alongside the connect loop; both handles are kept so
		/// StopConnectCoroutines can end them.
		/// </summary>
		public void ProceedFastConnectToServer()
		{
			fastConnectCoroutine = StartCoroutine(FastConnect());			
			analyticsCheckCoroutine = StartCoroutine(CheckConnectStatusForAnalytics());
		}

		public void ProceedDirectConnectToServer()
		{
			directConnectCoroutine = StartCoroutine(DirectConnect(serverForDirectConnect));			
			analyticsCheckCoroutine = StartCoroutine(CheckConnectStatusForAnalytics());
		}

		#region Internet ConnectManagment
		public void CreateInternetMatch(string matchName, string password, NetworkMatch.DataResponseDelegate<MatchInfo> onInternetMatchCreate)
		{
			if (NetworkManager.singleton.isNetworkActive)
			{
				return;
			}
			
			NetworkManager.singleton.StartMatchMaker();
			// UNET CreateMatch arguments: a match size of 9, an advertised match, the password,
			// empty client addresses, and 0 for the Elo score and the request domain.
			NetworkManager.singleton.matchMaker.CreateMatch(matchName, 9, true, password, string.Empty, string.Empty, 0, 0, onInternetMatchCreate);
		}

		public void FindInternetMatch(string matchName, NetworkMatch.DataResponseDelegate<List<MatchInfoSnapshot>> onInternetMatchList)
		{
			NetworkManager.singleton.StartMatchMaker();
			// Requests the first page, with up to 20 matches filtered by name and with private
			// matches included.
			NetworkManager.singleton.matchMaker.ListMatches(0, 20, matchName, false, 0, 0, onInternetMatchList);
		}
			
		public void JoinInternetMatch(MatchInfoSnapshot match, NetworkMatch.DataResponseDelegate<MatchInfo> onJoinInternetMatch, string password = "")
		{
			// Ignored while the network is active, as in CreateInternetMatch.
			if (NetworkManager.singleton.isNetworkActive)
			{
				return;
			}
			
			NetworkManager.singleton.StartMatchMaker();
			NetworkManager.singleton.matchMaker.JoinMatch(match.networkId, password, string.Empty, string.Empty, 0, 0, onJoinInternetMatch);
		}

		public void DestroyMatch(MatchInfo match, NetworkMatch.BasicResponseDelegate onDestroyMatch, string password = "")
		{
			// Destroys the match by its network id in request domain 0; the matchmaker must
			// already be started.
			NetworkManager.singleton.matchMaker.DestroyMatch(match.networkId, 0, onDestroyMatch);
		}
		#endregion

		#region LAN ConnectManagment
		/// <summary>
		/// Stops the matchmaker so that StartHost runs as a plain LAN host; a null client from
		/// StartHost means the port could not be used.
		/// </summary>
		public bool CreateLanHost(int port)
		{	
			NetworkManager.singleton.StopMatchMaker();
			
			NetworkManager.singleton.networkPort = port;

			if (NetworkManager.singleton.StartHost() == null)
			{	
				return false;
			}

            // this is bad fix for race condition,
            // but at this point there is no obvious way of configuring server
            // before it starts receiving connections
			Invoke("LoadNetworkScene", 0.5f);

			return true;
		}

		private void LoadNetworkScene()
		{	
			NetworkSceneManager.Instance.ServerLoadScene();
		}

		public void JoinToLAN(string address, int port)
		{
			NetworkManager.singleton.StopMatchMaker();
			
			NetworkManager.singleton.networkAddress = address;
			NetworkManager.singleton.networkPort = port;

			// The result is not checked here; the connect coroutines later test
			// ClientManager.IsNetworkActiv.
			connectingClient = NetworkManager.singleton.StartClient();
		}
		
		/// <summary>
		/// Tears down the client by hand: marks the network inactive, disconnects and shuts down
		/// the client, stops the matchmaker, and destroys client-side objects. Each connect attempt
		/// starts from this state.
		/// </summary>
		private void StopClient()
		{	
			NetworkManager.singleton.OnStopClient();
			
			NetworkManager.singleton.isNetworkActive = false;

			if (NetworkManager.singleton.client != null)
			{
				NetworkManager.singleton.client.Disconnect();
				NetworkManager.singleton.client.Shutdown();
				NetworkManager.singleton.client = null;
			}
			
			NetworkManager.singleton.StopMatchMaker();
			ClientScene.DestroyAllClientObjects();
		}
		#endregion

		#region Search server coroutines
		/// <summary>
		/// Each pass stops if the previous join already worked. Otherwise it resets the client,
		/// refreshes the known servers, and joins the chosen server if it is listed and not full,
		/// then waits WaitForServerTimeout.
		/// </summary>
		private IEnumerator DirectConnect(FirebaseManager.ServerInfo targetServer)
		{	

			if (isDirectConnectRunning || isFastConnectRunning)
			{
				// Throwing ends this coroutine before it sets its own flag, so the running connect
				// keeps its state.
				throw new System.Exception(string.Format("Trying to direct connect, while {0} connect is running",
					!isDirectConnectRunning ? "fast" : "direct"));
			}

			isDirectConnectRunning = true;

			for (int reconnectingCounter = 0; reconnectingCounter < MaxReconnectAttempts; reconnectingCounter++)
			{
				if (ClientManager.IsNetworkActiv)
				{
					isDirectConnectRunning = false;
					yield break;
				}
				StopClient();

				var serverListRequest = FirebaseManager.Instance.UpdateKnownServers();
				yield return serverListRequest;

				var info = serverListRequest.Result;
				switch (info.resultInfo)
				{
					case FirebaseManager.RequestResult.InternetError:
						StopClient();
						UIMenu.Instance.ShowNoInternetPanel();
						isDirectConnectRunning = false;
						yield break;

					case FirebaseManager.RequestResult.JsonParseError:
						StopClient();
						UIMenu.Instance.ShowNoInternetPanel();
						isDirectConnectRunning = false;
						yield break;
				}

				var infoList = serverListRequest.Result.result;
				
				// The refreshed entry is used only to check presence and fullness; the join below
				// uses the address and port from targetServer.
				var serverInfo = infoList.FirstOrDefault(server => server.id == targetServer?.id);
				if (serverInfo == null || serverInfo.IsFull)
				{	
					StopClient();
					isDirectConnectRunning = false;
					UIMenu.Instance.ShowServerIsFullPanel();
					yield break;
				}

				JoinToLAN(targetServer.ip, targetServer.port);
				yield return new WaitForSeconds(WaitForServerTimeout);
			}

			// One final check after the last wait, since that join may have succeeded.
			if (ClientManager.IsNetworkActiv)
			{
				isDirectConnectRunning = false;
				yield break;
			}

			StopClient();
			isDirectConnectRunning = false;

			// An empty network scene name leads to the net-scene check, and failing that, the menu
			// panel.
			if (NetworkManager.networkSceneName != string.Empty)
			{
				NetworkManager.singleton.StopClient();
			}
			else if (NetworkSceneManager.IsOnNetScene)
			{
				NetworkManager.singleton.StopClient();
				NetworkSceneManager.Instance.ClientLoadMenuScene(true);
			}
			else
			{
				UIMenu.Instance.ShowServerIsFullPanel();
			}
			
		}
		
		/// <summary>
		/// Each pass resets the client, refreshes the known servers, and joins the first compatible
		/// one after sorting, then waits WaitForServerTimeout and checks again.
		/// </summary>
		private IEnumerator FastConnect()
		{	
			if (isDirectConnectRunning || isFastConnectRunning)
			{
				throw new System.Exception(string.Format("Trying to fast connect, while {0} connect is running", 
					!isDirectConnectRunning ? "fast" : "direct"));
			}

			isFastConnectRunning = true;

			for (int reconnectingCounter = 0; reconnectingCounter < MaxReconnectAttempts; reconnectingCounter++)
			{
				if (ClientManager.IsNetworkActiv)
				{
					isFastConnectRunning = false;
					yield break;
				}

				StopClient();
				var serverListRequest = FirebaseManager.Instance.UpdateKnownServers();
				yield return serverListRequest;
				
				var info = serverListRequest.Result;
				var infoList = info.result;
				var requestResult = serverListRequest.Result.resultInfo;

				switch (requestResult)
				{
					case FirebaseManager.RequestResult.InternetError:
						StopClient();
						UIMenu.Instance.ShowNoInternetPanel();
						isFastConnectRunning = false;
						yield break;
					case FirebaseManager.RequestResult.JsonParseError:
						StopClient();
						UIMenu.Instance.ShowNoInternetPanel();
						isFastConnectRunning = false;
						yield break;
				}

				var hasRunningServers = infoList.Count > 0;

				// A server is compatible when its compatible_versions list contains this client's
				// CurrentVersion.
				var compatibleServers = infoList
					.Where(server => server.compatible_versions.Contains(CurrentVersion))
					.ToList();

				var hasRunningCompatibleServers = compatibleServers.Any();

				if (!hasRunningServers)
				{
					UIMenu.Instance.ShowServerNotFoundPanel();
					StopClient();
					isFastConnectRunning = false;
					yield break;
				}

				if (hasRunningServers && !hasRunningCompatibleServers)
				{
					UIMenu.Instance.ShowOldVersionPanel();
					StopClient();
					isFastConnectRunning = false;
					yield break;
				}

				// Uses the server info type's own ordering to choose the best server.
				compatibleServers.Sort();
				
				var bestServer = compatibleServers.FirstOrDefault();
				if (bestServer == null)
				{	
					UIMenu.Instance.ShowServerNotFoundPanel();
					StopClient();
					isFastConnectRunning = false;
					yield break;
				}

				JoinToLAN(bestServer.ip, bestServer.port);
				yield return new WaitForSeconds(WaitForServerTimeout);
			}
			
			// Once the attempts are used up, a client on the network scene returns to the menu
			// scene, and any other client sees the all-servers-full panel.
			isFastConnectRunning = false;

			if (NetworkSceneManager.IsOnNetScene)
			{
				NetworkManager.singleton.StopClient();
				NetworkSceneManager.Instance.ClientLoadMenuScene(true);
			}
			else
			{
				StopClient();
				UIMenu.Instance.ShowAllServersAreFullPanel();
			}        
		}

		/// <summary>
		/// After AnalyticsWaitTimeout, a connect that is still running and not yet active is
		/// reported as failed.
		/// </summary>
		private IEnumerator CheckConnectStatusForAnalytics()
		{	
			yield return new WaitForSeconds(AnalyticsWaitTimeout);

			// Parsed as active || (!direct && !fast). The event names fast connect when both flags
			// happen to be set.
			if (ClientManager.IsNetworkActiv || !isDirectConnectRunning && !isFastConnectRunning)
			{
				yield break;
			}

			AnalyticsEventHelper.SendAnalyticsEvent(isFastConnectRunning ? AnalyticsEventType.MapFailedFastconnect : AnalyticsEventType.MapFailedDirectconnect);
		}

        #endregion
        #endregion

        #region On Connect

        /// <summary>
        /// A stopped coroutine never runs its own flag reset, so the flags are cleared here
        /// together with the handles.
        /// </summary>
        private void StopConnectCoroutines()
        {	
			if (fastConnectCoroutine != null)
			{
				StopCoroutine(fastConnectCoroutine);
				fastConnectCoroutine = null;
				isFastConnectRunning = false;
			}
			
			if (directConnectCoroutine != null)
			{
				StopCoroutine(directConnectCoroutine);
				directConnectCoroutine = null;
				isDirectConnectRunning = false;
			}

			if (analyticsCheckCoroutine != null)
			{
				StopCoroutine(analyticsCheckCoroutine);
				analyticsCheckCoroutine = null;
			}
		}

		/// <summary>
		/// Ends the connect loops and the analytics check, then stops the client through the
		/// NetworkManager.
		/// </summary>
		public void Cancel()
		{
			StopConnectCoroutines();
			NetworkManager.singleton.StopClient();
		}

		/// <summary>
		/// Stops the retry loops and the analytics check so that no failure event follows a
		/// connection.
		/// </summary>
		public void SuccessfulConnection()
		{
			StopConnectCoroutines();
		}
		#endregion

		#region Server Handling
		/// <summary>
		/// Counterpart of the Server mode in Disconnect.
		/// </summary>
		public void StopLANServer()
		{
			NetworkManager.singleton.StopServer();
		}
		#endregion

		#region LoginState managment

		/// <summary>
		/// Mobile only: the stored state decides the type. GooglePlay and TryGooglePlay give
		/// GooglePlay, while StaticToken and NotSet give Token; any other state leaves the type
		/// unchanged.
		/// </summary>
		private void ProceedLoginType(ref DataServerLoginType loginType)
		{
			if (!Application.isMobilePlatform)
			{
				return;
			}

			switch (StatsProfile.LoginState)
			{
				case LoginState.GooglePlay:
					loginType = DataServerLoginType.GooglePlay;
					break;
				case LoginState.TryGooglePlay:
					loginType = DataServerLoginType.GooglePlay;
					break;
				case LoginState.StaticToken:
					loginType = DataServerLoginType.Token;
					break;
				case LoginState.NotSet:
					loginType = DataServerLoginType.Token;
					break;
			}
		}

		/// <summary>
		/// Inverse of ProceedLoginType: GooglePlay stores GooglePlay, Token stores StaticToken, and
		/// every other type stores NotSet.
		/// </summary>
		private void UpdateLoginState(DataServerLoginType loginType)
		{	
			switch (loginType)
			{	
				case DataServerLoginType.GooglePlay:
				{	
					StatsProfile.LoginState = LoginState.GooglePlay;
					break;
				}
				
				case DataServerLoginType.Token:
				{	
					StatsProfile.LoginState = LoginState.StaticToken;
					break;
				}

                default:
				{	
					StatsProfile.LoginState = LoginState.NotSet;
					break;
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Auto gives Server on the Windows player and in the Windows editor, and Client everywhere
		/// else. An explicit preset is copied as is.
		/// </summary>
		private void ProceedNetworkGameMode()
		{
			if (presetNetworkGameMode.Equals(NetworkGameMode.Auto))
			{
				switch (Application.platform)
				{
					case RuntimePlatform.WindowsPlayer:
					case RuntimePlatform.WindowsEditor:
						CurrentNetworkGameModeMode = NetworkGameMode.Server;
						break;
					
					case RuntimePlatform.IPhonePlayer:
					case RuntimePlatform.Android:
						CurrentNetworkGameModeMode = NetworkGameMode.Client;
						break;
					
					default:
						CurrentNetworkGameModeMode = NetworkGameMode.Client;
						break;
				}
			}
			else
			{
				CurrentNetworkGameModeMode = presetNetworkGameMode;
			}
		}
    }
}
