/*
 * Builds PutModelArgs from chained settings; each Build creates new args, applying content type
 * and timeout only when explicitly provided and otherwise keeping the base defaults.
 */
using System;
using System.Collections.Generic;

namespace Component.Http.Services.HttpManager
{
    public class PutModelArgsBuilder<TModel>
    {
        private AuthenticationToken _authenticationToken;

        private string _contentType;

        private IDictionary<string, string> _headers;

        /// <summary>
        /// Unlike PATCH, PUT does not reject a default model; only a failed serialization stops the
        /// request as PreconditionFailed.
        /// </summary>
        private TModel _model;

        private int? _timeOutInMs;

        private Uri _url;

        public PutModelArgs<TModel> Build()
        {
            var modelArgs = new PutModelArgs<TModel>
            {
                Url                 = _url,
                AuthenticationToken = _authenticationToken,
                Model               = _model,
                Headers             = _headers
            };

            // Empty content type strings are ignored, leaving application/json.
            if (!string.IsNullOrEmpty(_contentType))
            {
                modelArgs.ContentType = _contentType;
            }

            // Example: no WithTimeout call leaves 60000 ms; WithTimeout(0) cancels the request at
            // once, which is reported as RequestTimeout.
            if (_timeOutInMs.HasValue)
            {
                modelArgs.TimeoutInMs = _timeOutInMs.Value;
            }

            return modelArgs;
        }

        public PutModelArgsBuilder<TModel> WithAuthenticationToken(AuthenticationToken token)
        {
            _authenticationToken = token;
            return this;
        }

        public PutModelArgsBuilder<TModel> WithContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }

        public PutModelArgsBuilder<TModel> WithHeaders(IDictionary<string, string> headers)
        {
            _headers = headers;
            return this;
        }

        public PutModelArgsBuilder<TModel> WithModel(TModel model)
        {
            _model = model;
            return this;
        }

        public PutModelArgsBuilder<TModel> WithTimeout(int numberOfMilliseconds)
        {
            _timeOutInMs = numberOfMilliseconds;

            return this;
        }

        public PutModelArgsBuilder<TModel> WithUrl(string url)
        {
            // Parses the string and delegates, so a relative or null string throws here.
            return WithUrl(new Uri(url));
        }

        /// <summary>
        /// Takes the Uri as given, with no null or absoluteness check; a null Uri surfaces later as
        /// the ArgumentException from ValidateArgs.
        /// </summary>
        public PutModelArgsBuilder<TModel> WithUrl(Uri uri)
        {
            _url = uri;

            return this;
        }
    }
}
