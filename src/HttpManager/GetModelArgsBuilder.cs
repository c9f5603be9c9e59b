/*
 * Collects GET settings through chained With calls and copies them into a new GetModelArgs on each
 * Build. Unset content type and timeout leave the args defaults in place, and the builder is not
 * reset after Build.
 */
using System;
using System.Collections.Generic;

namespace Component.Http.Services.HttpManager
{
    public class GetModelArgsBuilder<TModel>
    {
        private AuthenticationToken _authenticationToken;
        private string _contentType;
        private IDictionary<string, string> _headers;
        private int? _timeoutInMilliseconds;
        private Uri _url;

        public GetModelArgs<TModel> Build()
        {
            var getModelArgs = new GetModelArgs<TModel>
            {
                AuthenticationToken = _authenticationToken,
                Url = _url,
                Headers = _headers
            };

            // A null or empty content type keeps the default application/json instead of an empty
            // media type.
            if (!string.IsNullOrEmpty(_contentType))
            {
                getModelArgs.ContentType = _contentType;
            }

            // Only an explicit WithTimeout replaces the 60000 ms default; 0 or negative values
            // pass through unchecked.
            if (_timeoutInMilliseconds.HasValue)
            {
                getModelArgs.TimeoutInMs = _timeoutInMilliseconds.Value;
            }

            return getModelArgs;
        }

        public GetModelArgsBuilder<TModel> WithAuthenticationToken(AuthenticationToken token)
        {
            _authenticationToken = token;
            return this;
        }

        public GetModelArgsBuilder<TModel> WithContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }

        /// <summary>
        /// Stored by reference, so later edits to the dictionary show up in every args built from
        /// this builder.
        /// </summary>
        public GetModelArgsBuilder<TModel> WithHeaders(IDictionary<string, string> headers)
        {
            _headers = headers;
            return this;
        }

        public GetModelArgsBuilder<TModel> WithTimeout(int inMilliseconds)
        {
            _timeoutInMilliseconds = inMilliseconds;
            return this;
        }

        public GetModelArgsBuilder<TModel> WithUrl(string url)
        {
            // new Uri throws here, at the call, for a null or relative string; a builder never
            // given a URL builds args that ValidateArgs rejects.
            _url = new Uri(url);
            return this;
        }
    }
}
