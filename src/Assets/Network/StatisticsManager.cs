using System;
using System.Collections.Generic;
using System.Linq;
using TelraRio.Character.CharacterController;
using TelraRio.GlobalComponent;
using TelraRio.Weapon;
using UITemplate.Analytics;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Assets.Network
{
	using System.Collections;
	using TelraRio;
	using TelraRio.Network;
	using UnityEngine;

	public class StatisticsManager : MonoBehaviour
	{
		class StatisticComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				var valueX = (KeyValuePair<int, KeyValuePair<int, int>>)x;
				var valueY = (KeyValuePair<int, KeyValuePair<int, int>>)y;

				if (valueX.Value.Key == valueY.Value.Key)
				{
					return -valueX.Value.Value.CompareTo(valueY.Value.Value);
				}
				return valueX.Value.Key.CompareTo(valueY.Value.Key);

			}
		}

		private const int MaxFragMessageCount = 3;

		public int NickNameTextSize = 35;
		public int MessageTextSize = 25;
		public Color DefaultLineColor;
		public Color LocalPLayerLineColor;
		public Text FragMessage;
		public Transform FragTablePlace;
		public FragLine FragLinePrefab;
		public Transform FragMessagePlace;

		public GameObject FragMessagePrefab;
		private List<GameObject> fragmessages = new List<GameObject>();
		private Dictionary<int, FragLine> fragLines = new Dictionary<int, FragLine>();

		private StatisticsManager.StatisticComparer statComparer;

		private const float StatisticSendTime = 3.0f;
		private LocalPool fragMessagePool;
		private Dictionary<int, int> frags;
		private Dictionary<int, int> deaths;
		private float timeFromLastSend = 0f;
		private const float fragShowTime = 5f;
		private float fragTime;

		private static StatisticsManager instance;

		public static StatisticsManager Instance
		{
			get
			{
				if (instance == null)
				{
					Debug.Log("StatisticsManager is not initialized");
				}
				return instance;
			}
		}

		void Start()
		{

		}

		void OnClientDisconnect(ClientId client)
		{
			if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
			{
				return;
			}

			UInt16 id = AvatarManager.Instance.ServerOnlyAvatarList[client].Id;

			frags.Remove(id);
			deaths.Remove(id);

			UpdateUi();
		}

        void RecieveStatisticState(IEncodable state, ClientId client, bool fromServer)
	    {
	        var statState = (StatisticState) state;

			frags = statState.Frags;
			deaths = statState.Deaths;
			UpdateUi();
		}

        void RecieveFragState(IEncodable state, ClientId client, bool fromServer)
        {
            var fragState = (FragState)state;

			UpdateMap(fragState.KillerId, fragState.FragId);
            ShowFragAlert(fragState.KillerId, fragState.FragId, fragState.IsHeadShot);
            UpdateUi();
		}

		void FixedUpdate()
		{
			if (!ClientManager.IsNetworkActiv)
			{
				return;
			}

			if (fragTime < 0 && fragmessages.Count > 0)
			{
				ReturnMessageToPool(fragmessages[0]);
			}
			else
			{
				fragTime -= Time.deltaTime;
			}

			if (!ClientManager.IsServer)
			{
				return;
			}

			timeFromLastSend += Time.deltaTime;

			if (timeFromLastSend > StatisticSendTime)
			{
				timeFromLastSend = 0;
				ClientManager.Instance.SendMessageToAllClients(GetStatisticsState(), Channel.Unreliable);

				UpdateUi();
			}

		}

		void Update()
		{
			if (Input.GetKeyUp(KeyCode.K))
			{
				InGameLogManager.Instance.RegisterNewHeadshotMessage();
			}
		}

		void ShowFragAlert(UInt16 killerId, UInt16 fragId, bool isheadShot)
		{
			if (!AvatarManager.Instance.IdToPlayer.ContainsKey(killerId) ||
				!AvatarManager.Instance.IdToPlayer.ContainsKey(fragId))
			{
				return;
			}

			if (AvatarManager.Instance.IsLocal(killerId))
			{
				if (isheadShot)
				{
					InGameLogManager.Instance.RegisterNewHeadshotMessage();
				}
				
			}


			string killer = TextUtils.Instance.SetTextNickNameColorTag(killerId, AvatarManager.Instance.IdToPlayer[killerId].NickName);
			string fragger = TextUtils.Instance.SetTextNickNameColorTag(fragId, AvatarManager.Instance.IdToPlayer[fragId].NickName);

			killer = TextUtils.SetTextSizeTag(NickNameTextSize, killer);
			fragger = TextUtils.SetTextSizeTag(NickNameTextSize, fragger);

			string state, message;
			if (killerId == fragId)
			{

				state = TextUtils.SetTextSizeTag(MessageTextSize, "killed himself");

				message = string.Format("{0} {1}", killer, state);

			}

			else
			{
				state = TextUtils.SetTextSizeTag(MessageTextSize, isheadShot ? "headshotted" : "killed");
				message = string.Format("{0} {1} {2}", killer, state, fragger);
			}

		
			GameObject fMessage = fragMessagePool.GetFromPool(FragMessagePrefab);

			fMessage.SetActive(true);
			fMessage.GetComponentInChildren<Text>().text = message;

			fragmessages.Add(fMessage);

            ClearMessagePlace();

			fragTime = fragShowTime;
		}

		void ClearMessagePlace()
		{
			if (fragmessages.Count <= MaxFragMessageCount)
			{
				return;
			}

			int deleteCount = fragmessages.Count - MaxFragMessageCount;

			for (int i = 0; i < deleteCount; i++)
			{
				ReturnMessageToPool(fragmessages[i]);
			}

		}

		void ReturnMessageToPool(GameObject fMessage)
		{
			fragmessages.Remove(fMessage);
			fragMessagePool.ReturnToPool(fMessage);
		}

		public bool IsOnFirstPlace(ClientId client)
		{
			if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
			{
				return false;
			}

			int id = AvatarManager.Instance.ServerOnlyAvatarList[client].Id;

			var orderArray = frags.ToDictionary(pair => pair.Key, pair => new KeyValuePair<int, int>(pair.Value, deaths.ContainsKey(pair.Key) ? deaths[pair.Key] : 0)).ToArray();

			Array.Sort(orderArray, statComparer);

			int lastId = orderArray.LastOrDefault().Key;

			return id == lastId && frags[lastId] > 0;
		}

		public void Fragged(Player killer, UInt16 fragId, bool isHeadShot, Weapon weapon = null)
		{
#if UNITY_ANDROID || UNITY_IOS
            if (!ConnectManager.Instance.IsServer)
			{
				BaseAnalyticsManager.Instance.SendEvent("game", string.Format("kill{0}", isHeadShot ? "Headshot" : string.Empty), weapon != null ? weapon.name : "unknown");
                return;
            }
#endif
            if (null == killer)
            {
                return;
            }

            var killerId = killer.GetEntityId();
			bool isGrenadeKill = weapon != null && weapon.WeaponType == WeaponType.Grenade;


			
			UpdateMap(killer.GetEntityId(), fragId);
            ShowFragAlert(killer.GetEntityId(), fragId, isHeadShot);
			UpdateUi();

		    global::Network.RoundReward.RoundRewardManager.Instance.RaiseEvent(
		        AvatarManager.Instance.ServerOnlyClientByAvatarId[fragId],
		        global::Network.RoundReward.RewardEvent.Death);

            if (killerId != fragId)
		    {
				global::Network.RoundReward.RoundRewardManager.Instance.RaiseEvent(
					AvatarManager.Instance.ServerOnlyClientByAvatarId[killerId],
					global::Network.RoundReward.RewardEvent.Frag);
                if (isGrenadeKill)
                {
					global::Network.RoundReward.RoundRewardManager.Instance.RaiseEvent(
						AvatarManager.Instance.ServerOnlyClientByAvatarId[killerId],
						global::Network.RoundReward.RewardEvent.GrenadeKill);
                }
                else if (isHeadShot)
		        {
					global::Network.RoundReward.RoundRewardManager.Instance.RaiseEvent(
						AvatarManager.Instance.ServerOnlyClientByAvatarId[killerId],
						global::Network.RoundReward.RewardEvent.Headshot);
                }

            }

			ClientManager.Instance.SendMessageToAllClients(new FragState() { KillerId = killer.GetEntityId(), FragId = fragId, IsHeadShot = isHeadShot }, Channel.Reliable);
			
		}

		public void UpdateUi()
		{

			foreach (var pair in AvatarManager.Instance.IdToPlayer)
			{
				if (!fragLines.ContainsKey(pair.Key))
				{
					GameObject fragLine = PoolManager.Instance.GetFromPool(FragLinePrefab.gameObject);
					fragLines.Add(pair.Key, fragLine.GetComponent<FragLine>());
					fragLine.transform.SetParent(FragTablePlace);
					fragLine.transform.localScale = Vector3.one;
					
					if (!frags.ContainsKey(pair.Key))
					{
						frags.Add(pair.Key, 0);
					}

					if (!deaths.ContainsKey(pair.Key))
					{
						deaths.Add(pair.Key, 0);
					}
				}

				int fragCount;
				int deathCount;

				frags.TryGetValue(pair.Key, out fragCount);
				deaths.TryGetValue(pair.Key, out deathCount);

				fragLines[pair.Key].NameText.text = pair.Value.NickName;
				fragLines[pair.Key].FragText.text = fragCount.ToString();
				fragLines[pair.Key].DeathText.text = deathCount.ToString();
				fragLines[pair.Key].BackImage.color = AvatarManager.Instance.IsLocal(pair.Key) ? LocalPLayerLineColor : DefaultLineColor;

			}


			var orderArray = frags.ToDictionary(pair => pair.Key, pair => new KeyValuePair<int, int>(pair.Value, deaths.ContainsKey(pair.Key) ? deaths[pair.Key] : 0)).ToArray();

			Array.Sort(orderArray, statComparer);

			for (int i = 0; i < orderArray.Length; i++)
			{
				var keyValuePair = orderArray[i];
				if (fragLines.ContainsKey(keyValuePair.Key))
				{
					fragLines[keyValuePair.Key].GetComponent<RectTransform>().SetAsFirstSibling();
					fragLines[keyValuePair.Key].Index.text = (orderArray.Length - i).ToString();
				}
			}

			ClearFragLines();

		}

		void ClearFragLines()
		{
			var deleteList = new List<int>();

			foreach (var pair in fragLines)
			{
				if (!AvatarManager.Instance.IdToPlayer.ContainsKey((UInt16)pair.Key))
				{

					PoolManager.Instance.ReturnToPool(pair.Value);
					deleteList.Add(pair.Key);

					frags.Remove(pair.Key);
					deaths.Remove(pair.Key);
				}

			}

			foreach (var id in deleteList)
			{
				fragLines.Remove(id);
			}

		}

		void UpdateMap(int killerId, int fragId)
		{
			int fragCount;

			if (killerId != fragId)
			{
				if (frags.TryGetValue(killerId, out fragCount))
				{
					frags[killerId]++;
				}
				else
				{
					frags.Add(killerId, 1);
				}

			}

			int deathCount;


			if (deaths.TryGetValue(fragId, out deathCount))
			{
				deaths[fragId]++;
			}
			else
			{
				deaths.Add(fragId, 1);
			}

		}

		StatisticState GetStatisticsState()
		{
			StatisticState state = new StatisticState
			{
				Frags = frags,
				Deaths = deaths,
			};

			return state;
		}


		// -------------UNITY-FUNCS-------------


		void Awake()
		{
			instance = this;

			frags = new Dictionary<int, int>();
			deaths = new Dictionary<int, int>();

			fragMessagePool = new LocalPool(FragMessagePrefab, MaxFragMessageCount, FragMessagePlace);

			statComparer = new StatisticComparer();

			if (ClientManager.IsNetworkActiv)
			{
				OnNetworkActive();
			}
			else
			{
				ClientManager.Instance.OnNetworkActiveEvent += this.OnNetworkActive;

			}
		}

		void OnNetworkActive()
		{
			if (ClientManager.IsServer)
			{
				ClientManager.Instance.OnClientDisconnectEvent += this.OnClientDisconnect;

			}
			else
			{
				ClientManager.Instance.SubscribeToMessageActionFromServer(this.RecieveStatisticState, typeof(StatisticState), rewrite: true);
                ClientManager.Instance.SubscribeToMessageActionFromServer(this.RecieveFragState, typeof(FragState), rewrite: true);
            }

			UpdateUi();
		}
	}
}
