/*
 * Builds request URLs and performs a single JSON HTTP call, returning the response body
 * deserialized into T. ConsumeService creates and disposes its own HttpClient and request for
 * every call, serializes any request object as a UTF-8 JSON body, copies the given headers, and
 * sends through MakeRequest with a timeout that defaults to 30 seconds. A non-success status, a
 * 204 response, a non-JSON content type and a timeout each end in an exception rather than a
 * default value.
 */
using Newtonsoft.Json;
using System.Net;
using System.Runtime.ConstrainedExecution;
using System.Text;

namespace WE.Common.Helpers
{
    public static class HttpClientHelper
    {
        public static string FormatRequestUrl(string baseUrl, string requestUrl)
        {
            // TrimEnd removes every trailing slash, so a base "x//" and a request "/api" give
            // "x/api"; requestUrl is appended as is and needs its own leading slash.
            if (baseUrl.EndsWith('/'))
            {
                baseUrl = baseUrl.TrimEnd('/');
            }

            return baseUrl + requestUrl;
        }

        public static string GetUrlWithoutPort(string baseUrl)
        {
            // Two colons are read as the scheme colon plus a port colon; everything from the last
            // colon on is removed, which also drops any path after the port. One colon or three
            // and more leave the value unchanged.
            if (baseUrl.Count(x => x == ':') == 2)
            {
                return baseUrl.Substring(0, baseUrl.LastIndexOf(':'));
            }

            return baseUrl;
        }

        public static async Task<T> ConsumeService<T>(string requestUrl, HttpMethod methodRequest, Dictionary<string, string>? headers = null, object? requestParameters = null, TimeSpan? cancelTimeout = null) where T : new()
        {
            #region Service variables
            HttpClient? _httpClient = default;
            HttpRequestMessage? request = default;
            #endregion

            #region Try catch block
            try
            {
                // if timeout value is not passed use 30 seconds as default
                if (cancelTimeout == null)
                {
                    // The same value bounds both HttpClient.Timeout and the
                    // CancellationTokenSource used while sending.
                    cancelTimeout = TimeSpan.FromSeconds(30);
                }

                // creating http client
                var handler = new HttpClientHandler()
                {
                    UseProxy = true,
                    UseDefaultCredentials = true,
                };
                // The handler uses the default proxy and the process's default credentials; since
                // the client is disposed in finally, no connection is reused across calls.
                _httpClient = new HttpClient(handler);

                // adding headers
                _httpClient.Timeout = cancelTimeout.Value;
                _httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                var jsonSerializer = JsonSerializer.CreateDefault();
                var microsoftDateFormatSettings = new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                };

                // create request message with url
                request = new HttpRequestMessage()
                {
                    Method = methodRequest,
                    RequestUri = new Uri(requestUrl),
                    Content = requestParameters != null ? new StringContent(JsonConvert.SerializeObject(requestParameters), Encoding.UTF8, "application/json") : null
                };

                // check if headers is not empty
                if (headers != null)
                {
                    foreach (var header in headers)
                    {
                        // HttpRequestHeaders.Add rejects content headers such as Content-Type and
                        // throws here; the body's content type comes from the StringContent
                        // instead.
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                // MakeRequest only awaits the delegate. Inside, the send is polled every 10 ms
                // while the token is checked; when the source's delay elapses,
                // ThrowIfCancellationRequested raises OperationCanceledException, and an elapsed
                // HttpClient.Timeout raises TaskCanceledException, a subclass, so both reach the
                // timeout catch.
                using var response = await MakeRequest(async () =>
                {
                    using (var cts = new CancellationTokenSource((TimeSpan)cancelTimeout))
                    {
                        var sendTask = _httpClient.SendAsync(request);
                        while (!sendTask.IsCompleted)
                        {
                            cts.Token.ThrowIfCancellationRequested();
                            await Task.Delay(10).ConfigureAwait(false); // poll every 10 ms
                        }
                        // Awaiting the completed task rethrows its exception, e.g. an
                        // HttpRequestException for a network error.
                        return await sendTask.ConfigureAwait(false);
                    }
                });

                // if response is not successfull throw an exception
                response.EnsureSuccessStatusCode();
                // EnsureSuccessStatusCode throws HttpRequestException for non-2xx codes; 204
                // counts as success, so it is rejected separately because there is no body to
                // deserialize.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    throw new Exception("Ответ является преднамеренно пустым");
                }
                // check if the content and headers is not empty
                if (response.Content != null && response.Content?.Headers != null && response.Content.Headers.ContentType.MediaType == "application/json")
                {
                    // Only the exact media type "application/json" is accepted; others such as
                    // "text/json" fall through to the content-format exception.
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(), microsoftDateFormatSettings);
                }

                throw new Exception("Ошибка формата содержимого ответа");

                #endregion
            }
            catch (OperationCanceledException)
            {
                // Any cancellation, from the token or from HttpClient.Timeout, is replaced by a
                // plain Exception with a connection-timeout message, so callers never see
                // OperationCanceledException from this method.
                throw new Exception("Превышено время ожидания подключения, проверьте подключение к серверу.");
            }
            catch
            {
                throw;
            }
            finally
            {
                // The response is disposed by its using declaration; the request and client are
                // disposed here on every path, including exceptions.
                request?.Dispose();
                _httpClient?.Dispose();
            }
        }

        private static async Task<HttpResponseMessage> MakeRequest(Func<Task<HttpResponseMessage>> Action)
        {
            return await Action.Invoke();
        }
    }

}
