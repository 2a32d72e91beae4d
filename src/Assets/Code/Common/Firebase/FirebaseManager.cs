/*
 * Talks to an HTTP function endpoint. UpdateDataServers and UpdateKnownServers fetch lists, and
 * Update posts this game server's own ServerInfo on a timer while it runs as server. Every call
 * goes through Call, which runs a blocking request on a thread-pool task and returns a Request at
 * once; the task sets Result a single time, and keepWaiting then turns false. A response always
 * comes back as a JSON list, and RequestResult tells an HTTP failure apart from a body that is not
 * a list of the expected type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Code.Common.Firebase
{
    /// <summary>
    /// Client of the cloud functions: the data-server list, the game-server list, and a game
    /// server's update of itself. A call is {FunctionsUrl}/{function name} with the FuncToken
    /// header; a coroutine yields on the returned request until its Result is set.
    /// </summary>
    public class FirebaseManager : MonoBehaviour
    {
        #region Types

        /// <summary>
        /// InternetError covers any response whose status is not OK, not only a lost connection;
        /// JsonParseError means an OK body that did not parse as a list.
        /// </summary>
        public enum RequestResult
        {
            Ok,
            InternetError,
            JsonParseError
        }

        public class DataServerInfo
        {
            public string ip;
            public int port;
            public string version;
            public float load;
        }

        public class ServerInfo : IComparable<ServerInfo>
        {
            public string id;
            public string ip;
            public int port;
            public string title;
            public int clients;
            public int maxClients;
            /// <summary>
            /// Starts as an empty list, so an object built without this field, or parsed from JSON
            /// that lacks it, still has a list.
            /// </summary>
            public List<string> compatible_versions = new List<string>();

            /// <summary>
            /// Derived from clients and maxClients, so it is left out of the posted JSON and
            /// ignored when parsing.
            /// </summary>
            [JsonIgnore]
            public bool IsFull
            {
                get { return clients >= maxClients; }
            }

            /// <summary>
            /// Servers with room come first, the least loaded first.
            /// </summary>
            public int CompareTo(ServerInfo other)
            {
                // Example: A with 3 of 10 and B with 10 of 10; A has room and B is full, so A
                // sorts first. Two servers with room at 2 and 5 clients order by count, 2 first. A
                // count above maxClients also counts as full.
                if (IsFull != other.IsFull)
                    return IsFull ? 1 : -1;
                return clients.CompareTo(other.clients);
            }
        }

        public class RequestInfo<T>
        {
            public RequestResult resultInfo;
            public List<T> result;
        }

        public class Request<T> : CustomYieldInstruction
        {
            /// <summary>
            /// Written by the worker task and polled by the main thread every frame; volatile keeps
            /// the polling read from missing the task's write.
            /// </summary>
            private volatile RequestInfo<T> result;

            public RequestInfo<T> Result
            {
                get { return result; }
                set { result = value; }
            }

            /// <summary>
            /// A coroutine that yields on this resumes on the first frame after the task has stored
            /// a RequestInfo, whether that RequestInfo reports success or failure.
            /// </summary>
            public override bool keepWaiting
            {
                get { return result == null; }
            }
        }

        #endregion

        // Timeout of every call, ms.
        public static int PingTimeout = 5000;

        private static FirebaseManager instance;

        /// <summary>
        /// The lookup is cached; FindObjectOfType runs again only while the cached reference is
        /// null or its object destroyed, which Unity's overloaded truth test reports as false.
        /// </summary>
        public static FirebaseManager Instance
        {
            get
            {
                if (!instance)
                    instance = FindObjectOfType<FirebaseManager>();
                return instance;
            }
        }

        public string FunctionsUrl = "http://127.0.0.1:8090";
        public string GetServerListFunction = "getServerList";
        public string GetDataServerListFunction = "getDataServerList";
        public string UpdateServerFunction = "updateServer";
        public string FuncToken;
        /// <summary>
        /// Both in seconds. UpdateInterval is the longest gap between posts;
        /// ClientsCountUpdateInterval is the shortest gap after which a changed client count causes
        /// an early post.
        /// </summary>
        public float UpdateInterval = 20;
        public float ClientsCountUpdateInterval = 5;

        /// <summary>
        /// Made once per component, as 32 hex digits without dashes ("N" format), so every post
        /// from this instance carries the same id.
        /// </summary>
        private readonly string serverId = Guid.NewGuid().ToString("N");
        private float updateTimer;
        private float clientsCountTimer;
        /// <summary>
        /// No real count equals -1, and both timers start at 0, so the first frame that passes the
        /// server check posts at once.
        /// </summary>
        private int sentClientsCount = -1;

        public Request<DataServerInfo> UpdateDataServers()
        {
            return Call<DataServerInfo>(GetDataServerListFunction, null);
        }

        public Request<ServerInfo> UpdateKnownServers()
        {
            return Call<ServerInfo>(GetServerListFunction, null);
        }

        /// <summary>
        /// A running game server publishes itself every UpdateInterval, and within
        /// ClientsCountUpdateInterval when its client count changes.
        /// </summary>
        private void Update()
        {
            // Only a running server posts; while this returns early the timers are not
            // decremented, so they resume where they stopped.
            if (!ClientManager.IsNetworkActiv || !ConnectManager.Instance.IsServer)
                return;

            updateTimer -= Time.deltaTime;
            clientsCountTimer -= Time.deltaTime;
            // The local player's own connection is not counted, so a host with two remote players
            // reports 2.
            int clients = ClientManager.Instance.NetworkClients.Count(client => !client.isLocalPlayer);
            // Skips unless the full interval has run out, or the count changed and the short timer
            // has run out. Example with 20 and 5: a player joins 3 s after a post, so the post
            // comes at 5 s; with no change the next is at 20 s.
            if (updateTimer > 0 && (clientsCountTimer > 0 || clients == sentClientsCount))
                return;

            // Both timers restart on every post, so an early post also pushes the periodic one a
            // full UpdateInterval later.
            updateTimer = UpdateInterval;
            clientsCountTimer = ClientsCountUpdateInterval;
            sentClientsCount = clients;

            var manager = NetworkManager.singleton;
            // The current version is appended to CompatibleVersions, so the posted list always
            // contains it.
            var info = new ServerInfo
            {
                id = serverId,
                ip = manager.networkAddress,
                port = manager.networkPort,
                title = ConnectManager.Instance.ServerTitle,
                clients = clients,
                // With auto-disconnect one connection is reserved for refusing a player (ConfigReader).
                maxClients = ClientManager.Instance.UseAutoDisconnect ? manager.maxConnections - 1 : manager.maxConnections,
                compatible_versions = ConnectManager.Instance.CompatibleVersions.Append(ConnectManager.Instance.CurrentVersion).ToList()
            };
            // The returned Request is dropped, so a failed post is neither reported nor retried
            // before the next timer expiry.
            Call<ServerInfo>(UpdateServerFunction, JsonConvert.SerializeObject(info));
        }

        /// <summary>
        /// Returns at once while the request runs on a thread-pool task; read Result only after
        /// keepWaiting has turned false.
        /// </summary>
        private Request<T> Call<T>(string function, string body)
        {
            var request = new Request<T>();
            // The url and headers are built on the calling thread, so later changes to
            // FunctionsUrl or FuncToken do not affect a call already in flight.
            string url = FunctionsUrl.TrimEnd('/') + "/" + function;
            var headers = new Dictionary<string, string> { { "FuncToken", FuncToken } };
            Task.Run(() =>
            {
                // A null body selects GET and any other body, even an empty one, selects POST;
                // both use PingTimeout as read when the task runs.
                var response = body == null
                    ? BlockingRequest.Get(url, headers, PingTimeout)
                    : BlockingRequest.Post(url, headers, body, PingTimeout);
                // Starts as InternetError, so a response that is not OK falls through with result
                // left null.
                var info = new RequestInfo<T> { resultInfo = RequestResult.InternetError };
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // The endpoint must answer with a JSON array; a single object throws a
                        // JsonException here and is reported as JsonParseError.
                        info.result = JsonConvert.DeserializeObject<List<T>>(response.Content);
                        info.resultInfo = RequestResult.Ok;
                    }
                    catch (JsonException)
                    {
                        info.resultInfo = RequestResult.JsonParseError;
                    }
                }
                // Assigned last, after resultInfo and result are final, so the main thread never
                // sees a half-filled RequestInfo.
                request.Result = info;
            });
            return request;
        }
    }
}
