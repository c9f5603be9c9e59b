/*
 * Holds a bearer token whose Value reads as empty, never null, even for
 * default(AuthenticationToken).
 */
namespace Component.Http.Services.HttpManager
{
    public struct AuthenticationToken
    {
        private string _value;

        public string Value
        {
            get => _value ?? string.Empty;
            set => _value = value;
        }

        public AuthenticationToken(string token)
        {
            // A struct constructor must assign every field before it may call the property setter.
            _value = null;
            Value = token;
        }
    }
}
