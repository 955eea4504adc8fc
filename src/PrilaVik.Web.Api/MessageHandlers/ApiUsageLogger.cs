/*
 * Writes one pipe-separated NLog info line for each non-GET request, covering request details,
 * response status, timestamps and body. SendAsync starts the inner pipeline first, and for non-GET
 * calls it attaches a continuation that completes an entry captured before the response arrives.
 * GET requests pass through with no continuation and no logging.
 */
using NLog;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace PrilaVik.Web.Api.MessageHandlers
{
    public class ApiUsageLogger : DelegatingHandler
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var task = base.SendAsync(request, cancellationToken);

            // GET calls are never logged, so only calls with other methods, such as logins and
            // user changes, reach the log.
            if (request.Method != HttpMethod.Get)
            {
                var logEntry = CreateApiLogEntryWithRequestData(request);
                task = task.ContinueWith(x =>
                {
                    // Result rethrows if the inner pipeline faulted, so the returned task faults
                    // too and no line is logged for that request.
                    var response = x.Result;
                    logEntry.ResponseStatusCode = response.StatusCode.ToString();
                    logEntry.ResponseTimestamp = DateTime.Now;

                    if (response.Content != null)
                    {
                        // Blocks inside the continuation until the body has been read as a string.
                        logEntry.ResponseContent = response.Content.ReadAsStringAsync().Result;
                        if (logEntry.ResponseContent != null && logEntry.ResponseContent.Contains("\"accessToken\""))
                        {
                            // Any body containing the key, such as a successful login, is replaced
                            // whole so the token never reaches the log.
                            logEntry.ResponseContent = "{ \"accessToken\": \"***\"}";
                        }
                    }
                    else
                    {
                        logEntry.ResponseContent = "";
                    }

                    logger.Info("{0} | {1} | {2} | {3} | {4} | {5} | {6}", logEntry.RequestIpAddress, logEntry.RequestUri, logEntry.RequestMethod, logEntry.RequestTimestamp, logEntry.ResponseStatusCode, logEntry.ResponseTimestamp, logEntry.ResponseContent);
                    return response;
                }
                );
            }
            return task;
        }
        private ApiLogEntry CreateApiLogEntryWithRequestData(HttpRequestMessage request)
        {
            return new ApiLogEntry()
            {
                RequestIpAddress = request.Headers.Host,
                RequestUri = request.RequestUri.AbsoluteUri,
                RequestMethod = request.Method.Method,
                RequestTimestamp = DateTime.Now
            };
        }

        /// <summary>
        /// Holds one request and its response; the response fields are filled only inside the
        /// continuation.
        /// </summary>
        private class ApiLogEntry
        {
            public string RequestIpAddress { get; set; }
            public string RequestUri { get; set; }
            public string RequestMethod { get; set; }
            public DateTime? RequestTimestamp { get; set; }
            public string ResponseStatusCode { get; set; }
            public DateTime? ResponseTimestamp { get; set; }
            public string ResponseContent { get; set; }
        }
    }
}
