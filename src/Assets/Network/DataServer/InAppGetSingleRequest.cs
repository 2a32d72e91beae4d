/*
 * Fetches one in-app item by its string id from the data server with a blocking GET. The reply is
 * parsed into InAppGetSingleResponse, and the HTTP status and headers are attached.
 */
namespace Assets.Network.DataServer
{
    public class InAppGetSingleRequest : DSRequestBase<InAppGetSingleResponse>
    {
        private readonly string inAppId;

        private const string RequestUrl = "http://{0}:{1}/api/inApp/get/{2}";

        public InAppGetSingleRequest(string inAppId)
        {
            this.inAppId = inAppId;
        }

        protected override InAppGetSingleResponse PerformRequest(int timeout)
        {
            // A null or empty inAppId is rejected here along with missing connection settings. In
            // that case a local NoDataServerError response is returned and nothing is sent.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token) || string.IsNullOrEmpty(inAppId))
            {
                DataServerManager.LogError("InAppGetSingle error: Ip, Port, Token or inAppId did not set.");
                return new InAppGetSingleResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "InAppGetSingle error: Ip, Port, Token or inAppId did not set.",
                };
            }

            // string.Format places inAppId into the path unchanged. For example, "gold_pack"
            // produces /api/inApp/get/gold_pack.
            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Get(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port, inAppId), DataServerManager.VersionAndTokenHeader, timeout);

            // Status and headers are copied onto the parsed object, so IsOk can check both the
            // HTTP code and the server code.
            InAppGetSingleResponse result = Deserialize<InAppGetSingleResponse>(webResponse.Content);
            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
