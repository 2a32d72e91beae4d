/*
 * Two authenticated in-app purchase calls built on DSRequestBase: one registers a receipt by POST
 * and one fetches all records by GET. Each PerformRequest checks the manager's address and token,
 * formats the URL and makes one blocking call with the version-and-token header. It then parses
 * the body and copies the HTTP status and headers onto the result for the retry loop.
 */
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;

namespace Assets.Network.DataServer
{
    public class InAppRegisterRequest : DSRequestBase<InAppRegisterResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/inApp/register";

        private readonly string receipt;

        public InAppRegisterRequest(string receipt)
        {
            this.receipt = receipt;
        }

        protected override InAppRegisterResponse PerformRequest(int timeout)
        {
            // Missing setup returns an error object without any network call, and an empty receipt
            // is rejected here too.
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                string.IsNullOrEmpty(DataServerManager.Token) || string.IsNullOrEmpty(receipt))
            {
                DataServerManager.LogError("InAppRegister error: Ip, Port, Token or receipt did not set.");
                return new InAppRegisterResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "InAppRegister error: Ip, Port, Token or receipt did not set."
                };
            }

            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port);

            // The receipt string is sent as the body exactly as given.
            var response = BlockingRequest.Post(url, DataServerManager.VersionAndTokenHeader, receipt, timeout);
            var responseObject = Deserialize<InAppRegisterResponse>(response.Content);

            // PerformReliableRequest decides between retry and success from httpCode, so it must
            // be set on every parsed result.
            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }


    }
    public class InAppGetAllRequest : DSRequestBase<InAppGetAllResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/inApp/getAll";

        public InAppGetAllRequest()
        {
        }

        protected override InAppGetAllResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("InAppGetAll error: Ip, Port or Token did not set.");
                return new InAppGetAllResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "InAppGetAll error: Ip, Port or Token did not set."
                };
            }

            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port);

           var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);
            // An empty body parses to a default object through Deserialize's empty-input path.
            var responseObject = Deserialize<InAppGetAllResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }


    }
}
