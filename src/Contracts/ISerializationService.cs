/*
 * Declares asynchronous and synchronous pairs for deserializing a JSON string into a caller-chosen
 * type and for serializing an object to JSON.
 */
namespace Component.Http.Services.Contracts
{
    using System.Threading.Tasks;

    public interface ISerializationService
    {
        Task<T> DeserializeJsonStringAsync<T>(string jsonString);

        T DeserializeJsonString<T>(string jsonString);

        /// <summary>
        /// Callers that omit useCustomConverter pass false.
        /// </summary>
        Task<string> SerializeJsonStringAsync(object modelObject, bool useCustomConverter = false);

        string SerializeJsonString(object modelObject, bool useCustomConverter = false);
    }
}
