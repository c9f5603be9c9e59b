/*
 * Shared request settings for every verb; ContentType defaults to application/json and the timeout
 * to 60000 ms (one minute) unless a builder overrides them.
 */
using System;
using System.Collections.Generic;

namespace Component.Http.Services.HttpManager
{
    public abstract class BaseModelArgs<TModel>
    {
        public AuthenticationToken AuthenticationToken { get; set; }

        public string ContentType { get; set; } = "application/json";

        public IDictionary<string, string> Headers { get; set; }

        public Uri Url { get; set; }

        public int TimeoutInMs { get; set; } = 60000;
    }
}
