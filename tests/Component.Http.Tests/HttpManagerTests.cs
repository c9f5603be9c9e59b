/*
 * Exercises the component end to end against a real HTTP endpoint. Each test builds the container
 * through TestHost.Start with a TestWatchdog, resolves IHttpManager, and sends requests to a
 * LoopbackServer whose status, reason, body and delay the test sets beforehand. Assertions check
 * both sides: what the server recorded in Requests (method, body, headers) and what the manager
 * returned (result state, model or raw JSON, message, headers). xUnit creates a new instance for
 * each test, so every test gets a fresh server, port, watchdog and provider, and Dispose releases
 * them. The failure tests also check that nothing reached the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Component.Http.Services.Contracts;
using Component.Http.Services.HttpManager;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Component.Http.Tests
{
    public class Person
    {
        public string Name { get; set; }

        public int Age { get; set; }
    }

    public class SelfReference
    {
        public SelfReference Self { get; set; }
    }

    public sealed class HttpManagerTests : IDisposable
    {
        /// <summary>
        /// This is the exact compact JSON expected for Zed(): Name before Age, with no whitespace.
        /// The POST, PUT and PATCH tests compare received bodies against it character for
        /// character.
        /// </summary>
        private const string PersonJson = "{\"Name\":\"z\",\"Age\":2}";

        /// <summary>
        /// The same instance is registered in the provider, so changing Connected later changes
        /// what the manager sees from then on.
        /// </summary>
        private readonly TestWatchdog _watchdog = new TestWatchdog();
        private readonly LoopbackServer _server = new LoopbackServer();
        private readonly ServiceProvider _provider;
        private readonly IHttpManager _http;

        public HttpManagerTests()
        {
            // The container is built in the constructor so that no test shares a manager or
            // watchdog with another.
            _provider = TestHost.Start(_watchdog);
            _http = _provider.GetRequiredService<IHttpManager>();
        }

        public void Dispose()
        {
            _provider.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// The values match PersonJson, so a serialized Zed() can be compared directly with that
        /// constant.
        /// </summary>
        private static Person Zed() => new Person {Name = "z", Age = 2};

        [Fact]
        public void Startup_RegistersOneHttpManagerAndTheSerializationService()
        {
            Assert.IsType<HttpManager>(_http);
            // A second resolve returns the same object, so the manager is registered as a single
            // shared instance.
            Assert.Same(_http, _provider.GetRequiredService<IHttpManager>());
            Assert.IsType<SerializationService>(_provider.GetRequiredService<ISerializationService>());
        }

        [Fact]
        public async Task Get_ReturnsStateModelAndHeaders()
        {
            // Status stays at the server's default of 200, which is expected to map to Success.
            _server.Reply = PersonJson;

            var result = await _http.GetModelAsync(new GetModelArgsBuilder<Person>().WithUrl(_server.Url).Build());

            Assert.Equal("GET", Assert.Single(_server.Requests).Method);
            Assert.Equal(HttpOperationResultState.Success, result.ResultState);
            Assert.Equal("z", result.Model.Name);
            Assert.Equal(2, result.Model.Age);
            // X-Server is added by LoopbackServer to every reply, so its presence proves the
            // response headers are passed through to the result.
            Assert.Equal("loopback", result.Headers.GetValues("X-Server").Single());
        }

        [Fact]
        public async Task Post_SendsTheModelAndReturnsStateBodyAndHeaders()
        {
            // A 201 reply is expected to map to Created. The body {"Id":7} does not fit Person,
            // and it comes back unchanged in ModelAsJson rather than as a model.
            _server.Status = 201;
            _server.Reply = "{\"Id\":7}";

            var result = await _http.PostModelAsync(new PostModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build());

            var received = Assert.Single(_server.Requests);
            Assert.Equal(("POST", PersonJson), (received.Method, received.Body));
            Assert.Equal(HttpOperationResultState.Created, result.ResultState);
            Assert.Equal("{\"Id\":7}", result.ModelAsJson);
            Assert.Equal("loopback", result.Headers.GetValues("X-Server").Single());
        }

        [Fact]
        public async Task Put_ToAUri_SendsTheModelAndReturnsStateAndBody()
        {
            _server.Reply = PersonJson;

            // This uses the Uri overload of WithUrl instead of a string.
            var result = await _http.PutModelAsync(new PutModelArgsBuilder<Person>().WithUrl(new Uri(_server.Url)).WithModel(Zed()).Build());

            var received = Assert.Single(_server.Requests);
            Assert.Equal(("PUT", PersonJson), (received.Method, received.Body));
            Assert.Equal(HttpOperationResultState.Success, result.ResultState);
            Assert.Equal(PersonJson, result.ModelAsJson);
        }

        [Fact]
        public async Task Patch_SendsTheModelAndReturnsStateAndReasonPhrase()
        {
            // The custom reason phrase replaces the status description and is expected to surface
            // as the PATCH result's Message.
            _server.Reason = "Merged";

            var result = await _http.PatchModelAsync(new PatchModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build());

            var received = Assert.Single(_server.Requests);
            Assert.Equal(("PATCH", PersonJson), (received.Method, received.Body));
            Assert.Equal(HttpOperationResultState.Success, result.ResultState);
            Assert.Equal("Merged", result.Message);
        }

        [Fact]
        public async Task EveryCall_CarriesTokenHeadersAndContentType()
        {
            // A token built with the value abc is expected to arrive as the header "Bearer abc".
            var token = new AuthenticationTokenBuilder().WithTokenValue("abc").Build();
            var headers = new Dictionary<string, string> {["X-Custom"] = "one"};

            await _http.PostModelAsync(new PostModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed())
                .WithAuthenticationToken(token).WithHeaders(headers).WithContentType("application/vnd.test+json").Build());
            // The second call's token has no value and no content type is set. It is expected to
            // send no Authorization header and to fall back to application/json.
            await _http.PutModelAsync(new PutModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed())
                .WithAuthenticationToken(new AuthenticationTokenBuilder().Build()).Build());

            // The calls were awaited one after the other, so queue order holds: index 0 is the
            // POST and index 1 is the PUT.
            var requests = _server.Requests.ToArray();
            Assert.Equal("Bearer abc", requests[0].Headers["Authorization"]);
            Assert.Equal("one", requests[0].Headers["X-Custom"]);
            Assert.Equal("application/vnd.test+json", requests[0].Headers["Content-Type"]);
            Assert.Null(requests[1].Headers["Authorization"]);
            Assert.Equal("application/json", requests[1].Headers["Content-Type"]);
        }

        [Fact]
        public async Task Offline_OrAnUnserializableModel_IsAFailedPreconditionAndSendsNothing()
        {
            // The object references itself, so it cannot be serialized. This fails as a
            // precondition while the watchdog still reports online.
            Assert.Equal(HttpOperationResultState.PreconditionFailed,
                (await _http.PostModelAsync(new PostModelArgsBuilder<SelfReference>().WithUrl(_server.Url).WithModel(Loop()).Build())).ResultState);

            // From here on every verb must stop before sending. PATCH additionally reports the
            // enum name as its Message.
            _watchdog.Connected = false;

            Assert.Equal(HttpOperationResultState.PreconditionFailed,
                (await _http.GetModelAsync(new GetModelArgsBuilder<Person>().WithUrl(_server.Url).Build())).ResultState);
            Assert.Equal(HttpOperationResultState.PreconditionFailed,
                (await _http.PostModelAsync(new PostModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build())).ResultState);
            Assert.Equal(HttpOperationResultState.PreconditionFailed,
                (await _http.PutModelAsync(new PutModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build())).ResultState);
            var patch = await _http.PatchModelAsync(new PatchModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build());
            Assert.Equal((HttpOperationResultState.PreconditionFailed, "PreconditionFailed"), (patch.ResultState, patch.Message));
            // An empty queue proves that none of the failed calls reached the server.
            Assert.Empty(_server.Requests);
        }

        private static SelfReference Loop()
        {
            var loop = new SelfReference();
            loop.Self = loop;
            return loop;
        }

        [Fact]
        public async Task SendFailures_ComeBackAsStates()
        {
            // The server waits 3000 ms, far longer than the 200 passed to WithTimeout. The call is
            // expected to return RequestTimeout instead of throwing.
            _server.DelayInMs = 3000;
            var slow = await _http.GetModelAsync(new GetModelArgsBuilder<Person>().WithUrl(_server.Url).WithTimeout(200).Build());
            Assert.Equal(HttpOperationResultState.RequestTimeout, slow.ResultState);

            // FreePort stops its listener before returning, so nothing listens on this port and
            // the connection attempt fails.
            var nobody = $"http://127.0.0.1:{TestHost.FreePort()}/items/";
            var unreachable = await _http.PatchModelAsync(new PatchModelArgsBuilder<Person>().WithUrl(nobody).WithModel(Zed()).Build());
            Assert.Equal((HttpOperationResultState.ServiceUnavailable, "ServiceUnavailable"), (unreachable.ResultState, unreachable.Message));

            _server.DelayInMs = 0;
            // Status stays 404 for the next two calls as well. Those calls are expected to report
            // ServiceUnavailable rather than NotMapped, so they must fail without a 404 response
            // being mapped.
            _server.Status = 404;
            var missing = await _http.PostModelAsync(new PostModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).Build());
            Assert.Equal(HttpOperationResultState.NotMapped, missing.ResultState);

            var badType = await _http.PutModelAsync(new PutModelArgsBuilder<Person>().WithUrl(_server.Url).WithModel(Zed()).WithContentType("not a type").Build());
            var badHeader = await _http.GetModelAsync(new GetModelArgsBuilder<Person>().WithUrl(_server.Url)
                .WithHeaders(new Dictionary<string, string> {["Bad Name"] = "x"}).Build());
            Assert.Equal((HttpOperationResultState.ServiceUnavailable, HttpOperationResultState.ServiceUnavailable), (badType.ResultState, badHeader.ResultState));
        }

        [Fact]
        public async Task BadArguments_Throw()
        {
            // A null args object, a missing URL, and an int model for PATCH each throw instead of
            // returning a state, and none of them sends a request.
            await Assert.ThrowsAsync<ArgumentNullException>(() => _http.GetModelAsync<Person>(null));
            await Assert.ThrowsAsync<ArgumentException>(() => _http.PutModelAsync(new PutModelArgsBuilder<Person>().WithModel(Zed()).Build()));
            await Assert.ThrowsAsync<ArgumentException>(() => _http.PatchModelAsync(new PatchModelArgsBuilder<int>().WithUrl(_server.Url).WithModel(0).Build()));
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public async Task Serialization_RoundTripsAndGivesDefaultForBadJson()
        {
            var serializer = _provider.GetRequiredService<ISerializationService>();

            Assert.Equal(PersonJson, serializer.SerializeJsonString(Zed()));
            Assert.Equal(PersonJson, await serializer.SerializeJsonStringAsync(Zed()));
            Assert.Equal("z", serializer.DeserializeJsonString<Person>(PersonJson).Name);
            Assert.Equal(2, (await serializer.DeserializeJsonStringAsync<Person>(PersonJson)).Age);
            // Invalid JSON yields the type's default instead of an exception: null for Person, and
            // 0 for int when the value is a string.
            Assert.Null(serializer.DeserializeJsonString<Person>("{not json"));
            Assert.Equal(0, await serializer.DeserializeJsonStringAsync<int>("\"x\""));

            var withEnum = new {State = HttpOperationResultState.Created};
            // By default enums serialize as numbers (Created is 201). With useCustomConverter they
            // serialize as names, in both the sync and async methods.
            Assert.Equal("{\"State\":201}", serializer.SerializeJsonString(withEnum));
            Assert.Equal("{\"State\":\"Created\"}", serializer.SerializeJsonString(withEnum, useCustomConverter: true));
            Assert.Equal("{\"State\":\"Created\"}", await serializer.SerializeJsonStringAsync(withEnum, useCustomConverter: true));
        }

        [Fact]
        public async Task PatchAsyncExtension_SendsAPatchWithTheContent()
        {
            // This test uses a plain HttpClient outside the container, so only the PATCH helper
            // itself is exercised, not the manager.
            using var client = new HttpClient();

            var response = await client.PatchAsync(_server.Url, new StringContent(PersonJson, Encoding.UTF8, "application/json"), CancellationToken.None);

            var received = Assert.Single(_server.Requests);
            Assert.Equal(("PATCH", PersonJson), (received.Method, received.Body));
            Assert.True(response.IsSuccessStatusCode);
        }
    }
}
