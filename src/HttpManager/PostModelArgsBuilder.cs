/*
 * Gathers POST settings, including the model, and turns them into a fresh PostModelArgs on each
 * Build; fields never set fall back to the args defaults or to null.
 */
using System;
using System.Collections.Generic;

namespace Component.Http.Services.HttpManager
{
    public class PostModelArgsBuilder<TModel>
    {
        private AuthenticationToken _authenticationToken;
        private string _contentType;
        private IDictionary<string, string> _headers;
        /// <summary>
        /// Any TModel is accepted here; a model whose serialization fails is later reported as
        /// PreconditionFailed instead of being sent.
        /// </summary>
        private TModel _model;
        private int? _timeoutInMilliseconds;
        private Uri _url;

        public PostModelArgs<TModel> Build()
        {
            var postModelArgs = new PostModelArgs<TModel>
            {
                AuthenticationToken = _authenticationToken,
                Url = _url,
                Model = _model,
                Headers                 = _headers
            };

            // Skipping empty values keeps application/json as the media type set on the request
            // content.
            if (!string.IsNullOrEmpty(_contentType))
            {
                postModelArgs.ContentType = _contentType;
            }

            // A timeout is copied only when WithTimeout was called; otherwise the 60000 ms default
            // stands.
            if (_timeoutInMilliseconds.HasValue)
            {
                postModelArgs.TimeoutInMs = _timeoutInMilliseconds.Value;
            }

            return postModelArgs;
        }

        public PostModelArgsBuilder<TModel> WithAuthenticationToken(AuthenticationToken token)
        {
            _authenticationToken = token;
            return this;
        }

        public PostModelArgsBuilder<TModel> WithContentType(string contentType)
        {
            _contentType = contentType;
            return this;
        }

        public PostModelArgsBuilder<TModel> WithHeaders(IDictionary<string, string> headers)
        {
            _headers = headers;
            return this;
        }

        public PostModelArgsBuilder<TModel> WithModel(TModel model)
        {
            _model = model;
            return this;
        }

        public PostModelArgsBuilder<TModel> WithTimeout(int inMilliseconds)
        {
            _timeoutInMilliseconds = inMilliseconds;
            return this;
        }

        public PostModelArgsBuilder<TModel> WithUrl(string url)
        {
            // Invalid or relative URL strings throw here rather than at Build or send time.
            _url = new Uri(url);
            return this;
        }
    }
}
