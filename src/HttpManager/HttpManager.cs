/*
 * Sends GET, POST, PUT and PATCH requests for typed models through one lazily created HttpClient
 * and turns request outcomes into result objects. Each public method validates its args, asks the
 * connectivity watchdog (and, for bodies, checks that serialization produced JSON) before sending,
 * then builds a request, adds bearer token, content type and custom headers, and sends it with a
 * per-call timeout token. Status codes are mapped onto HttpOperationResultState; GET bodies are
 * deserialized, POST and PUT bodies are returned as raw JSON, and PATCH returns only status and
 * reason phrase. Timeouts and network errors become result states rather than exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Component.Contracts;
using Component.Http.Services.Contracts;
using Microsoft.Extensions.Logging;

namespace Component.Http.Services.HttpManager
{
    /// <summary>
    /// Implements IDisposable because it owns the HttpClient it creates; requests share nothing
    /// else.
    /// </summary>
    public class HttpManager : IHttpManager, IDisposable
    {
        private const string LogTag = nameof(HttpManager);

        private readonly ILogger<HttpManager> _log;

        private readonly ISerializationService _serializationService;

        /// <summary>
        /// Guards only the lazy creation of _httpClient in GetHttpClient; the requests themselves
        /// run without locking.
        /// </summary>
        private readonly object _lockObject = new object();

        private readonly IInternetConnectivityWatchdog _internetConnectivityWatchdog;

        /// <summary>
        /// Created on first use and reused for all later requests until Dispose.
        /// </summary>
        private HttpClient _httpClient;

        private bool _disposed;

        public HttpManager(
            IInternetConnectivityWatchdog internetConnectivityWatchdog,
            ISerializationService serializationService,
            ILogger<HttpManager> log)
        {
            _internetConnectivityWatchdog = internetConnectivityWatchdog;
            _serializationService = serializationService;
            _log                         = log;
        }

        /// <summary>
        /// Not async: ValidateArgs exceptions are thrown straight to the caller before any task
        /// exists, while request failures come back as result states.
        /// </summary>
        public Task<GetModelResult<TModel>> GetModelAsync<TModel>(GetModelArgs<TModel> args)
        {
            ValidateArgs(args);
            return GetModelInternalAsync(args);
        }

        /// <summary>
        /// Both checks run before any connectivity or network work; a builder never given WithUrl
        /// produces a null Url that fails here.
        /// </summary>
        private static void ValidateArgs<TModel>(BaseModelArgs<TModel> args)
        {
            if (args == null)
            {
                throw new ArgumentNullException(nameof(args), "Is null");
            }

            if (args.Url == null)
            {
                throw new ArgumentException("Invalid URL provided");
            }
        }

        public Task<PatchModelResult> PatchModelAsync<TModel>(PatchModelArgs<TModel> args)
        {
            ValidateArgs(args);

            // Equals compares with default(TModel): a null reference model fails, and so does a
            // value-type model equal to its default, such as 0 for int.
            if (Equals(args.Model, default(TModel)))
            {
                throw new ArgumentException("PatchModelArgs invalid");
            }

            return PatchModelInternalAsync(args);
        }

        /// <summary>
        /// Async, so ValidateArgs exceptions are stored in the returned task and surface when it is
        /// awaited, unlike in GetModelAsync and PatchModelAsync.
        /// </summary>
        public async Task<PostModelResult> PostModelAsync<TModel>(PostModelArgs<TModel> args)
        {
            ValidateArgs(args);

            // Serialization and the precondition check run outside the try block, so an exception
            // from the connectivity watchdog reaches the caller instead of becoming a result
            // state.
            var argsAsJson = await _serializationService.SerializeJsonStringAsync(args.Model);

            if (await IsPreConditionFailed(HttpMethod.Post, argsAsJson))
            {
                return new PostModelResult(HttpOperationResultState.PreconditionFailed);
            }

            try
            {
                // StringContent encodes the body as UTF-8; AddHeadersToRequestMessage later
                // replaces its Content-Type with args.ContentType alone, without a charset
                // parameter.
                var content = new StringContent(argsAsJson, Encoding.UTF8, args.ContentType);

                var httpClient = GetHttpClient();

                var request = new HttpRequestMessage(HttpMethod.Post, args.Url) {Content = content};

                AddHeadersToRequestMessage(request, args);

                _log.LogInformation("Valid args for PostModelAsync");
                // The token cancels after TimeoutInMs; HttpClient's own Timeout (100 s unless
                // changed) also applies, and either cancellation lands in the
                // OperationCanceledException catch as RequestTimeout.
                var httpResponseMessage = await httpClient.SendAsync(request, GetCancellationToken(args.TimeoutInMs));
                return await ReadPostOperationResponseContent(httpResponseMessage);
            }
            catch (OperationCanceledException ex)
            {
                _log.LogError(ex, "Request timed out");
                return new PostModelResult(HttpOperationResultState.RequestTimeout);
            }
            catch (ArgumentNullException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PostModelResult(HttpOperationResultState.NoContent);
            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PostModelResult(HttpOperationResultState.ServiceUnavailable);
            }
            catch (Exception e)
            {
                // Any other exception from building or sending, such as one thrown while adding a
                // header, ends as ServiceUnavailable.
                _log.LogError(e, "Unexpected error: {0}", e.Message);
                return new PostModelResult(HttpOperationResultState.ServiceUnavailable);
            }
        }

        /// <summary>
        /// Same order as POST: serialize, check preconditions, then send; PUT differs only in its
        /// verb and in how the response is read.
        /// </summary>
        public async Task<PutModelResult> PutModelAsync<TModel>(PutModelArgs<TModel> args)
        {
            ValidateArgs(args);

            var argsAsJson = await _serializationService.SerializeJsonStringAsync(args.Model);
           
            if (await IsPreConditionFailed(HttpMethod.Put, argsAsJson))
            {
                return new PutModelResult(HttpOperationResultState.PreconditionFailed);
            }

            try
            {
                var content = new StringContent(argsAsJson, Encoding.UTF8, args.ContentType);

                var httpClient = GetHttpClient();

                var request = new HttpRequestMessage(HttpMethod.Put, args.Url) {Content = content};

                AddHeadersToRequestMessage(request, args);

                var httpResponseMessage = await httpClient.SendAsync(request, GetCancellationToken(args.TimeoutInMs));
                return await ReadPutOperationResponseContent(httpResponseMessage);
            }
            catch (OperationCanceledException ex)
            {
                _log.LogError(ex, "Request timed out");
                return new PutModelResult(HttpOperationResultState.RequestTimeout);
            }
            catch (ArgumentNullException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PutModelResult(HttpOperationResultState.NoContent);
            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PutModelResult(HttpOperationResultState.ServiceUnavailable);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unexpected error: {0}", e.Message);
                return new PutModelResult(HttpOperationResultState.ServiceUnavailable);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can supply a different client; the lock keeps concurrent first
        /// calls from creating two clients.
        /// </summary>
        public virtual HttpClient GetHttpClient()
        {
            lock (_lockObject)
            {
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient();
                }
            }

            return _httpClient;
        }

        /// <summary>
        /// Example: 60000 gives a token that cancels one minute after this call; 0 cancels at once,
        /// and a negative value other than -1 makes CancelAfter throw, which the caller reports as
        /// ServiceUnavailable.
        /// </summary>
        private CancellationToken GetCancellationToken(int timeOutInMs)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            cancellationTokenSource.CancelAfter(TimeSpan.FromMilliseconds(timeOutInMs));

            return cancellationTokenSource.Token;
        }

        /// <summary>
        /// Casts the numeric status straight into HttpOperationResultState when that enum defines a
        /// member with the same value; for example, status 404 maps only if a member equals 404,
        /// otherwise the result is NotMapped and is logged.
        /// </summary>
        private HttpOperationResultState GetHttpOperationResultStateFromResponse(
            HttpResponseMessage responseMessage)
        {
            var statusCode = responseMessage.StatusCode;
            
            if (Enum.IsDefined(typeof(HttpOperationResultState), (int) statusCode))
            {
                return (HttpOperationResultState) statusCode;
            }

            _log.LogError("The response status code received: {0} was not mapped", statusCode);
            
            return HttpOperationResultState.NotMapped;
        }

        /// <summary>
        /// Connectivity precondition, request with headers, send with timeout, then body read and
        /// deserialization; GET sends no body, so only connectivity can fail the precondition.
        /// </summary>
        private async Task<GetModelResult<TModel>> GetModelInternalAsync<TModel>(GetModelArgs<TModel> args)
        {
            if (await IsPreConditionFailed(HttpMethod.Get))
            {
                return new GetModelResult<TModel>(HttpOperationResultState.PreconditionFailed);
            }

            try
            {
                var httpClient = GetHttpClient();

                var request = new HttpRequestMessage(HttpMethod.Get, args.Url);

                AddHeadersToRequestMessage(request, args);

                _log.LogInformation("Valid args for GetModelAsync");
                var httpResponseMessage = await httpClient.SendAsync(request, GetCancellationToken(args.TimeoutInMs));
                return await ReadGetOperationResponseContent<TModel>(httpResponseMessage);
            }
            catch (OperationCanceledException ex)
            {
                _log.LogError(ex, "Request was canceled, possible timeout");
                return new GetModelResult<TModel>(HttpOperationResultState.RequestTimeout);
            }
            catch (ArgumentNullException ex)
            {
                _log.LogError(ex, ex.Message);
                return new GetModelResult<TModel>(HttpOperationResultState.NoContent);
            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex, ex.Message);
                return new GetModelResult<TModel>(HttpOperationResultState.ServiceUnavailable);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unexpected error: {0}", e.Message);
                return new GetModelResult<TModel>(HttpOperationResultState.ServiceUnavailable);
            }
        }

        /// <summary>
        /// Offline returns true for every verb; for POST and PUT, null or empty JSON also returns
        /// true, and other verbs skip the JSON check. Example: PUT with null JSON gives true, GET
        /// with null JSON gives false.
        /// </summary>
        private async Task<bool> IsPreConditionFailed(
            HttpMethod method,
            string argsAsJson = null)
        {
            if (!await _internetConnectivityWatchdog.IsInternetConnected())
            {
                return true;
            }

            if (method != HttpMethod.Post && method != HttpMethod.Put)
            {
                return false;
            }

            return string.IsNullOrEmpty(argsAsJson);
        }

        private async Task<PatchModelResult> PatchModelInternalAsync<TModel>(PatchModelArgs<TModel> args)
        {
            var argsAsJson = await _serializationService.SerializeJsonStringAsync(args.Model);
            
            // Checked as POST, so a PATCH whose serialization failed also stops here as
            // PreconditionFailed.
            if (await IsPreConditionFailed(HttpMethod.Post, argsAsJson))
            {
                // PATCH results carry the state name as their message, which the other verbs leave
                // empty.
                return new PatchModelResult(HttpOperationResultState.PreconditionFailed, "PreconditionFailed");
            }

            try
            {
                var content = new StringContent(argsAsJson, Encoding.UTF8, args.ContentType);

                var httpClient = GetHttpClient();

                var request = new HttpRequestMessage(new HttpMethod("PATCH"), args.Url)
                {
                    Content = content
                };

                AddHeadersToRequestMessage(request, args);

                var httpResponseMessage = await httpClient.SendAsync(request, GetCancellationToken(args.TimeoutInMs));
                // Only the status and reason phrase are kept; the PATCH response body is never
                // read.
                return new PatchModelResult(GetHttpOperationResultStateFromResponse(httpResponseMessage), httpResponseMessage.ReasonPhrase);
            }
            catch (OperationCanceledException ex)
            {
                _log.LogError(ex, "Request timed out");
                return new PatchModelResult(HttpOperationResultState.RequestTimeout, "RequestTimeout");
            }
            catch (ArgumentNullException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PatchModelResult(HttpOperationResultState.NoContent, "NoContent");
            }
            catch (HttpRequestException ex)
            {
                _log.LogError(ex, ex.Message);
                return new PatchModelResult(HttpOperationResultState.ServiceUnavailable, "ServiceUnavailable");
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unexpected error: {0}", e.Message);
                return new PatchModelResult(HttpOperationResultState.ServiceUnavailable, "ServiceUnavailable");
            }
        }

        /// <summary>
        /// Bearer token first, then the content type on the body's headers, then custom headers; a
        /// blank or whitespace token adds no Authorization header.
        /// </summary>
        private static void AddHeadersToRequestMessage<TModel>(HttpRequestMessage httpRequestMessage, BaseModelArgs<TModel> args)
        {
            if (!string.IsNullOrWhiteSpace(args.AuthenticationToken.Value))
            {
                httpRequestMessage.Headers.Add("Authorization", "Bearer " + args.AuthenticationToken.Value);
            }

            if (httpRequestMessage.Content != null)
            {
                // Overrides the Content-Type that StringContent set; GET requests have no content,
                // so this step is skipped for them.
                httpRequestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(args.ContentType);
            }

            if (args.Headers != null)
            {
                foreach (var header in args.Headers)
                {
                    // Custom headers go on the request headers, not the content headers; an
                    // exception from Add propagates into the calling method's catch blocks.
                    httpRequestMessage.Headers.Add(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// The body is read and deserialized whatever the status, so a non-success response can
        /// still yield a Model, or default(TModel) when the body does not parse.
        /// </summary>
        private async Task<GetModelResult<TModel>> ReadGetOperationResponseContent<TModel>(
            HttpResponseMessage httpResponseMessage)
        {
            var resultState = GetHttpOperationResultStateFromResponse(httpResponseMessage);
            var getModelResult = new GetModelResult<TModel>(resultState);
            
            var responseData = httpResponseMessage.Content == null 
                ? string.Empty 
                : await httpResponseMessage.Content.ReadAsStringAsync();
            
            _log.LogInformation("ResultState for GET request: {0}", getModelResult.ResultState);

            getModelResult.Model = await _serializationService.DeserializeJsonStringAsync<TModel>(responseData);
            getModelResult.Headers = httpResponseMessage.Headers;
                                 
            return getModelResult;
        }

        /// <summary>
        /// Starts as None and is overwritten; if reading the body throws, including for a null
        /// Content, the state becomes NoContent and Headers stays null because it is set after the
        /// read.
        /// </summary>
        private async Task<PostModelResult> ReadPostOperationResponseContent(HttpResponseMessage httpResponseMessage)
        {
            var postModelResult = new PostModelResult(HttpOperationResultState.None);

            try
            {
                var responseData       = await httpResponseMessage.Content.ReadAsStringAsync();
                postModelResult.Headers    = httpResponseMessage.Headers;
                postModelResult.ResultState = GetHttpOperationResultStateFromResponse(httpResponseMessage);
                postModelResult.ModelAsJson = responseData;
                _log.LogInformation("ResultState for POST operation: {0}", postModelResult.ResultState);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unable to get the response body");
                postModelResult.ResultState = HttpOperationResultState.NoContent;
            }

            return postModelResult;
        }

        /// <summary>
        /// Unlike POST, checks for null Content explicitly and copies no headers; the status is
        /// mapped only after the body has been read.
        /// </summary>
        private async Task<PutModelResult> ReadPutOperationResponseContent(HttpResponseMessage httpResponseMessage)
        {
            var putModelResult = new PutModelResult(HttpOperationResultState.None);

            if (httpResponseMessage.Content == null)
            {
                _log.LogWarning("{0} Response body is null for Get request", LogTag);
                putModelResult.ResultState = HttpOperationResultState.NoContent;
            }
            else
            {
                try
                {
                    var responseData       = await httpResponseMessage.Content.ReadAsStringAsync();
                    putModelResult.ResultState = GetHttpOperationResultStateFromResponse(httpResponseMessage);
                    putModelResult.ModelAsJson = responseData;
                }
                catch (Exception e)
                {
                    _log.LogError(e, "Unable to get the response body");
                    putModelResult.ResultState = HttpOperationResultState.NoContent;
                }
            }

            return putModelResult;
        }

        /// <summary>
        /// No finalizer calls this; the _disposed flag makes repeated calls harmless, and a client
        /// never created is skipped by the null check.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if(_disposed) return;

            if(disposing)
            {
                _httpClient?.Dispose();
            }

            _disposed = true;
        }
    }
}
