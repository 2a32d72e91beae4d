/*
 * Holds the static data-server state that every request shares: the current address, tokens, a
 * rotating queue of candidate servers and a queue of requests waiting for a connection, all
 * guarded by syncRoot. SetDSList loads the candidates and SwitchToNextDataServer picks the next
 * usable one. Requests call SwitchToNextDataServer after each failed attempt, and
 * DataServerConnectionFailed once all attempts fail. That failure path clears the state and then
 * either reloads the server list and replays cached requests through RestartCachedTasks, or
 * disconnects the client. The static helpers at the end each build a request object and run it
 * through PerformReliableRequest.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Network.DataServer
{
    public class DataServerManager
    {
        /// <summary>
        /// DSRequestBase.Deserialize also takes this lock, so JSON parsing and changes to this
        /// state never overlap. C# locks are re-entrant, so a nested call on one thread, such as
        /// SwitchToNextDataServer calling DataServerConnectionFailed, does not block.
        /// </summary>
        public static readonly object syncRoot = new object();

        public static string Ip { get; private set; }
        public static int Port { get; private set; }
        public static string Token { get; private set; }
        public static string MasterToken { get; private set; }
        public static string ServiceAccountId { get; private set; }
        public static string PlayerId { get; private set; }

        /// <summary>
        /// PerformReliableRequest checks this for unforced requests. It is set true only after a
        /// successful server-list update.
        /// </summary>
        public static bool DataSereverConnected = false;

        /// <summary>
        /// This stays null until SetToken runs, and the authenticated request classes send it as
        /// their headers.
        /// </summary>
        public static Dictionary<string, string> VersionAndTokenHeader;

        /// <summary>
        /// MissingMemberHandling.Error makes a JSON property with no matching member throw, and
        /// Deserialize turns that into a default object.
        /// </summary>
        public static readonly JsonSerializer jsonSerializer =
            new JsonSerializer {MissingMemberHandling = MissingMemberHandling.Error};

        /// <summary>
        /// The queue is used as a ring: the chosen server is put back at the tail, so repeated
        /// switches cycle through all valid entries.
        /// </summary>
        public static Queue<FirebaseManager.DataServerInfo> dataServerList = 
            new Queue<FirebaseManager.DataServerInfo>();

        /// <summary>
        /// CacheRequest fills this queue and only RestartCachedTasks empties it.
        /// </summary>
        private static readonly Queue<DSRequest> cachedDSRequests =
            new Queue<DSRequest>();

        private static FirebaseManager.DataServerInfo curDataServer;


        public static void SwitchToNextDataServer()
        {
            Log("SwitchToNextDataServer");
            lock (syncRoot)
            {
                // Example: from the queue [A (wrong version), B, C], A is dequeued and rejected,
                // then B is dequeued and accepted. B is re-enqueued, giving [C, B], and becomes
                // the current address. An empty queue at the start gives null and so a failure.
                do
                {
                    curDataServer = dataServerList.Count > 0 ? dataServerList.Dequeue() : null;
                } while (dataServerList.Count > 0 && !isDSInfoOk(curDataServer));

                // An invalid server reaches this point only when the queue ran out during the
                // search, for example when the list holds a single invalid entry.
                if (dataServerList.Count <= 0 && !isDSInfoOk(curDataServer))
                {
                    // The failure path clears Ip and Port. After that, the request classes return
                    // NoDataServerError without making a network call.
                    DataServerConnectionFailed();
                    return;
                }

                dataServerList.Enqueue(curDataServer);
                Ip = curDataServer.ip;
                Port = curDataServer.port;
            }
            Log("Current dataserver: " + Ip + ":" + Port);

        }

        public static void CacheRequest(DSRequest request)
        {
            Log("CacheRequest " + request.GetType().Name);
            lock (syncRoot)
            {
                cachedDSRequests.Enqueue(request);
            }
        }
        public static void DataServerConnectionFailed()
        {
            Log("DataServerConnectionFailed");
            lock (syncRoot)
            {
                // Because the list is cleared, any switch before the list is reloaded also ends in
                // failure.
                DataSereverConnected = false;
                Ip = string.Empty;
                Port = 0;
                dataServerList.Clear();
            }
            
            // Recovery is handed to MainThreadExecuter. The server, and a client outside a network
            // scene, reload the list and replay cached requests on success. A client inside a
            // network scene is disconnected instead, and its cached requests stay queued.
            MainThreadExecuter.Instance.Run(() =>
            {
                if (ConnectManager.Instance.IsServer)
                {
                    ConnectManager.Instance.UpdateDataServerList(sucess =>
                    {
                        if (sucess)
                        {
                            // The flag is set before the replay, so replayed requests pass the
                            // connection check instead of being cached again.
                            DataSereverConnected = true;
                            RestartCachedTasks();
                        }
                        else
                        {
                            Debug.LogError("Error while updating data server list");
                        }
                    });
                }
                else if (NetworkSceneManager.IsOnNetScene)
                {
                    ConnectManager.Instance.Disconnect();
                }
                else
                {
                    ConnectManager.Instance.UpdateDataServerList(sucess =>
                    {
                        if(sucess)
                        {
                            DataSereverConnected = true;
                            RestartCachedTasks();
                        }
                        else
                        {
                            Debug.LogError("Error while updating data server list");
                        }
                    });
                }
            });
        }

        private static bool isDSInfoOk(FirebaseManager.DataServerInfo info)
        {
            // A server is usable only if it is non-null, has a non-empty ip and a non-zero port,
            // and has a version equal to ConnectManager's compatible API version.
            return info != null && !string.IsNullOrEmpty(info.ip) && info.port != 0  && info.version == ConnectManager.Instance.DataServerCompatibleApiVersion;
        }

        public static void RestartCachedTasks()
        {
            Debug.Log("RestartCachedTasks");
            lock (syncRoot)
            {
                // The whole queue is drained under the lock, and each request is retried through
                // ExternalThreadExecuter. A retry that fails again, or finds the manager
                // disconnected, re-enters the queue through CacheRequest.
                while (cachedDSRequests.Count > 0)
                {
                    var request = cachedDSRequests.Dequeue();
                    ExternalThreadExecuter.Instance.Run(() => { request.RetryReliableRequest(); } );
                }
            }
        }

       
        /// <summary>
        /// dsList must be non-null, since its Count is read first. The method replaces the
        /// candidates in list order, clears the address, then selects the first usable server; if
        /// none is usable, this ends in DataServerConnectionFailed.
        /// </summary>
        public static void SetDSList(List<FirebaseManager.DataServerInfo> dsList)
        {
            Log("Set dataserver list. Count: " + dsList.Count);
            lock (syncRoot)
            {
                Ip = string.Empty;
                Port = 0;
                dataServerList.Clear();
                dsList.ForEach(item => dataServerList.Enqueue(item));
            }

            SwitchToNextDataServer();
        }

        public static void SetToken(string token)
        {
            lock (syncRoot)
            {
                Token = token;
                // A new dictionary is built on every call, so a request already holding the
                // previous header object keeps the old token.
                VersionAndTokenHeader = new Dictionary<string, string>
                {
                    {"AuthToken", Token},
                    {"Version", ConnectManager.Instance.DataServerCompatibleApiVersion}
                };
            }
        }

        public static void SetMasterToken(string masterToken)
        {
            lock (syncRoot)
            {
                MasterToken = masterToken;
            }
        }

        public static void SetServiceAccountId(string serviceAccountId)
        {
            lock (syncRoot)
            {
                ServiceAccountId = serviceAccountId;
            }
        }

        public static void SetPlayerId(string id)
        {
            lock (syncRoot)
            {
                PlayerId = id;
            }
        }

        /// <summary>
        /// Registration is forced, so it runs even when the manager is not marked connected, and it
        /// needs no stored token.
        /// </summary>
        public static void RegisterPlayer(Action<PlayerRegisterResponse> callback = null)
        {
            var playerRegisterRequest = new PlayerRegisterRequest();
            playerRegisterRequest.PerformReliableRequest(callback, true);
        }

        public static void LogInDataServer(string googleToken, DataServerLoginType loginType = DataServerLoginType.GooglePlay, string serviceAccountId = null, int timeout = 10000,
            string authToken = null, Action<LoginResponse> callback = null)
        {
            var loginDataServerRequest = new LoginDataServerRequest(googleToken, loginType, serviceAccountId, authToken);
            // Login is forced as well. A successful response stores the returned auth token
            // through SetToken, and the unforced calls below depend on that token.
            loginDataServerRequest.PerformReliableRequest(callback, true);
        }

        /// <summary>
        /// This and the calls below are unforced: while disconnected they are cached and replayed
        /// by RestartCachedTasks with the same callback.
        /// </summary>
        public static void GetPlayerInfo(Action<PlayerInfoResponse> callback)
        {
            var request = new GetPlayerInfoRequest();
            request.PerformReliableRequest(callback, false);
        }
        public static void GetPlayerInfo(string playerToken, Action<PlayerInfoResponse> callback)
        {
            var request = new GetPlayerInfoByTokenRequest(playerToken);
            request.PerformReliableRequest(callback, false);
        }


        public static void StuffBuy(int stuffTypeId, int count, Action<StuffBuyResponse> callback)
        {
            var request = new StuffBuyRequest(stuffTypeId, count);
            request.PerformReliableRequest(callback, false);
        }

        public static void GetAllStuffs(Action<GetStuffInfoResponse> callback)
        {
            var request = new GetAllStuffsRequest();
            request.PerformReliableRequest(callback, false);
        }

        public static void GetStuffById(int id, Action<GetStuffInfoResponse> callback)
        {
            var request = new StuffByIdRequest(id);
            request.PerformReliableRequest(callback, false);
        }

        public static void OpenCase(int typeId, Action<OpenCaseResponse> callback)
        {
            var request = new OpenCaseRequest(typeId);
            request.PerformReliableRequest(callback, false);
        }

        public static void InAppRegister(string receipt, Action<InAppRegisterResponse> callback)
        {
            var request = new InAppRegisterRequest(receipt);
            request.PerformReliableRequest(callback, false);
        }

        public static void InAppGetAll(Action<InAppGetAllResponse> callback)
        {
            var request = new InAppGetAllRequest();
            request.PerformReliableRequest(callback, false);
        }

        public static void InAppGetSingle(string inAppId, Action<InAppGetSingleResponse> callback)
        {
            var request = new InAppGetSingleRequest(inAppId);
            request.PerformReliableRequest(callback, false);
        }

        public static void AddAllMessages(string bodyJson, Action<AddAllMessagesResponse> callback)
        {
            var request = new AddAllMessagesRequest(bodyJson);
            request.PerformReliableRequest(callback, false);
        }

        public static void UpdateAllPlayers(string bodyJson, Action<UpdateAllPlayersResponse> callback)
        {
            var request = new UpdateAllPlayersRequest(bodyJson);
            request.PerformReliableRequest(callback, false);
        }

        public static void GetAllMessages(Action<GetMessagesResponse> callback)
        {
            var request = new GetAllMessagesRequest();
            request.PerformReliableRequest(callback, false);
        }

        public static void DeleteAllMessages(Action<DeleteAllMessagesResponse> callback)
        {
            var request = new DeleteAllMessagesRequest();
            request.PerformReliableRequest(callback, false);
        }

        public static void GetTimedReward(int id, Action<TimedRewardResponse> callback)
        {
            var request = new GetTimedRewardRequest(id);
            request.PerformReliableRequest(callback, false);
        }

        public static void LogError(string message)
        {
            // Debug output goes through MainThreadExecuter because these helpers are called from
            // request code, which RestartCachedTasks runs through ExternalThreadExecuter.
            MainThreadExecuter.Instance.Run(() => { Debug.LogError(message);});
        }
        public static void Log(string message)
        {
            MainThreadExecuter.Instance.Run(() => { Debug.Log(message);});
        }
    }
}
