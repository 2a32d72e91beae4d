/*
 * Logs in to the data server by posting the login type, the external token and an optional service
 * account id to the login endpoint. On success it stores the returned auth token in
 * DataServerManager, so later authenticated requests have their header.
 * DataServerManager.LogInDataServer runs it forced.
 */
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;
using UnityEngine;

namespace Assets.Network.DataServer
{
    public class LoginDataServerRequest: DSRequestBase<LoginResponse>
    {
        private const string DataServerLoginCall = "http://{0}:{1}/security/login";

        private readonly string googleToken;
        private readonly DataServerLoginType loginType;
        private readonly string serviceAccountId;
        private readonly string authToken;

        public LoginDataServerRequest(string googleToken, DataServerLoginType loginType = DataServerLoginType.GooglePlay, string serviceAccountId = null, string authToken = null)
        {
            this.googleToken = googleToken;
            this.loginType = loginType;
            this.serviceAccountId = serviceAccountId;
            this.authToken = authToken;
        }

        protected override LoginResponse PerformRequest(int timeout)
        {
            // No stored token is needed here, only an address and the external token.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || 
                string.IsNullOrEmpty(googleToken))
            {
                DataServerManager.LogError("LogInDataServer error: Ip, Port or GoogleToken did not set.");
                return new LoginResponse() { code = DSResponseCode.NoDataServerError, message = "LogInDataServer error: Ip, Port or GoogleToken did not set." };
            }
            // The headers are built locally because VersionAndTokenHeader does not exist until a
            // token has been stored. An existing authToken is added when one is given.
            var headers = new Dictionary<string, string>
            {
                {"Version", ConnectManager.Instance.DataServerCompatibleApiVersion}
            };
            if(!string.IsNullOrEmpty(authToken))
                headers.Add("AuthToken", authToken);

            string url = string.Format(DataServerLoginCall,DataServerManager.Ip,DataServerManager.Port);

            // loginType is sent by its enum name, for example GooglePlay, and serviceAccountId may
            // be null.
            var body = new Dictionary<string, string>
            {
                { "type",loginType.ToString()},
                { "token", googleToken },
                { "serviceAccountId", serviceAccountId }
            };


            var response = BlockingRequest.Post(url, headers, body, timeout);


            var responseObject = Deserialize<LoginResponse>(response.Content);
            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            // Only a response that reports IsOk replaces the stored token; a failed login leaves
            // the previous one in place.
            if (responseObject.IsOk)
            {
                DataServerManager.SetToken(responseObject.data.authToken);
            }

            return responseObject;
        }
    }
}
