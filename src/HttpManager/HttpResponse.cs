/*
 * Pairs an HTTP status code with an optional response body; the status-only constructor leaves
 * HttpResponseBody null.
 */
using System.Net;

namespace Component.Http.Services.HttpManager
{
    public class HttpResponse
    {
        public HttpResponse(HttpStatusCode statusCode, string responseBody)
        {
            HttpStatusCode     = statusCode;
            HttpResponseBody = responseBody;
        }

        public HttpResponse(HttpStatusCode statusCode)
        {
            HttpStatusCode = statusCode;
        }

        public string HttpResponseBody { get; set; }

        public HttpStatusCode HttpStatusCode { get; set; }
    }
}
