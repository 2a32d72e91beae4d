/*
 * Fetches all messages from the data server with a blocking GET. Each message's text is a JSON
 * list of reward messages, and these lists are decoded and merged into one rewardMessages list on
 * the response. The HTTP status and headers are attached last.
 */
using System.Collections.Generic;

namespace Assets.Network.DataServer
{
    public class GetAllMessagesRequest : DSRequestBase<GetMessagesResponse>
    {
        private const string RequestUrl = "http://{0}:{1}/api/message/getAll";

        protected override GetMessagesResponse PerformRequest(int timeout)
        {
            if (string.IsNullOrEmpty(DataServerManager.Ip) || DataServerManager.Port == 0 || string.IsNullOrEmpty(DataServerManager.Token))
            {
                // Returns a local NoDataServerError response without contacting the server; IsOk
                // is false for it.
                DataServerManager.LogError("GetMessages error: Ip, Port, Token or inAppId did not set.");
                return new GetMessagesResponse
                {
                    code = DSResponseCode.NoDataServerError,
                    message = "GetMessages error: Ip, Port, Token or inAppId did not set.",
                };
            }

            TelraRio.GlobalComponent.BlockingRequest.Response webResponse =
                TelraRio.GlobalComponent.BlockingRequest.Get(string.Format(RequestUrl, DataServerManager.Ip, DataServerManager.Port), DataServerManager.VersionAndTokenHeader, timeout);

            GetMessagesResponse result = Deserialize<GetMessagesResponse>(webResponse.Content);

            // Each entry's message text is parsed as a list of RewardMessage, and the results are
            // added in entry order. For example, one entry holding two rewards plus one empty
            // entry gives two reward messages.
            if (result.data != null)
            {
                for (int i = 0; i < result.data.Length; i++)
                {
                    // Empty or null message texts are skipped rather than parsed.
                    if (string.IsNullOrEmpty(result.data[i].message))
                    {
                        continue;
                    }

                    result.rewardMessages.AddRange(Deserialize<List<RewardMessage>>(result.data[i].message));
                }
            }

            // These fields are set after the reward messages are merged, on the object created by
            // Deserialize.
            result.httpCode = webResponse.StatusCode;
            result.headers = webResponse.Headers;
            return result;
        }
    }
}
