/*
 * Fetches player data. GetPlayerInfoRequest reads the logged-in player and also unpacks the reward
 * messages embedded in it, while GetPlayerInfoByTokenRequest reads another player addressed by
 * token in the URL path. Both check the address and token, make one blocking GET with the
 * version-and-token header, parse the result, and copy the HTTP status and headers for the retry
 * loop.
 */
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;

namespace Assets.Network.DataServer
{
    public class GetPlayerInfoRequest : DSRequestBase<PlayerInfoResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/player/get";

        protected override PlayerInfoResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                string.IsNullOrEmpty(DataServerManager.Token) )
            {
                DataServerManager.LogError("GetPlayerInfo error: Ip, Port or Token did not set.");
                return new PlayerInfoResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetPlayerInfo error: Ip, Port or Token did not set."
                };
            }

            string url = string.Format(RequestUrl,DataServerManager.Ip,DataServerManager.Port);


            var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);

            var responseObject = Deserialize<PlayerInfoResponse>(response.Content);
            // The list is created whenever data exists, so callers get an empty list rather than
            // null when there are no messages.
            if (responseObject.data != null) responseObject.data.deserializeMessages = new List<RewardMessage>();
            if (responseObject.data?.messages != null)
                foreach (var messageDataInPlayerInfo in responseObject.data.messages)
                {
                    // Each message's content is itself a JSON string holding a list of
                    // RewardMessage, which is parsed in a second pass. Empty content is skipped.
                    if(string.IsNullOrEmpty(messageDataInPlayerInfo.content))
                        continue;
                    // Content that fails to parse gives an empty list from Deserialize's fallback
                    // and a logged error, so only that message's rewards are missing.
                    responseObject.data.deserializeMessages.AddRange(Deserialize<List<RewardMessage>>(messageDataInPlayerInfo.content));
                }

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }

           
    }
    public class GetPlayerInfoByTokenRequest : DSRequestBase<PlayerInfoResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/player/get/{2}";

        private readonly string playerToken;

        public GetPlayerInfoByTokenRequest(string playerToken)
        {
            this.playerToken = playerToken;
        }

        protected override PlayerInfoResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                string.IsNullOrEmpty(DataServerManager.Token) || string.IsNullOrEmpty(playerToken))
            {
                DataServerManager.LogError("GetPlayerInfo error: Ip, Port, Token or playerToken did not set.");
                return new PlayerInfoResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetPlayerInfo error: Ip, Port, Token or playerToken did not set."
                };
            }

            // playerToken is placed into the path exactly as given.
            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port, playerToken);

            var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);
            // Unlike the request above, messages are not unpacked here, so deserializeMessages is
            // left as parsed.
            var responseObject = Deserialize<PlayerInfoResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }
    }
}
