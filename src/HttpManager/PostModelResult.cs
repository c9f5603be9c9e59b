/*
 * POST outcome: mapped status, response headers and the response body kept as a raw JSON string,
 * with Headers left null when the body could not be read.
 */
using System.Net.Http.Headers;

namespace Component.Http.Services.HttpManager
{
    public class PostModelResult
    {
        public PostModelResult(HttpOperationResultState resultState, string message = "")
        {
            ResultState = resultState;
            Message     = message;
        }

        public HttpResponseHeaders Headers { get; set; }

        public string Message { get; set; }

        public string ModelAsJson { get; set; }

        public HttpOperationResultState ResultState { get; set; }
    }
}
