/*
 * Posts a caller-supplied JSON body to the data server's player updateAll endpoint with a blocking
 * request. The server address, port and header come from DataServerManager. The parsed reply
 * carries the HTTP status and headers.
 */
namespace Assets.Network.DataServer
{
    public class UpdateAllPlayersRequest : DSRequestBase<UpdateAllPlayersResponse>
    {
        /// <summary>
        /// Sent as the request body unchanged; this request does not build or check the JSON.
        /// </summary>
        private readonly string bodyJson;

        private const string RequestUrl = "http://{0}:{1}/api/player/updateAll";

        public UpdateAllPlayersRequest(string bodyJson)
        {
            this.bodyJson = bodyJson;
        }

        protected override UpdateAllPlayersResponse PerformRequest(int timeout)
        {
            // The request is refused locally if the body is null or empty, or if any connection
            // setting is missing. The result is a NoDataServerError response whose IsOk is false.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token) || string.IsNullOrEmpty(bodyJson))
            {
                DataServerManager.LogError("UpdateAllPlayers error: Ip, Port, Token or body did not set.");
                return new UpdateAllPlayersResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "UpdateAllPlayers error: Ip, Port, Token or body did not set.",
                };
            }

            // Waits until the reply arrives or the timeout expires.
            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Post(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port),
                    DataServerManager.VersionAndTokenHeader,
                    bodyJson,
                    timeout);

            // Deserialize creates the response object, so the HTTP fields can only be set after
            // this line.
            UpdateAllPlayersResponse result = Deserialize<UpdateAllPlayersResponse>(webResponse.Content);
            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
