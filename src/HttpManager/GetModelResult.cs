/*
 * Outcome of a GET: the mapped status, the deserialized model (default when the body did not
 * parse) and response headers, which stay null when no response was read.
 */
using System.Net.Http.Headers;

namespace Component.Http.Services.HttpManager
{
    public class GetModelResult<TModel>
    {
        public GetModelResult(HttpOperationResultState resultState, string message = "")
        {
            ResultState = resultState;
            Message     = message;
        }

        public HttpResponseHeaders Headers { get; set; }

        public string Message { get; set; }

        public TModel Model { get; set; }

        public HttpOperationResultState ResultState { get; set; }
    }
}
