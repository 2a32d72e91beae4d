/*
 * Requests a single timed reward by numeric id from the data server with a blocking GET. The
 * parsed reply carries the reward data along with the HTTP status and headers.
 */
using UnityEngine;

namespace Assets.Network.DataServer
{
    public class GetTimedRewardRequest : DSRequestBase<TimedRewardResponse>
    {
        /// <summary>
        /// Inserted into the URL path as given; any int is accepted.
        /// </summary>
        private readonly int id;

        private const string RequestUrl = "http://{0}:{1}/api/player/reward/{2}";

        public GetTimedRewardRequest(int id)
        {
            this.id = id;
        }

        protected override TimedRewardResponse PerformRequest(int timeout)
        {
            // Only the connection settings are checked; the id itself is not validated, so 0 or a
            // negative id is still sent.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("GetTimedReward error: Ip, Port, Token or reward id did not set.");
                return new TimedRewardResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetTimedReward error: Ip, Port, Token or reward id did not set.",
                };
            }

            // For example, id 5 produces the path /api/player/reward/5 on the configured address
            // and port.
            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Get(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port, id), DataServerManager.VersionAndTokenHeader, timeout);

            // HTTP status and headers are added to the parsed object afterwards.
            TimedRewardResponse result = Deserialize<TimedRewardResponse>(webResponse.Content);

            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
