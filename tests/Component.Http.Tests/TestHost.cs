using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Component.Contracts;
using Microsoft.Extensions.DependencyInjection;

namespace Component.Http.Tests
{
    /// <summary>
    /// The test's own connectivity answer, handed in as a host hands in its watchdog.
    /// </summary>
    public sealed class TestWatchdog : IInternetConnectivityWatchdog
    {
        /// <summary>
        /// Defaults to online, so tests only need to touch this to simulate being offline.
        /// </summary>
        public bool Connected { get; set; } = true;

        public Task<bool> IsInternetConnected() => Task.FromResult(Connected);
    }

    public static class TestHost
    {
        /// <summary>
        /// Sets up a container the way a host does: logging, its watchdog, then the component's Startup.
        /// </summary>
        public static ServiceProvider Start(IInternetConnectivityWatchdog watchdog)
        {
            var services = new ServiceCollection();
            services.AddLogging();
            // Registered as this very instance, so the test and the manager share one watchdog.
            services.AddSingleton(watchdog);
            Startup.ConfigureServices(services);
            var provider = services.BuildServiceProvider();
            Startup.Configure(provider);
            return provider;
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a free port. The listener is stopped at once so the caller
            // can bind it, although another process could claim it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>
    /// Headers is the request's own collection, and its indexer returns null for an absent name.
    /// </summary>
    public sealed record Received(string Method, string Body, NameValueCollection Headers);

    /// <summary>
    /// An HTTP server on 127.0.0.1 that records each request and answers with the set status, reason,
    /// body and delay.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer()
        {
            // HttpListener prefixes must end with a slash.
            Url = $"http://127.0.0.1:{TestHost.FreePort()}/items/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            // The accept loop runs in the background for the server's whole lifetime.
            _ = Task.Run(ServeAsync);
        }

        public string Url { get; }

        public ConcurrentQueue<Received> Requests { get; } = new ConcurrentQueue<Received>();

        public int Status { get; set; } = 200;

        public string Reason { get; set; }

        public string Reply { get; set; } = "";

        public int DelayInMs { get; set; }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                try
                {
                    var context = await _listener.GetContextAsync();
                    // Each request is answered on its own task, so a delayed reply does not hold
                    // up accepting the next one.
                    _ = Task.Run(() => AnswerAsync(context));
                }
                catch (Exception)
                {
                    // GetContextAsync throws once Dispose closes the listener, which ends the
                    // loop.
                    return;
                }
            }
        }

        private async Task AnswerAsync(HttpListenerContext context)
        {
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            // The request is recorded before the delay, so it is counted even when the client
            // times out.
            Requests.Enqueue(new Received(context.Request.HttpMethod, body, context.Request.Headers));
            await Task.Delay(DelayInMs);
            try
            {
                context.Response.StatusCode = Status;
                // A null Reason keeps the standard description for the status code.
                context.Response.StatusDescription = Reason ?? context.Response.StatusDescription;
                context.Response.Headers["X-Server"] = "loopback";
                var bytes = Encoding.UTF8.GetBytes(Reply);
                await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // The client gave up first, as a timeout test means it to.
            }
        }

        public void Dispose() => _listener.Close();
    }
}
