/*
 * Registers a new player with one GET to the register endpoint that carries only the Version
 * header, so it needs an address but no stored token. DataServerManager.RegisterPlayer runs it
 * forced.
 */
using System;
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;

namespace Assets.Network.DataServer
{
    public class PlayerRegisterRequest: DSRequestBase<PlayerRegisterResponse>
    {
        private const string DataServerLoginCall = "http://{0}:{1}/security/register";

        protected override PlayerRegisterResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0) 
            {
                DataServerManager.LogError("PlayerRegisterRequest error: Ip or Port did not set.");
                return new PlayerRegisterResponse { code = DSResponseCode.NoDataServerError, message = "PlayerRegisterRequest error: Ip or Port did not set." };
            }

            string url = string.Format(DataServerLoginCall,DataServerManager.Ip,DataServerManager.Port);

            var header = new Dictionary<string, string>
            {
                {"Version", ConnectManager.Instance.DataServerCompatibleApiVersion}
            };

            var response = BlockingRequest.Get(url, header, timeout);

            var responseObject = Deserialize<PlayerRegisterResponse>(response.Content);
            // The status and headers are copied on so PerformReliableRequest can judge the attempt
            // and move to the next server on failure.
            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }
    }
}
