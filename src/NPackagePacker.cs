/*
 * Server-side collector that turns the per-client priority offers of networked objects into one
 * budgeted send per client. Each NPriorityController calls AttemptToSend every fixed step, which
 * files the sendable into that client's PriorityList, where it is kept or dropped against the
 * client's bit quota. When a client's send time comes, FixedUpdate sorts that list, sends each
 * entry whose processor reports it is actual over the unreliable channel, then clears the list
 * with a fresh quota from NetworkStatsManager. Clearing also recomputes the list's multiplier,
 * which controllers read back through GetPriorityMultiplierForClient when they next accumulate
 * priority.
 */
using TelraRio;
using System;
using System.Collections.Generic;
using Assets.Network;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using TelraRio.Network.NState;
using UnityEngine;

public class NPackagePacker : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake only; controllers reach the packer through it.
    /// </summary>
    public static NPackagePacker Instance;

    /// <summary>
    /// One PriorityList per client, created lazily in AttemptToSend and removed on disconnect.
    /// </summary>
    public Dictionary<ClientId, PriorityList> PrioritiesDictionary = new Dictionary<ClientId, PriorityList>();

    /// <summary>
    /// Scales the ratio of kept to offered priority in PriorityList.ClearAndSetCurrentQuota; the
    /// result is clamped to 0–1 there.
    /// </summary>
    [Range(0, 1)] public float PriorityMultiplierParameter;


    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }

        // Stays inactive, so FixedUpdate does not run, until OnNetworkActive finds this instance
        // is the server.
        gameObject.SetActive(false);
        ClientManager.Instance.OnClientDisconnectEvent += OnClientDisconnect;
        if (ClientManager.IsNetworkActiv)
        {
            OnNetworkActive();
        }
        else
        {
            ClientManager.Instance.OnNetworkActiveEvent += OnNetworkActive;
        }
    }

    /// <summary>
    /// Local player and clients without a list get 0, so a later IncreasePriority call adds nothing
    /// for them.
    /// </summary>
    public float GetPriorityMultiplierForClient(ClientId client)
    {
        if (client.isLocalPlayer)
        {
            return 0;
        }

        if (!PrioritiesDictionary.ContainsKey(client))
        {
            return 0;
        }

        return PrioritiesDictionary[client].PriorityMultiplier;
    }

    void OnClientDisconnect(ClientId client)
    {
        // Only a client that had a list triggers cleanup of the other lists, which drop entries
        // whose processor is controlled by the disconnected client.
        if (PrioritiesDictionary.ContainsKey(client))
        {
            PrioritiesDictionary.Remove(client);
            foreach (var priorityList in PrioritiesDictionary.Values)
            {
                priorityList.Clean(client);
            }
        }
    }

    void OnNetworkActive()
    {
        if (ClientManager.IsServer)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    void FixedUpdate()
    {
        if (ClientManager.IsServer && ClientManager.IsNetworkActiv)
        {
            SendRateUpdate();
        }
    }

    void SendRateUpdate()
    {
        if (!ClientManager.IsNetworkActiv) return;
        foreach (var client in PrioritiesDictionary.Keys)
        {
            if (client.isLocalPlayer || !client.UnityClient.IsSendTime())
            {
                continue;
            }

            DebugManager.Instance.CountUpdate(client);

            // Sorting puts the list in ascending priority order, matching
            // NSendableObject.CompareTo.
            if (!PrioritiesDictionary[client].isSorted)
            {
                PrioritiesDictionary[client].Sort();
            }

            foreach (var sendable in PrioritiesDictionary[client])
            {
                // Entries whose processor is not actual are skipped here but are still reset and
                // cleared below.
                if (sendable.Processor.IsActual())
                {
                    var entity = sendable.Processor.BaseGetEntity();
                    DebugManager.Instance.ClientUpdate(client, sendable);
                    if (entity == null)
                        Debug.LogWarning(string.Format("Attemd to send null entity of type {0}. GameObject name: {1}", sendable.Processor.GetEntityType(), sendable.Processor.gameObject.name));
                    else
                        SendEntityToClient(client, entity);
                }
            }
            // Resetting zeroes each listed sendable's accumulated priority and snapshots its
            // controller's transform, so objects that missed the list keep accumulating while
            // listed ones start again from zero.
            PrioritiesDictionary[client].ClearAndSetCurrentQuota(Network.NetworkStats.NetworkStatsManager.Instance.GetCurrentQuotaForClient(client));
        }
    }

    void SendEntityToClient(ClientId client, IEncodable entity)
    {
        ClientManager.Instance.SendMessageToClient(client, entity, Channel.Unreliable);
    }

    public void AttemptToSend(ClientId client, NSendableObject sendable)
    {
        // Offers for null, local or avatar-less clients are dropped before any list is created.
        if (client == null || client.isLocalPlayer || !AvatarManager.Instance.ServerOnlyAvatarList.ContainsKey(client))
        {
            return;
        }

        if (!PrioritiesDictionary.ContainsKey(client))
        {
            PrioritiesDictionary.Add(client,
                new PriorityList(Network.NetworkStats.NetworkStatsManager.Instance.GetCurrentQuotaForClient(client)));
        }

        PrioritiesDictionary[client].Add(sendable);
    }
}
