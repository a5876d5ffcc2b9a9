// Stand-in for the haulage company's portal: the API that Haulier's APIService and RefreshTokenService call. State lives
// in memory, loaded from a JSON data file (users, loads with their deliveries, sites' contacts). Tokens are issued only to
// the file's users and required on every other call; what the app sends (node updates, files, GPS points) is stored, so a
// later GET shows it. The sign-in itself is a plain stand-in.
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Build registers one Store made from the JSON text. A middleware turns away every path but
/// /oauth2/token unless its bearer token is one the Store issued, and each route calls one Store
/// method. Store guards its collections with one lock and returns deep clones of stored JSON.
/// </summary>
public static class PortalApp
{
    public static WebApplication Build(WebApplicationBuilder builder, string data)
    {
        builder.Services.AddSingleton(new Store(JsonNode.Parse(data)!));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();

        app.Use(async (context, next) =>
        {
            var auth = context.Request.Headers.Authorization.ToString();
            if (context.Request.Path != "/oauth2/token" && !store.Tokens.Contains(auth.Replace("Bearer ", "")))
            {
                context.Response.StatusCode = 401;
                return;
            }
            await next();
        });

        app.MapPost("/oauth2/token", (JsonObject body) => store.Token((string?)body["username"], (string?)body["password"]));
        app.MapGet("/node/{nid}", (string nid) => store.Node(nid) is { } node ? Results.Json(node) : Results.NotFound(new { message = $"No node {nid}" }));
        app.MapMethods("/node/{nid}", ["PATCH"], (string nid, JsonObject body) => store.Patch(nid, body));
        app.MapGet("/api/load_info/{number}", (string number) => store.LoadInfo(number));
        app.MapGet("/api/site_contacts/{site}", (string site) => Results.Json(store.Contacts(site)));
        app.MapPost("/file", (JsonObject body) => store.AddFile(body));
        app.MapGet("/file", () => Results.Json(store.Files()));
        app.MapPost("/api/gps", (JsonArray points) => store.AddPoints(points));
        app.MapGet("/api/gps", () => Results.Json(store.Points()));
        return app;
    }
}

public sealed class Store(JsonNode data)
{
    public readonly HashSet<string> Tokens = new();
    readonly Dictionary<string, JsonObject> _nodes = Flatten(data);
    readonly Dictionary<string, JsonObject> _files = new();
    readonly JsonArray _points = new();
    readonly object _lock = new();

    /// <summary>Loads and their deliveries become nodes; each delivery knows its load's nid.</summary>
    static Dictionary<string, JsonObject> Flatten(JsonNode data)
    {
        var nodes = new Dictionary<string, JsonObject>();
        foreach (var load in data["loads"]!.AsArray().Select(l => l!.AsObject()))
        {
            var deliveries = (JsonArray)load["deliveries"]!;
            load.Remove("deliveries");
            nodes[(string)load["nid"]!] = load;
            foreach (var delivery in deliveries.Select(d => d!.AsObject()))
            {
                delivery["load_nid"] = (string)load["nid"]!;
                nodes[(string)delivery["nid"]!] = delivery;
            }
        }
        return nodes;
    }

    public IResult Token(string? username, string? password)
    {
        if (!data["users"]!.AsArray().Any(u => (string?)u!["username"] == username && (string?)u["password"] == password))
            return Results.Json(new { error = "invalid_grant" }, statusCode: 401);
        var token = Guid.NewGuid().ToString("N");
        lock (_lock) Tokens.Add(token);
        // Tokens here stay valid for the life of the process whatever expires_in says, and the
        // refresh token is not kept.
        return Results.Json(new { access_token = token, expires_in = 3600, token_type = "Bearer", scope = "", refresh_token = Guid.NewGuid().ToString("N") });
    }

    public JsonObject? Node(string nid)
    {
        lock (_lock) return _nodes.TryGetValue(nid, out var node) ? (JsonObject)node.DeepClone() : null;
    }

    /// <summary>Stores each field sent, in the portal's own forms: numbers as strings, lists as a string holding a JSON array, a signature as its file.</summary>
    public IResult Patch(string nid, JsonObject body)
    {
        lock (_lock)
        {
            if (!_nodes.TryGetValue(nid, out var node)) return Results.NotFound(new { message = $"No node {nid}" });
            foreach (var (key, value) in body)
            {
                node[key] = key == "signature" && value != null ? _files[value.ToString()].DeepClone() : value switch
                {
                    JsonValue v when v.GetValueKind() == JsonValueKind.Number => v.ToString(),
                    JsonArray a when a.All(i => i is JsonValue) => JsonSerializer.Serialize(a.Select(i => i!.ToString())),
                    _ => value?.DeepClone()
                };
            }
            return Results.Json(node.DeepClone());
        }
    }

    public IResult LoadInfo(string number)
    {
        lock (_lock)
        {
            var load = _nodes.Values.FirstOrDefault(n => (string?)n["type"] == "load" && (string?)n["title"] == number);
            if (load == null) return Results.NotFound(new { message = $"Load {number} was not found" });
            var deliveries = _nodes.Values.Where(n => (string?)n["load_nid"] == (string)load["nid"]!).Select(n => (string)n["nid"]!);
            return Results.Json(new { load_nid = (string)load["nid"]!, delivery_nids = JsonSerializer.Serialize(deliveries), calloff_nids = "[]" });
        }
    }

    public JsonNode Contacts(string site)
        => data["sites"]!.AsArray().FirstOrDefault(s => (string?)s!["nid"] == site)?["contacts"]?.DeepClone() ?? new JsonArray();

    public IResult AddFile(JsonObject body)
    {
        lock (_lock)
        {
            var fid = (_files.Count + 1).ToString();
            _files[fid] = new JsonObject
            {
                ["fid"] = fid,
                ["filename"] = (string?)body["filename"],
                ["filepath"] = (string?)body["filepath"],
                ["size"] = Convert.FromBase64String((string)body["file"]!).Length,
            };
            return Results.Json(new { fid });
        }
    }

    public JsonArray Files() { lock (_lock) return new JsonArray(_files.Values.Select(f => f.DeepClone()).ToArray()); }

    /// <summary>Keeps each point once, however often the app sends it.</summary>
    public IResult AddPoints(JsonArray points)
    {
        lock (_lock)
            foreach (var point in points.Where(p => !_points.Any(q => Key(q) == Key(p))))
                _points.Add(point!.DeepClone());
        return Results.Json(new { count = points.Count });
    }

    static string Key(JsonNode? point) => $"{point?["latitude"]}|{point?["longitude"]}|{point?["created"]}";

    public JsonArray Points() { lock (_lock) return (JsonArray)_points.DeepClone(); }
}
