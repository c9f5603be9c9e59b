/*
 * PUT outcome with mapped status and the raw response body; it has no headers, and Message stays
 * empty on every path HttpManager takes.
 */
namespace Component.Http.Services.HttpManager
{
    public class PutModelResult
    {
        public PutModelResult(HttpOperationResultState resultState, string message = "")
        {
            ResultState = resultState;
            Message     = message;
        }

        public string Message { get; set; }

        public string ModelAsJson { get; set; }

        public HttpOperationResultState ResultState { get; set; }
    }
}
