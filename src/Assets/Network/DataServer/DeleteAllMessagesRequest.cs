/*
 * Asks the data server to delete all messages with a blocking GET to the deleteAll endpoint. The
 * server address, port and header come from DataServerManager. The parsed reply comes back with
 * the HTTP status and headers attached.
 */
namespace Assets.Network.DataServer
{
    public class DeleteAllMessagesRequest : DSRequestBase<DeleteAllMessagesResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/message/deleteAll";

        protected override DeleteAllMessagesResponse PerformRequest(int timeout)
        {
            // Without an address, port or token, nothing is sent. A local NoDataServerError
            // response is returned, and IsOk is false for it.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("DeleteAllMessages error: Ip, Port or Token did not set.");
                return new DeleteAllMessagesResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "DeleteAllMessages error: Ip, Port or Token did not set.",
                };
            }

            // This is a plain GET with no body; the token header is the only per-player data sent.
            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Get(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port), DataServerManager.VersionAndTokenHeader, timeout);

            // Parsing builds a new response object, so the HTTP fields are set on it afterwards.
            DeleteAllMessagesResponse result = Deserialize<DeleteAllMessagesResponse>(webResponse.Content);
            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
