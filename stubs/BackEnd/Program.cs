// Stand-in for the REST back end that the component's requests go to: it keeps JSON bodies in
// memory by request path. POST stores and echoes (201), GET reads (404 when none), PUT replaces,
// PATCH merges top-level properties into the stored object (404 when none).
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var store = new ConcurrentDictionary<string, string>();

app.MapGet("/{**path}", (HttpRequest request) =>
    store.TryGetValue(request.Path, out var json) ? Results.Text(json, "application/json") : Results.NotFound());

app.MapPost("/{**path}", async (HttpRequest request) =>
    Results.Text(store[request.Path] = await ReadBodyAsync(request), "application/json", statusCode: 201));

app.MapPut("/{**path}", async (HttpRequest request) =>
    Results.Text(store[request.Path] = await ReadBodyAsync(request), "application/json"));

app.MapPatch("/{**path}", async (HttpRequest request) =>
{
    if (!store.TryGetValue(request.Path, out var json))
    {
        return Results.NotFound();
    }

    var merged = JsonNode.Parse(json)!.AsObject();
    foreach (var (name, value) in JsonNode.Parse(await ReadBodyAsync(request))!.AsObject())
    {
        merged[name] = value?.DeepClone();
    }

    return Results.Text(store[request.Path] = merged.ToJsonString(), "application/json");
});

app.Run();

static async Task<string> ReadBodyAsync(HttpRequest request) => await new StreamReader(request.Body).ReadToEndAsync();
