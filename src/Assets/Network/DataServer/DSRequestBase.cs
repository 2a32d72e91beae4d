/*
 * Runs one data-server call with retries. A subclass's PerformRequest makes a single blocking
 * attempt with a given timeout, and PerformReliableRequest repeats it over a fixed timeout list,
 * moving DataServerManager to the next server after each failed attempt. If the manager is not
 * marked connected, or every attempt fails, the request object is queued in DataServerManager. It
 * is later re-run through RetryReliableRequest with the callback it stored. Deserialize turns
 * response bodies into typed objects under the manager's shared lock.
 */
using System;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using Newtonsoft.Json;
using UnityEngine;

namespace Assets.Network.DataServer
{
    public abstract class DSRequestBase<T> : DSRequest where T:DSResponseBase
    {
        /// <summary>
        /// There is one attempt per entry, so three attempts in all. The client's timeouts grow
        /// from 6000 to 14000, while the server uses 15000 each time.
        /// </summary>
        private readonly int[] clientReconnectTimeouts = {6000, 10000, 14000};
        private readonly int[] serverReconnectTimeouts = {15000, 15000, 15000};

        private int[] _reconnectTimeouts;

        private int[] reconnectTimeouts
        {
            get
            {
                // The list is picked once per request object from ConnectManager's role and then
                // kept, so a retried request uses the same list.
                if(_reconnectTimeouts == null)
                {
                    _reconnectTimeouts = ConnectManager.Instance.IsServer ? serverReconnectTimeouts : clientReconnectTimeouts;
                }

                return _reconnectTimeouts;
            }
        }


        /// <summary>
        /// Implementations must copy the HTTP status into httpCode, because the loop below treats
        /// anything other than OK as a failed attempt.
        /// </summary>
        protected abstract T PerformRequest(int timeout);

        private Action<T> _callback;

        public void PerformReliableRequest(Action<T> callback, bool forced = false)
        {
            _callback = callback;

            // forced skips this check. Cached requests are re-run with forced false, so they wait
            // again if the manager is still marked disconnected.
            if (!DataServerManager.DataSereverConnected && !forced)
            {
                DataServerManager.CacheRequest(this);
                return;
            }

            T dsResponseBase = null;
            // Example with client timeouts: attempt 1 (6000) fails and the server switches;
            // attempt 2 (10000) returns OK, so the loop stops without a further switch.
            for(int i = 0; i < reconnectTimeouts.Length; i++)
            {
                dsResponseBase = PerformRequest(reconnectTimeouts[i]);

                if (dsResponseBase.httpCode == HttpStatusCode.OK)
                {
                    break;
                }
                // This also runs after the last failed attempt, before the failure handling below.
                DataServerManager.SwitchToNextDataServer();
            }

            if (dsResponseBase.httpCode != HttpStatusCode.OK)
            {
                DataServerManager.CacheRequest(this);
                DataServerManager.DataServerConnectionFailed();
                return;
            }

            
            // A response with HTTP OK but an error body is only logged, and the callback still
            // receives it.
            if (!dsResponseBase.IsOk)
            {
                DataServerManager.Log(GetType().Name + " error. " + dsResponseBase.GetErrorMessage());
            }

            if (callback != null)
                callback.Invoke(dsResponseBase);
        }

        protected T2 Deserialize<T2>(string json) where T2:class,new()
        {
            if (string.IsNullOrEmpty(json))
                return new T2();

            T2 result;

            lock (DataServerManager.syncRoot)
            {
                try
                {
                    // Empty arrays are read as null; string values, skipped whole by the pattern, are kept as sent.
                    string jsonWithNullArrays = Regex.Replace(json, @"""(?:[^""\\]|\\.)*""|\[\]", match => match.Value == "[]" ? "null" : match.Value);
                    // Example of the replacement above: {"a":[],"b":"[]"} becomes
                    // {"a":null,"b":"[]"}, and "[ ]" with a space is not matched. The shared
                    // serializer then throws on any property with no matching member.
                    result = DataServerManager.jsonSerializer.Deserialize(new JsonTextReader(new StringReader(jsonWithNullArrays)), typeof (T2)) as T2;
                }
                catch (Exception ex)
                {
                    // Any parse failure, including an unexpected member, yields a
                    // default-constructed object rather than null.
                    result = new T2();
                    DataServerManager.LogError(ex.Message + "\n" + ex.StackTrace);
                }
            }

            return result;
        }


        public void RetryReliableRequest()
        {
            PerformReliableRequest(_callback);
        }

    }
}
