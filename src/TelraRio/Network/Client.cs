/*
 * Handles one network connection as a UNet NetworkBehaviour. Outgoing IEncodable messages are
 * queued in a reliable and an unreliable NBuffer. Every ClientManager.SendDeltaTime, FixedUpdate
 * writes each buffer into a shared BitBuffer and sends it as one SimpleBytesMessage on its
 * channel. The class also drops the connection when nothing has arrived within the configured
 * disconnect timeout, averages the last five latency samples, and works out InputLossFactor once a
 * second from the increments of received state entities. On the server each remote connection's
 * object does the sending; on a client only the local player's object does. InitClient creates the
 * buffers, so it must run before anything is queued.
 */
namespace TelraRio.Network
{
    using Assets.Network.BitUtils;
    using UnityEngine.Networking;
    using System.Collections.Generic;
    using UnityEngine;
    using Constants = Constants;
    using System.Linq;
    using System;
    using UnityEngine.SceneManagement;
    using global::Network.NetworkStats;

    public class Client : NetworkBehaviour
    {
        public const int LatencyValueCount = 5;

        /// <summary>
        /// Message type id under which every packed buffer is sent.
        /// </summary>
        private const short SimpleBytesMessageTypeId = 48;

        /// <summary>
        /// Sleeping counts only on an active server. A sleeping connection skips its sends, and its
        /// unreliable data is thrown away.
        /// </summary>
        public bool IsSleeping { get { return ClientManager.IsNetworkActiv && ClientManager.IsServer && sleeping; } }
        public float InputLossFactor { get; private set; }
        public float OtherSideLossFactor { get; set; }

        public NetworkConnection ClientInfo;
        public bool RecievedPlayerRegister = false;
        public float Latency = 0;
        public float CurrentLatency = 0;
        public int ConnectionId;
        public float ClientConnectTime;
        public float LastSendTime = 0;
        public float NextSendTime = 0;
        public float LastRecievedTime = 0;

        private readonly List<float> latencyList = new List<float>(LatencyValueCount);

        /// <summary>
        /// Loss statistics: lossTimer counts toward one second, lossCount counts entities received
        /// this second, LossIncrement holds the newest increment seen, and the Old fields keep the
        /// previous second's values.
        /// </summary>
        private float lossTimer;
        private int lossCount;
        private int OldLossCount;
        private byte LossIncrement;
        private byte OldLossIncrement;
        private byte LossIncrementShift;

        private NBuffer reliableBuffer;
        private NBuffer unreliableBuffer;
        private BitBuffer buffer;
        
        private byte[] reliableBytes;
        private byte[] unreliableBytes;
        private bool inited;
        private bool sleeping;

        private bool firstLoad = true;

        public override void OnStartClient()
        {
            this.transform.parent = NetworkManager.singleton.transform;
            this.ClientInfo = connectionToClient;
            // The connection id is taken from the netId's text form.
            this.ConnectionId = System.Convert.ToInt32(this.GetComponent<NetworkIdentity>().netId.ToString());
            name = "Client " + this.ConnectionId;

            this.ClientConnectTime = Time.timeSinceLevelLoad;
                        
            AddClientToManager();

            // The buffers are created only on the first OnStartClient.
            if (firstLoad)
            {
                firstLoad = false;
                InitClient();
            }
        }

        public void SetSleeping(bool state)
        {
            if (!ClientManager.IsServer)
            {
                return;
            }

            sleeping = state;

            if (IsSleeping)
            {
                // Queued unreliable data is dropped when sleeping starts; reliable messages stay
                // queued.
                unreliableBuffer.Clear();
            }
        }

        public void InitClient()
        {
            reliableBuffer = new NBuffer();
            unreliableBuffer = new NBuffer();

            buffer = new BitBuffer();

            inited = true;

            LastRecievedTime = Time.time;
        }

        public void InitLocalClient()
        {
            
        }

        public override void OnNetworkDestroy()
        {
            if (!ClientManager.IsServer)
            {
                // A departed player's Client leaves a client's list, as the server's disconnect removes it there.
                var client = ClientManager.Instance.NetworkClients.Find(item => item.UnityClient == this);
                if (client != null)
                    ClientManager.Instance.OnClientDisconnect(client);
            }
        }

        private void Update()
        {
            // Runs once a second. Byte subtraction handles wraparound: increments going from 250
            // to 4 give (byte)(4 - 250) = 10. The factor covers a two-second window. For example,
            // 20 increments expected over two seconds with 18 entities received gives 1 - 18/20 =
            // 0.1. Clamp01 sets it to 0 when more entities arrived than increments advanced.
            if (lossTimer > 1f)
            {
                lossTimer -= 1.0f;
                byte shiftInc = (byte)(LossIncrement - OldLossIncrement);
                // Stays 1 when no increments advanced during the window.
                InputLossFactor = 1.0f;
                if (LossIncrementShift + shiftInc > 0)
                {
                    InputLossFactor = Mathf.Clamp01(1.0f - ((float)(OldLossCount + lossCount) / (LossIncrementShift + shiftInc)));
                }

                OldLossCount = lossCount;
                LossIncrementShift = shiftInc;
                OldLossIncrement = LossIncrement;
                lossCount = 0;
            }

            lossTimer += Time.deltaTime;
        }


        private void FixedUpdate()
        {          
            // Skips when the network is inactive, on the server's own local-player object, before
            // InitClient, and on a client for other players' objects. As a result, the server
            // drives each remote connection and a client drives only its local player.
            if(!ClientManager.IsNetworkActiv || (ClientManager.IsServer && 
                this.isLocalPlayer) || (!inited || (!ClientManager.IsServer && !this.isLocalPlayer)))
            {
                return;
            }            

            // DisconnectTimeout is in milliseconds; 2000 means 2 seconds with nothing received
            // ends the connection.
            if (Time.time - LastRecievedTime > NetworkManager.singleton.connectionConfig.DisconnectTimeout / 1000.0f)
            {
                if (ClientManager.IsServer && ClientInfo != null)
                {
                    ClientInfo.Disconnect();                 
                }
                else
                {
                    NetworkManager.singleton.StopClient();                  
                }

                return;
            }

            if (NextSendTime <= Time.time)
            {
                LastSendTime = Time.time;
                // The next send is scheduled from now, not from the previous NextSendTime, so a
                // late frame does not cause a burst of catch-up sends.
                NextSendTime = ClientManager.Instance.SendDeltaTime + LastSendTime;
                PerformSendMessages();
            }
        }

        public bool IsSendTime()
        {
            return NextSendTime <= Time.time;
        }

        public override void OnStartLocalPlayer()
        {
            SceneManager.LoadScene(Constants.Scenes.Game.ToString());

            if (!isLocalPlayer)
            {
                return;
            }

            AddClientToManager();

            ClientManager.Instance.RegisterMessageHandler(this.ClientInfo);
        }

        public void SetLatency(float value)
        {
            CurrentLatency = value;
            // Rolling average over 5 samples: 40, 50, 60, 70 and 80 average 60; adding 90 drops
            // the 40, and the average becomes 70.
            latencyList.Add(value);

            if (latencyList.Count > LatencyValueCount)
            {
                latencyList.RemoveAt(0);
            }

            Latency = latencyList.Sum() / latencyList.Count;
        }

        public int GetRtt()
        {
            // A negative host id means there is no transport connection, so the RTT is reported as
            // 0.
            if (ClientInfo.hostId < 0)
            {
                return 0;
            }
            byte error;
            return NetworkTransport.GetCurrentRtt(this.connectionToClient.hostId, this.connectionToClient.connectionId, out error);
        }

        public void SendMessageToServer(IEncodable message, Channel channel)
        {
            // Only queues the message for the next send tick; channel values other than Reliable
            // and Unreliable are ignored.
            switch (channel)
            {
                case Channel.Reliable:
                    PackReliableMessageToServer(message);
                    break;
                case Channel.Unreliable:
                    PackUnreliableMessageToServer(message);
                    break;
            }
        }

        public void SendMessageToClient(IEncodable message, Channel channel)
        {
            // Same as the server form: the message is only queued in the buffer for its channel.
            switch (channel)
            {
                case Channel.Reliable:
                    PackReliableMessageToClient(message);
                    break;
                case Channel.Unreliable:
                    PackUnreliableMessageToClient(message);
                    break;
            }
        }

        private void AddClientToManager()
        {
            NetworkManager.singleton.GetComponent<ClientManager>().AddPendingClient(this);
        }

        private void PackReliableMessageToServer(IEncodable message)
        {
            reliableBuffer.Add(message);             
        }

        private void PackReliableMessageToClient(IEncodable message)
        {
            reliableBuffer.Add(message);
        }

        private void PackUnreliableMessageToServer(IEncodable message)
        {
            unreliableBuffer.Add(message);            
        }

        private void PackUnreliableMessageToClient(IEncodable message)
        {
            unreliableBuffer.Add(message);
        }

        private void PerformSendMessages(NBuffer nBuffer, Channel channel)
        {
            buffer.ResetOffset();
            buffer.EnsureOffset(nBuffer.BitesCount);
                        
            nBuffer.WriteTo(buffer);

            // An empty buffer sends nothing and reports no statistics.
            if (buffer.GetOffset() != 0)
            {
                SimpleBytesMessage msg = new SimpleBytesMessage();
                msg.Fetch(buffer);
                Send(SimpleBytesMessageTypeId, msg, (int)channel);               

                ClientManager.Instance.ProceedSendBufferStatsActions(this, (int)channel, new NetworkBufferStats()
                {
                    BytesCount = (nBuffer.BitesCount + 7) / 8,
                    MessageCount = nBuffer.MessageCount,
                    EntityTypeStats = nBuffer.GetEntityStats(),
                });
            }
        }

        public void PerformSendMessages()
        {
            // Returns before clearing, so reliable messages stay queued until sleeping ends.
            if (IsSleeping)
            {
                return;
            }

            // Reliable goes before unreliable, and both buffers are cleared afterwards whether or
            // not anything was sent.
            PerformSendMessages(reliableBuffer, Channel.Reliable);
            PerformSendMessages(unreliableBuffer, Channel.Unreliable);

            reliableBuffer.Clear();
            unreliableBuffer.Clear();
        }
            
        public void ProceedPacketLossStatistic(NStateEntity entity)
        {
            // LossIncrement moves only when CheckIncrement accepts the new increment, but every
            // received entity adds to lossCount.
            if(BaseNStateProcessor.CheckIncrement(entity.Increment, LossIncrement))
            {
                LossIncrement = entity.Increment;
            }
            lossCount++;
        }

        private void Send(short msgType, SimpleBytesMessage messageData, int channelId)
        {
            // The server sends over this client's connection; a client sends through
            // NetworkManager's own client.
            if (ClientManager.IsServer)
            {
                ClientInfo.SendByChannel(msgType, messageData, channelId);
            }
            else
            {
                NetworkManager.singleton.client.SendByChannel(SimpleBytesMessageTypeId, messageData, channelId);
            }
        }
    }
}
