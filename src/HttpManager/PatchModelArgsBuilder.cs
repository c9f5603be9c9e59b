/*
 * Fluent builder that copies its collected PATCH settings into a new PatchModelArgs on every
 * Build, keeping the base defaults for content type and timeout when they were not set.
 */
using System;
using System.Collections.Generic;

namespace Component.Http.Services.HttpManager
{
    public class PatchModelArgsBuilder<TModel>
    {
        private AuthenticationToken _authenticationToken;
        
        private string _contentType;

        private IDictionary<string, string> _headers;
       
        /// <summary>
        /// Left unset, this stays default(TModel), and PatchModelAsync then throws
        /// ArgumentException for the built args.
        /// </summary>
        private TModel _model;
      
        private int? _timeOutInMs;
       
        private Uri _url;

        public PatchModelArgs<TModel> Build()
        {
            var modelArgs = new PatchModelArgs<TModel>
            {
                Url                 = _url,
                AuthenticationToken = _authenticationToken,
                Model               = _model,
                Headers             = _headers
            };

            // An empty string counts as unset, so WithContentType cannot clear the media type.
            if (!string.IsNullOrEmpty(_contentType))
            {
                modelArgs.ContentType = _contentType;
            }

            // Example: WithTimeout(5000) gives TimeoutInMs 5000; without the call it stays 60000.
            if (_timeOutInMs.HasValue)
            {
                modelArgs.TimeoutInMs = _timeOutInMs.Value;
            }

            return modelArgs;
        }

        public PatchModelArgsBuilder<TModel> WithAuthenticationToken(AuthenticationToken token)
        {
            _authenticationToken = token;
            return this;
        }

        public PatchModelArgsBuilder<TModel> WithContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }

        public PatchModelArgsBuilder<TModel> WithHeaders(IDictionary<string, string> headers)
        {
            _headers = headers;
            return this;
        }

        public PatchModelArgsBuilder<TModel> WithModel(TModel model)
        {
            _model = model;
            return this;
        }

        public PatchModelArgsBuilder<TModel> WithTimeout(int numberOfMilliseconds)
        {
            _timeOutInMs = numberOfMilliseconds;

            return this;
        }

        public PatchModelArgsBuilder<TModel> WithUrl(string url)
        {
            // Throws immediately for a null or relative string, since new Uri needs an absolute
            // URI.
            _url = new Uri(url);

            return this;
        }
    }
}
