// Stand-in for UNet's matchmaking service client: a plain in-process service holding the matches created in this process; answers arrive one frame later.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Match
{
    public class NetworkMatch : MonoBehaviour
    {
        public delegate void BasicResponseDelegate(bool success, string extendedInfo);

        public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

        private class HostedMatch
        {
            public MatchInfoSnapshot snapshot;
            public string password;
            public MatchInfo host;
            public List<NodeID> nodes = new List<NodeID>();
        }

        private static readonly List<HostedMatch> matches = new List<HostedMatch>();
        private static ulong nextNetworkId = 1;
        private static ushort nextNodeId = 1;

        /// <summary>
        /// eloScoreForMatch, requestDomain and both client addresses are ignored, as are the same
        /// arguments in the other requests; the MatchInfo handed back carries the host
        /// NetworkManager's own address and port, where Unity's matchmaker answers with relay
        /// server details.
        /// </summary>
        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            NetworkManager manager = NetworkManager.singleton;
            var match = new HostedMatch
            {
                snapshot = new MatchInfoSnapshot { networkId = (NetworkID)nextNetworkId++, name = matchName, maxSize = (int)matchSize, isPrivate = !matchAdvertise },
                password = matchPassword ?? string.Empty,
                host = new MatchInfo { address = manager != null ? manager.networkAddress : "localhost", port = manager != null ? manager.networkPort : 0 }
            };
            match.host.networkId = match.snapshot.networkId;
            matches.Add(match);
            MatchInfo info = Join(match);
            return Reply(() => callback?.Invoke(true, string.Empty, info));
        }

        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            List<MatchInfoSnapshot> result = matches
                .Where(m => string.IsNullOrEmpty(matchNameFilter) || m.snapshot.name.Contains(matchNameFilter))
                .Where(m => !(filterOutPrivateMatchesFromResults && m.snapshot.isPrivate))
                .Skip(startPageNumber * resultPageSize).Take(resultPageSize)
                .Select(m => m.snapshot).ToList();
            return Reply(() => callback?.Invoke(true, string.Empty, result));
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            HostedMatch match = Find(netId);
            string error = match == null ? "Match not found" : match.password != (matchPassword ?? string.Empty) ? "Wrong password" : match.nodes.Count >= match.snapshot.maxSize ? "Match is full" : null;
            MatchInfo info = error == null ? Join(match) : null;
            return Reply(() => callback?.Invoke(error == null, error ?? string.Empty, info));
        }

        public Coroutine DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback)
        {
            bool found = matches.Remove(Find(netId));
            return Reply(() => callback?.Invoke(found, found ? string.Empty : "Match not found"));
        }

        public Coroutine DropConnection(NetworkID netId, NodeID dropNodeId, int requestDomain, BasicResponseDelegate callback)
        {
            HostedMatch match = Find(netId);
            bool found = match != null && match.nodes.Remove(dropNodeId);
            if (found)
            {
                match.snapshot.currentSize = match.nodes.Count;
                if (match.nodes.Count == 0)
                {
                    matches.Remove(match);
                }
            }
            return Reply(() => callback?.Invoke(found, found ? string.Empty : "Connection not found"));
        }

        private static HostedMatch Find(NetworkID netId)
        {
            return matches.FirstOrDefault(m => m.snapshot.networkId == netId);
        }

        private static MatchInfo Join(HostedMatch match)
        {
            var node = (NodeID)nextNodeId++;
            match.nodes.Add(node);
            match.snapshot.currentSize = match.nodes.Count;
            return new MatchInfo { address = match.host.address, port = match.host.port, networkId = match.snapshot.networkId, nodeId = node };
        }

        private Coroutine Reply(Action answer)
        {
            return StartCoroutine(AnswerNextFrame(answer));
        }

        private static IEnumerator AnswerNextFrame(Action answer)
        {
            yield return null;
            answer();
        }
    }
}
