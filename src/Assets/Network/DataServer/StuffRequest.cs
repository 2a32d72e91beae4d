/*
 * Authenticated item calls on DSRequestBase: buying a number of one item type, listing all item
 * types, reading one type by id, and opening a case by type id. Each PerformRequest checks the
 * manager's address and token, formats the URL with any id in the path, and makes one blocking
 * call with the version-and-token header. It then parses the body with Deserialize and copies the
 * HTTP status and headers onto the result, so PerformReliableRequest can decide whether to retry
 * on the next server. Missing setup yields a NoDataServerError response without any network call.
 */
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using TelraRio.GlobalComponent;
using TelraRio.Network;

namespace Assets.Network.DataServer
{
    public class StuffBuyRequest : DSRequestBase<StuffBuyResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/stuff/buy";

        private readonly int stuffTypeId;
        private readonly int count;

        public StuffBuyRequest(int stuffTypeId, int count)
        {
            this.stuffTypeId = stuffTypeId;
            this.count = count;
        }

        protected override StuffBuyResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                 string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("StuffBuy error: Ip, Port or Token did not set.");
                return new StuffBuyResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "StuffBuy error: Ip, Port or Token did not set."
                };
            }

            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port);

            // Both values are sent as strings; for example, stuffTypeId 7 and count 3 become "7"
            // and "3".
            var body = new Dictionary<string, string> {{"stuffTypeId", stuffTypeId.ToString()}, { "count", count.ToString()} };

            // count is passed through unchecked, so zero or negative values reach the server.
            var response = BlockingRequest.Post(url, DataServerManager.VersionAndTokenHeader, body, timeout);
            var responseObject = Deserialize<StuffBuyResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }
    }

    public class GetAllStuffsRequest : DSRequestBase<GetStuffInfoResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/stuffType/getAll";

        public GetAllStuffsRequest()
        {
        }

        protected override GetStuffInfoResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                 string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("GetAllStuffs error: Ip, Port or Token did not set.");
                return new GetStuffInfoResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetAllStuffs error: Ip, Port or Token did not set."
                };
            }

            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port);

            // GetAllStuffsRequest and StuffByIdRequest share GetStuffInfoResponse, so both are
            // parsed into the same result type.
            var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);
            var responseObject = Deserialize<GetStuffInfoResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }
    }

    public class StuffByIdRequest : DSRequestBase<GetStuffInfoResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/stuffType/get/{2}";

        private readonly int id;

        public StuffByIdRequest(int id)
        {
            this.id = id;
        }

        protected override GetStuffInfoResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                 string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("GetStuffById error: Ip, Port or Token did not set.");
                return new GetStuffInfoResponse()
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetStuffById error: Ip, Port or Token did not set."
                };
            }

            // id becomes the last path segment; for example, 42 gives .../api/stuffType/get/42.
            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port, id);


            var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);
            var responseObject = Deserialize<GetStuffInfoResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }

  
    }

    public class OpenCaseRequest : DSRequestBase<OpenCaseResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/stuff/open/{2}";

        private readonly int typeId;

        public OpenCaseRequest(int typeId)
        {
            this.typeId = typeId;
        }

        protected override OpenCaseResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 ||
                 string.IsNullOrEmpty(DataServerManager.Token))
            {
                DataServerManager.LogError("OpenCase error: Ip, Port or Token did not set.");
                // This early response carries only the code, without a message.
                return new OpenCaseResponse() { code = DSResponseCode.NoDataServerError } ;
            }

            string url = string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port, typeId);

            var response = BlockingRequest.Get(url, DataServerManager.VersionAndTokenHeader, timeout);

            // Only OpenCaseRequest checks the transport error. Any value other than NoError
            // returns ConnectionError without parsing and without copying a status or headers.
            if (response.Error != BlockingRequest.ErrorType.NoError)
                return new OpenCaseResponse() { code = DSResponseCode.ConnectionError };

            // This point is reached only after a transport success, and the body is then parsed as
            // in the other requests.
            var responseObject = Deserialize<OpenCaseResponse>(response.Content);

            responseObject.httpCode = response.StatusCode;
            responseObject.headers = response.Headers;

            return responseObject;
        }


    }
}
