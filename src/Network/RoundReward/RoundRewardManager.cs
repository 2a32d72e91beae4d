/*
 * Collects per-round rewards on the server. Once networking is active, it gives each connecting
 * remote client a fixed set of reward handlers and an event-to-action table, which RaiseEvent and
 * RegisterAction use. When the round is about to restart, it gathers each handler's reward and
 * applies the player's active boosts. It then builds a data-server update and per-player reward
 * messages, both serialized to JSON. Both uploads are started through ExternalThreadExecuter, and
 * their results are handled through MainThreadExecuter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Network.DataServer;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using Newtonsoft.Json;
using UnityEngine;

namespace Network.RoundReward
{
    public class RoundRewardManager : MonoBehaviour
    {        
        private static RoundRewardManager instance;
        public RewardSettings Settings;
        /// <summary>
        /// Falls back to a scene search when the cached reference is null or the cached object was
        /// destroyed, which Unity's bool conversion also treats as false.
        /// </summary>
        public static RoundRewardManager Instance
        {
            get
            {
                if (!instance)
                {
                    instance = FindObjectOfType<RoundRewardManager>();
                }
                return instance;
            }   
        }
        public delegate void RewardEventDelegate();

        /// <summary>
        /// Keyed by client, then by event. Every enum value gets an entry, which stays null until
        /// an action is registered.
        /// </summary>
        readonly Dictionary<ClientId, Dictionary<RewardEvent, RewardEventDelegate>> rewardActions = new Dictionary<ClientId, Dictionary<RewardEvent, RewardEventDelegate>>();
        public void RegisterAction(ClientId client, RewardEvent e, RewardEventDelegate action)
        {
            // The client must already be set up by InitStuffForClient, otherwise the outer indexer
            // throws KeyNotFoundException. Using += on a null entry simply stores the action.
            rewardActions[client][e] += action;
        }
        readonly Dictionary<ClientId, List<RewardHandler>> handlers = new Dictionary<ClientId, List<RewardHandler>>();

        private void Awake()
        {            
            // Only the server keeps this component. On clients it destroys its own GameObject
            // before the singleton is assigned.
            if (!ConnectManager.Instance.IsServer)
            {
	            Destroy (gameObject);
                return;
            }
            
            instance = this;
            // Subscribing to connects and round restarts waits until the network is active;
            // otherwise OnNetworkActive is called directly.
            if (!ClientManager.IsNetworkActiv)
            {
                ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
                return;
            }

            OnNetworkActive();
        }
        
        private void OnDestroy()
        {
            if (this == instance)
            {
                instance = null;
            }

            
            if (null != ClientManager.Instance)
            {
                ClientManager.Instance.OnNetworkActiveEvent    -= OnNetworkActive;    
                ClientManager.Instance.OnClientConnectEvent    -= OnClientConnect;
            }
            
            if(null != RoundManager.Instance)
                RoundManager.Instance.RoundAboutToRestartEvent -= OnRoundAboutToRestart;    
        }
        private void OnNetworkActive()
        {
            ClientManager.Instance.OnClientConnectEvent    += OnClientConnect; 
            RoundManager.Instance.RoundAboutToRestartEvent += OnRoundAboutToRestart;
        }

        private void OnClientConnect(ClientId client)
        {
            // A repeat connect from a client that is already set up is ignored, which keeps the
            // Add calls below from throwing on duplicate keys.
            if (handlers.ContainsKey(client)) return;
            InitStuffForClient(client);
        }

        private void InitStuffForClient(ClientId client)
        {
            // The host's own player gets no handlers and no action table, so it is never rewarded
            // and RaiseEvent ignores it.
            if (client.isLocalPlayer)
                return;
            rewardActions.Add(client, new Dictionary<RewardEvent, RewardEventDelegate>());

            foreach (RewardEvent e in Enum.GetValues(typeof(RewardEvent)))
            {
                rewardActions[client].Add(e, null);
            }
            
            handlers.Add(client, new List<RewardHandler>
            {
                new FragsHandler(client, Settings),
                new HeadshotsHandler(client, Settings),
                new KDRHandler(client, Settings),
                new GrenadeHandler(client, Settings),
                new FirstPlaceHandler(client, Settings),
                new PickUpHandler(client, Settings),
            });            
        }

        struct BoosterMultipliers
        {
            public float MoneyMult;
            public float ExpMult;
        }
        /// <summary>
        /// Boosts stack additively: each one contributes its bonus above 1, and a boost below 1
        /// counts as none. Boosts of 1.5 and 1.2 give 1 + 0.5 + 0.2 = 1.7, and no boosts give 1.
        /// </summary>
        private BoosterMultipliers getTotalMultipliers (ClientId client)
        {
            // A player who left is no longer listed there; it keeps its reward without boosts.
            StuffCollection stuff;
            var activeBoosts = Stuff.Singletone.StuffForPlayerOnServer.TryGetValue(client, out stuff) ? stuff.GetActiveBoosts() : new BoostStuffItem[0];
            float expMult = 0;
            float moneyMult = 0;
            for (int i = 0; i < activeBoosts.Length; ++i)
            {
                expMult   += Mathf.Clamp(activeBoosts[i].ExpBoost, 1, float.MaxValue) - 1;
                moneyMult += Mathf.Clamp(activeBoosts[i].MoneyBoost, 1, float.MaxValue) - 1;
            }
            expMult += 1f;
            moneyMult += 1f;
            return new BoosterMultipliers{ExpMult = expMult, MoneyMult = moneyMult};
        }

        // ReSharper disable once PossibleNullReferenceException
        private void OnRoundAboutToRestart()
        {
            List<RewardDto> rewards = new List<RewardDto>();
            List<RewardMessageDto> rewardMessages = new List<RewardMessageDto>();
            var serializer = new JsonSerializer();
            foreach (var p in handlers)
            {
                var boosters = getTotalMultipliers(p.Key);
                var playerRewards = p.Value.ConvertAll(input => {
                                 return input.GetReward();
                            });
                playerRewards.ForEach(item => {
                                    // Boosters are applied before the messages and the DTO are
                                    // built, because GetBoosterMessage and TotalMoney/TotalExp
                                    // read the booster fields.
                                    item.ApplyBoosters(boosters.ExpMult, boosters.MoneyMult);
                                });
                var messages = playerRewards.ConvertAll(input => {
                                    return input.GetRewardMessage();
                               });
                // Add booster message
                var boosterMessage = playerRewards.ConvertAll(item => {
                                         return item.GetBoosterMessage();
                                    }).Aggregate(new RewardMessage(), (m1, m2) => {
                                                     m1.money += m2.money;
                                                     m1.exp   += m2.exp;
                                                     return m1;
                                                 });
                // The booster extras of all this player's rewards are summed into one message. Its
                // description shows the stacked bonus, so a multiplier of 1.5 reads as 50%.
                boosterMessage.rewardType = RewardType.Booster;
                boosterMessage.description = (int)((boosters.ExpMult - 1) * 100) + "% experience "
                                           + (int)((boosters.MoneyMult - 1) * 100) + "% money";

                // Add to data server
                var reward = new RewardDto(p.Key.Id, playerRewards);

                // Empty rewards are skipped before anything is queued, so such a player gets
                // neither a data-server update nor any message, not even the booster one.
                if (reward.IsEmpty())
                    continue;
                
                // The booster message goes last in the player's list. The other messages carry
                // base amounts only, while the DTO carries the totals.
                messages.Add(boosterMessage);
                rewards.Add(reward);
                var rewardMessageText = new StringWriter();
                // Each player's messages become a JSON string nested inside its RewardMessageDto,
                // so the batch below serializes that string again as a field.
                serializer.Serialize(new JsonTextWriter(rewardMessageText), messages);
                var rewardMessageJson = rewardMessageText.ToString();
                rewardMessages.Add(new RewardMessageDto
                {
                    userId  = p.Key.Id,
                    message = rewardMessageJson,
                });
            }


            var writer = new StringWriter();
            serializer.Serialize(new JsonTextWriter(writer), rewards);

            var rewardsJson = writer.ToString();

            writer = new StringWriter();            
            serializer.Serialize(new JsonTextWriter(writer), rewardMessages);
            var rewardMessagesJson = writer.ToString();
            Debug.Log(rewardsJson);
            Debug.Log(rewardMessagesJson);

            
            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.UpdateAllPlayers(rewardsJson, response =>
                {
                    // Each callback goes back through MainThreadExecuter before logging or
                    // touching RoundManager.
                    MainThreadExecuter.Instance.Run(() =>
                    {
                        if (!response.IsOk)
                            Debug.LogError("Error sending rewards to dataserver\n" + response.message);
                    });
                });
            });

            
            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.AddAllMessages(rewardMessagesJson, response =>
                {
                    MainThreadExecuter.Instance.Run(() =>
                    {
                        // Only a successful message upload notifies RoundManager; the result of
                        // the rewards upload is only logged.
                        if (!response.IsOk)
                            Debug.LogError("Error sending reward messages to dataserver\n" + response.message);
                        else
                            RoundManager.Instance.RewardLoadedToServer();
                    });
                });
            });
        }

        /// <summary>
        /// A client with no entry (the host's own player, or one not yet set up) earns nothing; does nothing when no
        /// action is registered.
        /// </summary>
        public void RaiseEvent (ClientId client, RewardEvent e)
        {
            Dictionary<RewardEvent, RewardEventDelegate> actions;
            if (!rewardActions.TryGetValue(client, out actions))
                return;
            // This lookup cannot miss, since InitStuffForClient added every RewardEvent value.
            var action = actions[e];
            if (action != null)
            {
                action();
            }
        }
    }
}
