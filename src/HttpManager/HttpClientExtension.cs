/*
 * Adds a PatchAsync extension to HttpClient that wraps the content in a PATCH request built from
 * the method name and sends it with the given cancellation token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Component.Http.Services.HttpManager
{
    public static class HttpClientExtension
    {
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient httpClient, string requestUri, HttpContent httpContent, CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(new HttpMethod("PATCH"), requestUri)
            {
                Content = httpContent
            };

            return await httpClient.SendAsync(request, cancellationToken);
        }
    }
}
