/*
 * Posts a caller-supplied JSON body to the data server's message addAll endpoint. The server
 * address, port and version/token header are read from the static DataServerManager. The parsed
 * reply comes back with the HTTP status and headers attached.
 */
namespace Assets.Network.DataServer
{
    public class AddAllMessagesRequest : DSRequestBase<AddAllMessagesResponse>
    {
        private readonly string bodyJson;

        private const string RequestUrl = "http://{0}:{1}/api/message/addAll";

        public AddAllMessagesRequest(string bodyJson)
        {
            this.bodyJson = bodyJson;
        }

        protected override AddAllMessagesResponse PerformRequest(int timeout)
        {
            // If the address, port, token or body is missing, no request is sent. The caller gets
            // a local NoDataServerError response instead, and its httpCode stays at its default,
            // so IsOk is false.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token) || string.IsNullOrEmpty(bodyJson))
            {
                DataServerManager.LogError("AddAllMessages error: Ip, Port, Token or body did not set.");
                return new AddAllMessagesResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "AddAllMessages error: Ip, Port, Token or body did not set.",
                };
            }

            // This call blocks until the server replies or the timeout runs out. The body is sent
            // exactly as given, without any checking.
            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Post(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port), 
                    DataServerManager.VersionAndTokenHeader, 
                    bodyJson, 
                    timeout);

            // Status and headers are set only after the content is parsed, because deserializing
            // creates a new response object.
            AddAllMessagesResponse result = Deserialize<AddAllMessagesResponse>(webResponse.Content);
            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
