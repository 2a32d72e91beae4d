/*
 * Runs HTTP requests synchronously on one shared HttpClient whose own timeout is off, so each
 * call's millisecond timeout is enforced by a cancellation token that covers both the send and the
 * body read. Get and the two Post overloads only build the request message. Send adds the headers,
 * reads the whole body as text, copies the response and content headers, and always disposes of
 * the request. Network, cancellation and stream failures become a connection-error response; any
 * other exception reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace TelraRio.GlobalComponent
{
    /// <summary>
    /// Synchronous HTTP for worker threads. Never returns null: a failed transfer gives status 0,
    /// an empty body and Error = ConnectionError. Timeouts are in milliseconds.
    /// </summary>
    public static class BlockingRequest
    {
        public enum ErrorType
        {
            NoError,
            ConnectionError
        }

        public class Response
        {
            public string Content = string.Empty;
            public HttpStatusCode StatusCode;
            public WebHeaderCollection Headers = new WebHeaderCollection();
            public ErrorType Error;
        }

        /// <summary>
        /// One client is shared across calls, as HttpClient is meant to be reused; the infinite
        /// Timeout leaves all timing to each call's token.
        /// </summary>
        private static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static Response Get(string url, Dictionary<string, string> headers, int timeout)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url), headers, timeout);
        }

        public static Response Post(string url, Dictionary<string, string> headers, string body, int timeout)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, url);
            // A null body is sent as an empty string, with a UTF-8 JSON content type.
            request.Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/json");
            return Send(request, headers, timeout);
        }

        /// <summary>
        /// The fields are sent as one JSON object.
        /// </summary>
        public static Response Post(string url, Dictionary<string, string> headers, Dictionary<string, string> body, int timeout)
        {
            return Post(url, headers, JsonConvert.SerializeObject(body), timeout);
        }

        private static Response Send(HttpRequestMessage request, Dictionary<string, string> headers, int timeout)
        {
            var result = new Response();
            if (headers != null)
            {
                foreach (var header in headers)
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            try
            {
                // The timeout runs from here, so 5000 ms caps the connection, the headers and the
                // body read together.
                using (var cancel = new CancellationTokenSource(timeout))
                using (var response = client.Send(request, cancel.Token))
                {
                    using (var reader = new StreamReader(response.Content.ReadAsStream(cancel.Token)))
                        result.Content = reader.ReadToEnd();
                    // Error statuses are not treated as failures: a 404 comes back with its body
                    // and Error still NoError.
                    result.StatusCode = response.StatusCode;
                    foreach (var header in response.Headers)
                        result.Headers.Add(header.Key, string.Join(",", header.Value));
                    foreach (var header in response.Content.Headers)
                        result.Headers.Add(header.Key, string.Join(",", header.Value));
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is IOException)
            {
                // Callers can spot a failure by Error or by status 0; a timeout looks the same as
                // a refused connection.
                result.Content = string.Empty;
                result.StatusCode = 0;
                result.Error = ErrorType.ConnectionError;
            }
            finally
            {
                // Disposed in every case, failures included, because the request is built by the
                // helpers above and owned here.
                request.Dispose();
            }
            return result;
        }
    }
}
