/*
 * Wraps Json.NET conversion so that failures are logged and turned into null or default values
 * instead of exceptions. The synchronous and task-returning variants share the same private
 * Serialize and Deserialize helpers, so their results and failure behavior match.
 */
using System;
using System.Threading.Tasks;
using Component.Http.Services.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.Extensions.Logging;

namespace Component.Http.Services.HttpManager
{
    public class SerializationService : ISerializationService
    {
        /// <summary>
        /// Uses the HttpManager logger type, so its messages appear under that category.
        /// </summary>
        private readonly ILogger<HttpManager> _log;
        
        public SerializationService(ILogger<HttpManager> log)
        {
            _log = log;
        }

        public Task<T> DeserializeJsonStringAsync<T>(string jsonString)
        {
            // The helper catches parse errors, so this task completes with default(T) rather than
            // faulting.
            return Task.Factory.StartNew(() => Deserialize<T>(jsonString));
        }

        public T DeserializeJsonString<T>(string jsonString)
        {
            return Deserialize<T>(jsonString);
        }

        /// <summary>
        /// Passing true writes enums by name through Json.NET's StringEnumConverter.
        /// </summary>
        public string SerializeJsonString(object modelObject, bool useCustomConverter = false)
        {
            return Serialize(modelObject, useCustomConverter);
        }

        /// <summary>
        /// Runs on the thread pool, with the same converter choice as SerializeJsonString.
        /// </summary>
        public Task<string> SerializeJsonStringAsync(object modelObject, bool useCustomConverter = false)
        {
            return Task.Factory.StartNew(() => Serialize(modelObject, useCustomConverter));
        }

        private T Deserialize<T>(string jsonString)
        {
            try
            {
                // Example: for T of int, malformed text makes this throw, and the catch returns 0.
                return JsonConvert.DeserializeObject<T>(jsonString);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unable to deserialize data");
                return default(T);
            }
        }

        private string Serialize(object modelObject, bool useCustomConverter)
        {
            try
            {
                return useCustomConverter
                    ? JsonConvert.SerializeObject(modelObject, new StringEnumConverter())
                    : JsonConvert.SerializeObject(modelObject);
            }
            catch (Exception e)
            {
                _log.LogError(e, "Unable to serialize data");
                // HttpManager treats this null as a failed precondition for POST, PUT and PATCH.
                return null;
            }
        }
    }
}
