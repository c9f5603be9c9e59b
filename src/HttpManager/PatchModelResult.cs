/*
 * Immutable PATCH outcome; unlike the other result types its message must be supplied, and
 * HttpManager fills it with the reason phrase or the state name.
 */
namespace Component.Http.Services.HttpManager
{
    public struct PatchModelResult
    {
        public HttpOperationResultState ResultState { get; }

        public string Message { get; }

        public PatchModelResult(HttpOperationResultState result, string message)
        {
            ResultState = result;
            Message     = message;
        }
    }
}
