/*
 * Extension methods for HttpClient: one sends PATCH requests through SendAsync, and the other
 * attaches a continuation that writes the request and its JSON response to the logger. The logging
 * continuation runs beside the caller's own use of the task and does not change what the caller
 * receives.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LAYER.Common.Logger;

namespace LAYER.Common
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// PATCH is not natively available.
        /// Source: https://stackoverflow.com/a/39561657
        /// </summary>
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient client, Uri requestUri, HttpContent content)
        {
            // The verb is built from its string name, and the caller's content is sent unchanged
            // through SendAsync.
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri) { Content = content };
            return await client.SendAsync(request);
        }

        public static Task<HttpResponseMessage> ContinueWithLogging(this Task<HttpResponseMessage> task, Uri requestUrl)
        {
            // Overload with no request body, so the logged body is the JSON serialization of null.
            return ContinueWithLogging(task, requestUrl, null);
        }

        public static Task<HttpResponseMessage> ContinueWithLogging(this Task<HttpResponseMessage> task, Uri requestUrl, object value)
        {
            // The continuation chain is not returned; the caller gets the original task, so
            // awaiting it does not wait for the logging to finish.
            task.ContinueWith(t =>
            {
                if (t.IsCanceled)
                {
                    Logger.Logger.Log($"Task cancelled: {requestUrl}", severity: System.Diagnostics.TraceEventType.Verbose);
                }

                if (t.IsFaulted)
                {
                    Logger.Logger.Log($"Task faulted: {requestUrl} - {t.Exception}", severity: System.Diagnostics.TraceEventType.Verbose);
                    if (t.Exception?.InnerException != null)
                    {
                        Logger.Logger.Log($"Task exception", severity: System.Diagnostics.TraceEventType.Error, exception: t.Exception.InnerException);
                    }
                }

                var response = t.Result;
                // A fresh GUID ties the request log line to the matching response log line.
                var correlationId = Guid.NewGuid().ToString();
                Logger.Logger.Log($"Request - {correlationId}:\r\n{response.RequestMessage.Method.Method}\r\n{requestUrl}\r\n{JsonConvert.SerializeObject(value)}",
                    severity: System.Diagnostics.TraceEventType.Verbose);

                return response.Content.ReadAsStringAsync().ContinueWith(jsonTask =>
                {
                    // The body is parsed as JSON and logged unindented, so each response appears
                    // on a single line after the status code.
                    var content = JToken.Parse(jsonTask.Result);
                    Logger.Logger.Log($"Response - {correlationId}:\r\n{(int)response.StatusCode}\r\n{content.ToString(Newtonsoft.Json.Formatting.None)}",
                        severity: System.Diagnostics.TraceEventType.Verbose);
                    return content;
                });
            }).Unwrap();

            return task;
        }
    }
}
