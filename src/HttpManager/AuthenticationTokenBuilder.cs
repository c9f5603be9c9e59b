/*
 * Fluent builder for AuthenticationToken; calling Build without WithTokenValue yields a token
 * whose Value is empty, so no Authorization header is sent.
 */
namespace Component.Http.Services.HttpManager
{
    public class AuthenticationTokenBuilder
    {
        private string _token;

        public AuthenticationToken Build()
        {
            return new AuthenticationToken(_token);
        }

        public AuthenticationTokenBuilder WithTokenValue(string token)
        {
            _token = token;
            return this;
        }
    }
}
