/*
 * Drives a round clock from location loads. The server starts InProgress with RoundTime on each
 * load, switches to AboutToRestart with AboutToRestartTime when the timer runs out, then to
 * AboutToStart, and then either loads the next scene or quits. On every change, and otherwise once
 * a second, the server sends the state, remaining time and rewards flag to all clients. Clients
 * count down locally, take state and time from those messages, and enter AboutToStart themselves
 * when their results timer expires. Nothing ticks in AboutToStart, so the next round begins only
 * with the next location load.
 */
using UnityEngine;

namespace TelraRio.Network
{
    /// <summary>
    /// Runs the rounds on the server and mirrors them on clients. A round starts when a location
    /// has loaded, plays for RoundTime, then shows results for AboutToRestartTime; after that the
    /// server moves to the next location, or quits once RoundCountToRestart rounds were played.
    /// Lives on the persistent network object, since ConfigReader sets it at start-up.
    /// </summary>
    public class RoundManager : MonoBehaviour
    {
        private const float StateSendInterval = 1f;

        private static RoundManager instance;

        public delegate void RoundEventDelegate();
        public event RoundEventDelegate RoundStartEvent;
        public event RoundEventDelegate RoundAboutToRestartEvent;
        public event RoundEventDelegate RoundAboutToRestartTimeIsUpEvent;

        public float RoundTime = 300f;
        public float AboutToRestartTime = 15f;

        /// <summary>
        /// The default of int.MaxValue means the server keeps loading locations instead of
        /// quitting.
        /// </summary>
        public int RoundCountToRestart { get; set; } = int.MaxValue;
        public RoundState CurrentState { get; private set; }

        private float timer;
        private float nextSendTime;
        private int roundsPlayed;
        /// <summary>
        /// On the server set by RewardLoadedToServer and cleared at round start; on a client it
        /// holds the last received flag, so a change from false to true can be spotted.
        /// </summary>
        private bool rewardsLoaded;

        public static RoundManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<RoundManager>();
                return instance;
            }
        }

        #region MonoBehaviour

        private void Awake()
        {
            instance = this;
        }

        private void Start()
        {
            NetworkSceneManager.Instance.OnLocationLoad += OnLocationLoad;
        }

        private void Update()
        {
            if (!ClientManager.IsNetworkActiv || CurrentState == RoundState.AboutToStart)
                return;

            // Both sides count down; the server's value is resent to clients so they do not drift.
            timer -= Time.deltaTime;
            if (ClientManager.IsServer)
                ServerUpdate();
            else if (timer <= 0 && CurrentState == RoundState.AboutToRestart)
                TimeIsUp();
        }

        #endregion

        #region Rounds

        public void RewardLoadedToServer()
        {
            rewardsLoaded = true;
            SendState();
        }

        private void OnLocationLoad()
        {
            if (ClientManager.IsServer)
            {
                // Each loaded location starts a fresh round with the full RoundTime.
                SetState(RoundState.InProgress, RoundTime);
                rewardsLoaded = false;
                SendState();
            }
            else
            {
                // Clients take the round state from server messages instead of starting rounds
                // themselves.
                ClientManager.Instance.SubscribeToMessageActionFromServer(ReceiveRoundInfoState, typeof(RoundInfoState));
            }
        }

        private void ServerUpdate()
        {
            // Example: with RoundTime 300 and AboutToRestartTime 15, results start after 300
            // seconds and the round ends 15 seconds later.
            if (timer <= 0)
            {
                if (CurrentState == RoundState.InProgress)
                {
                    SetState(RoundState.AboutToRestart, AboutToRestartTime);
                }
                else
                {
                    TimeIsUp();
                    roundsPlayed++;
                    // Example: with RoundCountToRestart 3, the third finished round quits;
                    // returning skips the send below.
                    if (roundsPlayed >= RoundCountToRestart)
                    {
                        Application.Quit();
                        return;
                    }
                    NetworkSceneManager.Instance.ServerLoadScene();
                }
                // Changes are sent at once instead of waiting for the next periodic send.
                SendState();
            }

            if (Time.time >= nextSendTime)
                SendState();
        }

        private void SendState()
        {
            if (!ClientManager.IsServer)
                return;

            // Any send, periodic or not, pushes the next periodic send a full interval away.
            nextSendTime = Time.time + StateSendInterval;
            var state = new RoundInfoState
            {
                roundState = CurrentState,
                roundTime = Mathf.Max(timer, 0),
                rewardsLoadToDataServer = rewardsLoaded
            };
            ClientManager.Instance.SendMessageToAllClients(state, Channel.Unreliable);
        }

        private void ReceiveRoundInfoState(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            var state = stateEntity as RoundInfoState;
            if (state == null)
                return;

            // Once the server has uploaded the round's rewards, the player's money and level are read again.
            if (state.rewardsLoadToDataServer && !rewardsLoaded && NetworkStoreManager.Instance)
                NetworkStoreManager.Instance.UpdatePlayerData(UINetworkStoreManager.UpdateLevelAndMoneyDisplays);
            rewardsLoaded = state.rewardsLoadToDataServer;
            // Same state only resyncs the timer; AboutToStart goes through TimeIsUp so its event
            // fires; other states go through SetState so start and restart events fire.
            if (state.roundState == CurrentState)
                timer = state.roundTime;
            else if (state.roundState == RoundState.AboutToStart)
                TimeIsUp();
            else
                SetState(state.roundState, state.roundTime);
        }

        private void SetState(RoundState state, float time)
        {
            CurrentState = state;
            timer = time;

            // Only InProgress and AboutToRestart fire events here; AboutToStart fires its event in
            // TimeIsUp.
            if (state == RoundState.InProgress && RoundStartEvent != null)
                RoundStartEvent();
            if (state == RoundState.AboutToRestart && RoundAboutToRestartEvent != null)
                RoundAboutToRestartEvent();
        }

        private void TimeIsUp()
        {
            // The timer is left as it is; Update skips AboutToStart, so it stays untouched until
            // the next SetState.
            CurrentState = RoundState.AboutToStart;
            if (RoundAboutToRestartTimeIsUpEvent != null)
                RoundAboutToRestartTimeIsUpEvent();
        }

        #endregion
    }
}
