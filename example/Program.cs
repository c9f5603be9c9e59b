// The example host: registers the component as a host does, then POSTs a note to the URL, GETs it,
// PUTs a change, PATCHes another and GETs it again.
// Usage: dotnet run --project example -- URL TITLE [BEARER_TOKEN]
using System;
using System.Threading.Tasks;
using Component.Contracts;
using Component.Http;
using Component.Http.Services.Contracts;
using Component.Http.Services.HttpManager;
using Component.Http.Stubs;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// URL and TITLE are required and the bearer token is optional. Missing arguments exit with code 1
// before any service is built.
if (args.Length < 2)
{
    Console.Error.WriteLine("Usage: dotnet run --project example -- URL TITLE [BEARER_TOKEN]");
    return 1;
}

var services = new ServiceCollection();
services.AddLogging(logging => logging.AddConsole());
services.AddSingleton<IInternetConnectivityWatchdog, InternetConnectivityWatchdog>();
Startup.ConfigureServices(services);
using var provider = services.BuildServiceProvider();
Startup.Configure(provider);
var http = provider.GetRequiredService<IHttpManager>();

var url = args[0];
// Without a third argument the token builder is given null as the token value.
var token = new AuthenticationTokenBuilder().WithTokenValue(args.Length > 2 ? args[2] : null).Build();
var note = new Note {Title = args[1], Done = false};

var posted = await http.PostModelAsync(new PostModelArgsBuilder<Note>().WithUrl(url).WithAuthenticationToken(token).WithModel(note).Build());
Console.WriteLine($"POST  {posted.ResultState} {posted.ModelAsJson}");
await GetAndPrintAsync();

// The same Note object is changed and resent, so the PUT carries the edited title and the PATCH
// carries that title plus Done = true.
note.Title += " (edited)";
var put = await http.PutModelAsync(new PutModelArgsBuilder<Note>().WithUrl(url).WithAuthenticationToken(token).WithModel(note).Build());
Console.WriteLine($"PUT   {put.ResultState} {put.ModelAsJson}");

note.Done = true;
var patched = await http.PatchModelAsync(new PatchModelArgsBuilder<Note>().WithUrl(url).WithAuthenticationToken(token).WithModel(note).Build());
// PATCH prints Message rather than a body; in the tests, Message holds the response's reason
// phrase.
Console.WriteLine($"PATCH {patched.ResultState} {patched.Message}");
await GetAndPrintAsync();
return 0;

// This captures http, url and token, so the second call shows the note as it stands after the PUT
// and the PATCH.
async Task GetAndPrintAsync()
{
    var got = await http.GetModelAsync(new GetModelArgsBuilder<Note>().WithUrl(url).WithAuthenticationToken(token).Build());
    Console.WriteLine($"GET   {got.ResultState} title: {got.Model?.Title}, done: {got.Model?.Done}");
}

public class Note
{
    public string Title { get; set; }

    public bool Done { get; set; }
}
