// Stand-in for the EvoKitchen server, which cannot be had here: an HttpListener on the URL it is given that
// answers the plug-in's routes, keeps the pause and the boost it was given and all that it received,
// and prints one line per request.
using System.Net;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvoKitchen;

public sealed class EvoKitchenServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _root;
    private DateTime _pausedUntil, _boostedUntil;
    private float _boostRatio;

    public EvoKitchenServer(string url)
    {
        _root = new Uri(url).AbsolutePath;
        _listener.Prefixes.Add(url);
        _listener.Start();
        Task.Run(Listen);
    }

    public bool UpdateMenuEnabled { get; set; } = true;
    public List<DateTime> Pings { get; } = new();
    public List<JsonArray> CategoryBatches { get; } = new();
    public List<JsonArray> ItemBatches { get; } = new();
    public List<JsonArray> OrderBatches { get; } = new();

    public void Dispose() => _listener.Close();

    private async Task Listen()
    {
        while (_listener.IsListening)
        {
            try
            {
                Answer(await _listener.GetContextAsync());
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException)
            {
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var route = context.Request.Url!.AbsolutePath[_root.Length..];
        var body = context.Request.HasEntityBody ? JsonNode.Parse(context.Request.InputStream) : null;
        object? answer = null;
        var said = "";
        lock (this)
        {
            switch (route)
            {
                case "ping": Pings.Add(DateTime.Now); break;
                case "settings": answer = new { UpdateMenuEnabled }; break;
                case "control/status": answer = new { PausedFor = Left(_pausedUntil), BoostedFor = Left(_boostedUntil), BoostRatio = _boostRatio }; break;
                case "control/pause": _pausedUntil = DateTime.UtcNow.AddMinutes((int)body!["minutes"]!); break;
                case "control/resume": _pausedUntil = default; break;
                case "control/boost":
                    _boostedUntil = DateTime.UtcNow.AddMinutes((int)body!["minutes"]!);
                    _boostRatio = (float)body["ratio"]!;
                    break;
                case "control/unboost": _boostedUntil = default; break;
                case "categories": CategoryBatches.Add(Batch(body!["categories"], out said)); break;
                case "items": ItemBatches.Add(Batch(body!["items"], out said)); break;
                case "orders":
                    OrderBatches.Add(Batch(body!["orders"], out said));
                    said += ", numbers " + string.Join(" ", OrderBatches[^1].Select(order => order!["number"]));
                    break;
                default: context.Response.StatusCode = 404; break;
            }
        }

        Console.WriteLine($"EvoKitchen: {context.Request.HttpMethod} /{route} {said}{(answer == null ? "" : JsonSerializer.Serialize(answer))}");
        if (answer != null)
        {
            context.Response.ContentType = "application/json";
            JsonSerializer.Serialize(context.Response.OutputStream, answer, JsonSerializerOptions.Web);
        }
        else if (context.Response.StatusCode == 200)
        {
            context.Response.StatusCode = 204;
        }

        context.Response.Close();
    }

    private static JsonArray Batch(JsonNode? list, out string said)
    {
        var batch = list!.AsArray();
        said = $"{batch.Count} received";
        return batch;
    }

    private static int Left(DateTime until) => until > DateTime.UtcNow ? (int)Math.Ceiling((until - DateTime.UtcNow).TotalMinutes) : 0;
}
