/*
 * Abstract base for a networked object's per-client send priority on the server. It stays disabled
 * until the network is active, and only a server enables it, through Init. Every fixed step
 * SendRateUpdate walks the clients whose send time has come, adds the subclass's
 * GetPriorityForPlayer value to a per-client NSendableObject that persists between steps, and
 * offers that object to NPackagePacker. The packer's reset of a listed object calls
 * UpdateLastState, so GetStateOffset measures change since that reset. When specificProcessor is
 * set, the client it controls gets sendables built on that processor instead of normalProcessor.
 */
using TelraRio;
using TelraRio.GlobalComponent;
using System;
using System.Collections.Generic;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;
using Math = TelraRio.Character.Utils.Math;

public abstract class NPriorityController : MonoBehaviour, IInitable
{
    /// <summary>
    /// Factor a subclass can apply to its priority once after GenerateSpawnPriority.
    /// </summary>
    protected const float SpawnPriorityMultiplier = 10f;
    /// <summary>
    /// Floor subclasses clamp their priority to, keeping it above the zero that IsAvaibleToSend
    /// rejects.
    /// </summary>
    protected const float MinPriority = 0.001f;
    public BaseNStateProcessor specificProcessor;
    public BaseNStateProcessor normalProcessor;

    private SlowUpdateProc slowUpdateProc;
    /// <summary>
    /// Set by GenerateSpawnPriority and left to the subclass to read and clear.
    /// </summary>
    protected bool SpawnPriority = false;
    private Dictionary<ClientId, NPlayer> awatarList;
    private List<ClientId> clientList;
    protected Vector3 Position;
    protected Quaternion Rotation;
    protected abstract float GetPriorityForPlayer(ClientId client);
    /// <summary>
    /// Per-client sendable whose PriorityWithMultiplier grows each step until the packer resets it;
    /// the same instance is offered again every step.
    /// </summary>
    private readonly Dictionary<ClientId, NSendableObject> prioritiesDictionary = new Dictionary<ClientId, NSendableObject>();
    SpawnMessagePriorityController spawnPriorityController;
    void IInitable.Init()
    {
    }

    public void UpdateLastState()
    {
        Position = transform.position;
        Rotation = transform.rotation;
    }

    /// <summary>
    /// Distance and angle in degrees between the transform now and the snapshot taken by
    /// UpdateLastState.
    /// </summary>
    protected void GetStateOffset(out float positionOffset, out float rotationOffset)
    {
        positionOffset = Vector3.Distance(Position, transform.position);
        rotationOffset = Quaternion.Angle(Rotation, transform.rotation);
    }

    public void InitSpecificProcessor(BaseNStateProcessor newSpecificProcessor)
    {
        specificProcessor = newSpecificProcessor;
        // Clearing drops sendables built for the previous processor, so each client's next one is
        // built by InitSendableObject against the new assignment.
        prioritiesDictionary.Clear();
    }

    public void DeInitSpecificProcessor()
    {
        specificProcessor = null;
        prioritiesDictionary.Clear();
    }

    public void GenerateSpawnPriority()
    {
        SpawnPriority = true;
    }

    NSendableObject InitSendableObject(ClientId client)
    {
        // Only the client that controls the specific processor gets it; every other client, and
        // every client when none is set, gets normalProcessor.
        if (specificProcessor != null && specificProcessor.ControledClient == client)
        {
            return new NSendableObject(specificProcessor, this);
        }
        return new NSendableObject(normalProcessor, this);
    }
    NSendableObject InitSendableObject(ClientId client, float priority)
    {
        NSendableObject sendableBject = InitSendableObject(client);
        // Multiplier 1 here, so the first step's priority counts in full whatever the packer's
        // multiplier is.
        sendableBject.IncreasePriority(priority, 1);
        return sendableBject;
    }

    protected virtual void Awake()
    {
        // Disabled so FixedUpdate does not run before the network state is known.
        enabled = false;
        SpawnPriorityControllerInit();
        if (ClientManager.IsNetworkActiv)
        {
            OnNetworkActive();   
        }
        else
        {
            ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        }
    }

    protected void Init()
    {
        // An assigned specific processor goes through InitSpecificProcessor so the sendable cache
        // is cleared.
        if (specificProcessor)
        {
            InitSpecificProcessor(specificProcessor);
        }
        enabled = true;
        awatarList = AvatarManager.Instance.ServerOnlyAvatarList;
        clientList = ClientManager.Instance.NetworkClients;
        // Removing first keeps a second Init (SpecificInit) from adding the handler twice.
        ClientManager.Instance.OnClientDisconnectEvent -= OnClientDisconnect;
        ClientManager.Instance.OnClientDisconnectEvent += OnClientDisconnect;
    }

    public void OnClientDisconnect(ClientId client)
    {
        prioritiesDictionary.Remove(client);
    }

    public virtual void RaisePriority()
    {
    }

    protected virtual void OnNetworkActive()
    {
        if (ClientManager.IsServer)
        {
            Init();
        }
        else
        {
            enabled = false;
        }
    }

    /// <summary>
    /// True only when the client has a server avatar, this object's position is in an active sector
    /// for that avatar's Id, and the subclass priority is positive.
    /// </summary>
    protected virtual bool IsAvaibleToSend(ClientId client)
    {
        if (!AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
        {
            return false;
        }
        return SectorManager.Instance.IsInActiveSectorForClient(transform.position, AvatarManager.Instance.ServerOnlyAvatarList[client].Id) && GetPriorityForPlayer(client) > 0f;
    }

    protected virtual bool IsAvaibleAccumulatePriority(ClientId client)
    {
        // True when the object has no SpawnMessagePriorityController or the client has not
        // confirmed receiving its spawn message.
        return spawnPriorityController == null || !spawnPriorityController.IsClientRecieveConfirmed(client);
    }

    protected virtual void SendRateUpdate()
    {
        // With a normal processor every network client is considered; without one, only the
        // specific processor's controlling client is, in the branch below.
        if (null != normalProcessor)
        {
            for (int i = 0; i < clientList.Count; ++i)
            {
                var client = clientList[i];
                if (client != null && client.UnityClient.IsSendTime() && IsAvaibleToSend(client))
                {
                    if (prioritiesDictionary.ContainsKey(client))
                    {
                        // Example: priority 0.5 with a packer multiplier of 0.8 adds 0.4 a step,
                        // so three unsent steps bring the sendable to 1.2 before the list compares
                        // it with others.
                        prioritiesDictionary[client].IncreasePriority(GetPriorityForPlayer(client), NPackagePacker.Instance.GetPriorityMultiplierForClient(client));
                    }
                    else
                    {
                        prioritiesDictionary.Add(client, InitSendableObject(client, GetPriorityForPlayer(client)));
                    }

                    // Offered every step the client can receive, so the list sees the grown
                    // priority each time.
                    NPackagePacker.Instance.AttemptToSend(client, prioritiesDictionary[client]);
                }
            }
        }
        else if (null != specificProcessor &&
            specificProcessor.ControledClient != null && specificProcessor.ControledClient.UnityClient.IsSendTime() && IsAvaibleToSend(specificProcessor.ControledClient))
        {
            // Same accumulation as above, for the single controlling client.
            if (prioritiesDictionary.ContainsKey(specificProcessor.ControledClient))
            {
                prioritiesDictionary[specificProcessor.ControledClient].IncreasePriority(GetPriorityForPlayer(specificProcessor.ControledClient), NPackagePacker.Instance.GetPriorityMultiplierForClient(specificProcessor.ControledClient));
            }
            else
            {
                prioritiesDictionary.Add(specificProcessor.ControledClient, InitSendableObject(specificProcessor.ControledClient, GetPriorityForPlayer(specificProcessor.ControledClient)));
            }

            NPackagePacker.Instance.AttemptToSend(specificProcessor.ControledClient,
                prioritiesDictionary[specificProcessor.ControledClient]);
            
        }
    }

    protected virtual void FixedUpdate()
    {
        SendRateUpdate();
    }

    protected virtual void SpawnPriorityControllerInit()
    {
        // May be null; IsAvaibleAccumulatePriority then returns true.
        spawnPriorityController = GetComponent<SpawnMessagePriorityController>();
    }

    public void DeInit()
    {
        // Drops the cached sendables, so the next SendRateUpdate creates them anew with their
        // initial priority.
        prioritiesDictionary.Clear();
    }

    void OnDestroy()
    {
        // The network-active handler is only removed if the network never became active, since it
        // is only added in that case.
        if (ClientManager.Instance && !ClientManager.IsNetworkActiv)
        {
            ClientManager.Instance.OnNetworkActiveEvent -= OnNetworkActive;
        }

        if (ClientManager.Instance)
        {
            ClientManager.Instance.OnClientDisconnectEvent -= OnClientDisconnect;
        }
    }
}
