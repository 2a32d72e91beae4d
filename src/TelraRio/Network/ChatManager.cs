/*
 * Runs in-game text chat. Typed text is checked for length and, on a client, for sending rate, and
 * is then either broadcast by the server or sent to the server. ChatMessageState messages that
 * arrive are checked, passed on to every client when this is the server, and shown. Each line is a
 * pooled GameObject that appears in a main list of up to 6 lines and in a small recent-lines panel
 * of up to 3. That panel stretches open for messages from other players and closes again after 15
 * seconds. Init looks up the local Player again on every send until it succeeds, and nothing is
 * sent before it does.
 */
namespace TelraRio.Network
{
    using Assets.Network.BitUtils;
    using TelraRio.Character.CharacterController;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Networking;
    using UnityEngine.UI;

    public class ChatManager : MonoBehaviour
    {
        private const int MaxShowMessages = 6;
        private const int MaxShowMessagesIndicator = 3;
        private const float ResendTimeout = 0.4f;
        /// <summary>
        /// Minimum number of seconds between two messages sent from a client.
        /// </summary>
        private const float SendTimeout = 0.5f;
        private const float HideLastMessagePanelTimeout = 15f;
        /// <summary>
        /// Chat and info lines go back to the pool after 5 seconds. Error lines get no lifetime and
        /// stay until newer lines push them out.
        /// </summary>
        private const float MessageLifetime = 5f;

        private static ChatManager instance;

        /// <summary>
        /// Sets the input field's character limit and is also the length above which outgoing and
        /// incoming texts are refused.
        /// </summary>
        public static int MaxCountLetters = 30;

        /// <summary>
        /// Visible line objects in order, oldest first, so the oldest can be returned to the pool
        /// when a list grows too long.
        /// </summary>
        private Queue<GameObject> messages = new Queue<GameObject>();
        private Queue<GameObject> lastMessages = new Queue<GameObject>();

        public GameObject MessagePrefab;

        public Transform ContentTransform;
        public Transform LastMessageContentTransform;
        public PanelStretchAnimation LastMessageAniamtor;

        public InputField TextField;
        private Animator ChatInputAnimator;

        public Button SendButton;

        private Player localPlayer;

        private bool isInit;
        /// <summary>
        /// Byte counter stamped on each outgoing ChatMessageState. It rises only on client sends
        /// and wraps from 255 to 0.
        /// </summary>
        private byte increment;
        private float lastSendTime;
        private Coroutine LastMssagePanelHider;

        /// <summary>
        /// Falls back to a scene search when Awake has not yet set the instance.
        /// </summary>
        public static ChatManager Instance { get { if (null == instance) instance = FindObjectOfType<ChatManager>(); return instance; } set { instance = value; } }

        private void Awake()
        {
            ChatManager.instance = this;

            if (ClientManager.IsNetworkActiv)
            {
                OnNetworkActive();
            }
            else
            {
                // The network is not up yet, so the subscription waits for ClientManager's
                // activation event.
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
            }

            if (null != SendButton)
            {
                SendButton.onClick.AddListener(SendChatMessage);
            }

            if (TextField != null)
            {
                TextField.characterLimit = MaxCountLetters;

                // onEndEdit passes in the field's text, so it arrives here as msg.
                TextField.onEndEdit.AddListener(SendChatMessage);
            }

            if(LastMessageAniamtor)
            {
                LastMessageAniamtor.InvokeClose();
            }

            // Finds the Animator on the input field's parent; SendChatMessage fires its Toggle
            // trigger.
            ChatInputAnimator = TextField.transform.parent.GetComponent<Animator>();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Return))
            {
                SendChatMessage();
            }
        }

        private void Init()
        {
            if (isInit)
            {
                return;
            }

            // Needs both a local client and an avatar registered under the local id; until both
            // exist, every send returns early.
            if (ClientManager.Instance.LocalClient != null && AvatarManager.Instance.AvatarList.ContainsKey(AvatarManager.Instance.LocalId))
            {
                this.localPlayer = AvatarManager.Instance.AvatarList[AvatarManager.Instance.LocalId].Player;
                isInit = true;
            }
        }

        public void ShowMessage(string nickName, string messageText, bool localMessage)
        {
            string textMessage = string.Empty;

            // Builds "[nick]: text" with each part colored; the nickname color shows whether the
            // line came from the local player.
            string tagText = TextUtils.SetTextColorTag(TextUtils.Instance.MessageTextColor, "[") +
                        TextUtils.SetTextColorTag(!localMessage ? TextUtils.Instance.NickNameColor : TextUtils.Instance.LocalNickNameColor, nickName) +
                        TextUtils.SetTextColorTag(TextUtils.Instance.MessageTextColor, "]: ");

            textMessage += tagText;
            textMessage += TextUtils.SetTextColorTag(TextUtils.Instance.MessageTextColor, messageText);

            InsertMessage(textMessage, localMessage, MessageLifetime);
        }

        public void ShowInfoMessage(string infoText)
        {
            string infoMessageText = TextUtils.SetTextColorTag(TextUtils.Instance.InfoTextColor, infoText);
            InsertMessage(infoMessageText, false, MessageLifetime);
        }

        private void InsertMessage(string messageText, bool localMessage, float returnToPoolDelay = -1)
        {
            // Messages whose lifetime ran out are back in the pool already; kept here, the pool's next message would be trimmed as the oldest.
            messages = new Queue<GameObject>(messages.Where(message => message.activeSelf));
            // Same pruning for the recent-lines panel, for the same reason.
            lastMessages = new Queue<GameObject>(lastMessages.Where(message => message.activeSelf));

            GameObject messageGO = CreateMessage(messageText);
            messageGO.transform.SetParent(this.ContentTransform);
            messageGO.transform.localScale = Vector3.one;

            messages.Enqueue(messageGO);

            // With 6 lines already showing, the 7th pushes the oldest back to the pool.
            if (messages.Count > MaxShowMessages)
            {
                TelraRio.GlobalComponent.PoolManager.Instance.ReturnToPool(messages.Dequeue());
            }

            // The default of -1 skips the timed return, so such lines leave only when they are
            // trimmed.
            if (returnToPoolDelay > 0)
            {
                TelraRio.GlobalComponent.PoolManager.Instance.ReturnToPoolWithDelay(messageGO, returnToPoolDelay);
            }

            if (LastMessageContentTransform != null)
            {
                // The recent-lines panel gets its own pooled copy, because one object can sit
                // under only one parent.
                messageGO = CreateMessage(messageText);
                messageGO.transform.SetParent(LastMessageContentTransform);
                messageGO.transform.localScale = Vector3.one;

                lastMessages.Enqueue(messageGO);

                if (lastMessages.Count > MaxShowMessagesIndicator)
                {
                    TelraRio.GlobalComponent.PoolManager.Instance.ReturnToPool(lastMessages.Dequeue());
                }

                if (returnToPoolDelay > 0)
                {
                    TelraRio.GlobalComponent.PoolManager.Instance.ReturnToPoolWithDelay(messageGO, returnToPoolDelay);
                }

                // Only messages from other players open the panel. Each one restarts the 15-second
                // hide timer.
                if(LastMessageAniamtor && !localMessage)
                {
                    LastMessageAniamtor.InvokeOpen();

                    if(LastMssagePanelHider != null)
                    {
                        StopCoroutine(LastMssagePanelHider);
                    }

                    // A coroutine cannot start on an inactive object, so in that case the panel is
                    // closed at once instead of on a timer.
                    if (isActiveAndEnabled)
                    {
                        LastMssagePanelHider = StartCoroutine(HideLastMessagePanel());
                    }
                    else
                    {
                        LastMessageAniamtor.InvokeClose();
                    }
                }
            }
        }

        private GameObject CreateMessage(string messageText)
        {
            var messageGO = TelraRio.GlobalComponent.PoolManager.Instance.GetFromPool(MessagePrefab);

            messageGO.GetComponentInChildren<Text>().text = messageText;

            return messageGO;
        }

        private void ShowTextSizeError()
        {
            string sizeError = TextUtils.SetTextColorTag(TextUtils.Instance.ErrorTextColor, $"Ты че твариш, поменьше букв пиши, не больше {MaxCountLetters} например");
            // Shown only locally and with no lifetime.
            InsertMessage(sizeError, true);
        }

        private void ShowSpeedLimitError()
        {
            string speedError = TextUtils.SetTextColorTag(TextUtils.Instance.ErrorTextColor, $"Ты куда разагнался дядя, помедленее пиши, не чаще чем раз в {SendTimeout} сек.");
            InsertMessage(speedError, true);
        }

        /// <summary>
        /// Parameterless form for the send button and the Return key; the text is read from the
        /// field.
        /// </summary>
        public void SendChatMessage()
        {
            SendChatMessage(null);
        }

        public void SendChatMessage(string msg)
        {
            Init();

            if (!isInit)
            {
                return;
            }

            // Fires before the text checks, so an empty send still toggles the input animator.
            if(ChatInputAnimator)
            {
                ChatInputAnimator.SetTrigger("Toggle");
            }

            string messageText = msg != null ? msg : TextField.text;

            if (string.IsNullOrEmpty(messageText))
            {
                return;
            }

            // Checked again here because msg may come from a caller, not only from the limited
            // field.
            if (messageText.Length > ChatManager.MaxCountLetters)
            {
                ShowTextSizeError();
                return;
            }

            TextField.text = string.Empty;

            // The server sends the message to all clients and shows its own line directly. A
            // client does not show its line here; it appears only when ReceiveChatMessageState
            // handles it.
            if (ClientManager.IsServer)
            {
                SendMessageToAllClients(CreateMessageState(messageText));

                ShowMessage(localPlayer.NickName, messageText, true);
            }
            else
            {
                SendMessageToServer(messageText);
            }
        }

        private void SendMessageToServer(string message)
        {
            // Client-side rate limit: a send at 10.0 s and another at 10.3 s gives a gap of 0.3,
            // which is under 0.5, so the second one produces the speed error.
            if(Time.time - lastSendTime < SendTimeout)
            {
                ShowSpeedLimitError();
                return;
            }

            if(message.Length > ChatManager.MaxCountLetters)
            {
                return;
            }

            // Raised before the state is built, so a client's first message carries 1.
            this.increment++;
            ClientManager.Instance.SendMessageToServer(CreateMessageState(message), Channel.Reliable);
            lastSendTime = Time.time;
        }

        private void SendMessageToAllClients(ChatMessageState message)
        {
            ClientManager.Instance.SendMessageToAllClients(message, Channel.Reliable);
        }

        /// <summary>
        /// Handles messages from clients on the server and relayed messages on clients. Any other
        /// entity type is ignored.
        /// </summary>
        private void ReceiveChatMessageState(IEncodable stateEntity, ClientId client, bool fromServer)
        {
            ChatMessageState msg = stateEntity as ChatMessageState;

            if (msg == null)
            {
                return;
            }

            // A null text passes this check; only texts that are too long are dropped.
            if (msg.MessageText != null && msg.MessageText.Length > ChatManager.MaxCountLetters)
            {
                return;
            }

            if (ClientManager.IsServer)
            {
                // A client speaks only under its own avatar's id.
                NPlayer sender;
                if (!AvatarManager.Instance.ServerOnlyAvatarList.TryGetValue(client, out sender) || sender.Id != msg.PlayerId)
                {
                    return;
                }

                // The server relays a checked message to every client before showing it itself.
                SendMessageToAllClients(msg);
            }

            // Messages from ids with no known player are dropped silently. Comparing with
            // localPlayer picks the nickname color and keeps your own lines from opening the
            // recent-lines panel.
            if (AvatarManager.Instance.IdToPlayer.ContainsKey(msg.PlayerId))
            {
                ShowMessage(AvatarManager.Instance.IdToPlayer[msg.PlayerId].NickName,
                    msg.MessageText,
                    AvatarManager.Instance.IdToPlayer[msg.PlayerId].Equals(localPlayer));
            }
        }

        private void OnNetworkActive()
        {
            ClientManager.Instance.OnClientConnectEvent += OnClientConnect;
            // Subscribes to chat from every client known now; OnClientConnect adds the same
            // subscription for each client that connects later.
            ClientManager.Instance.SubscribeToMessageActionFromAllClients(ReceiveChatMessageState, typeof(ChatMessageState), true);
        }

        private void OnClientConnect(ClientId client)
        {
            ClientManager.Instance.SubscribeToMessageAction(client, ReceiveChatMessageState, typeof(ChatMessageState), true);
        }

        private ChatMessageState CreateMessageState(string message)
        {
            return new ChatMessageState()
            {
                PlayerId = localPlayer.GetEntityId(),
                Increment = this.increment,
                MessageText = message,
            };
        }

        IEnumerator HideLastMessagePanel()
        {
            // Closes the panel 15 seconds after the latest message from another player, unless a
            // newer one restarts the timer first.
            yield return new WaitForSeconds(HideLastMessagePanelTimeout);

            if(LastMessageAniamtor)
            {
                LastMessageAniamtor.InvokeClose();
            }
        }
    }
}
