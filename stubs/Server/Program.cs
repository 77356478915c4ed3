// Stand-in for the REST server that the POS client calls (ApiController's LOCAL_API). It serves only the
// routes that the client calls, over HTTPS with a self-signed certificate made at start, and keeps its data
// in memory: what the client stores, plus the rows of the JSON file named on the command line (seed data for
// what the client has no call to create). Usage: dotnet Server.dll [seed.json]
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;

const string url = "https://localhost:32771";
var seed = args.FirstOrDefault(a => a.EndsWith(".json"));
if (seed != null) Db.Seed(File.ReadAllText(seed));
PersonasYSucursales.Map();
DocumentosYPagos.Map();
TallerYCatalogo.Map();

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = Api.Certificate()));
builder.WebHost.UseUrls(url);
var app = builder.Build();
app.Run(Api.Handle);
app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Server listening on " + url));
app.Run();

/// <summary>One in-memory table store; rows are kept in the spelling that the client reads back.</summary>
public static class Db
{
    static readonly Dictionary<string, List<JsonObject>> tables = new(StringComparer.OrdinalIgnoreCase);

    public static List<JsonObject> T(string name)
    {
        lock (tables)
        {
            if (!tables.TryGetValue(name, out var t)) tables[name] = t = new List<JsonObject>();
            return t;
        }
    }

    /// <summary>Alta o modificación: a row whose id is missing or 0 gets the next id; otherwise it replaces
    /// the row with that id (or is added with it).</summary>
    public static JsonObject Save(string table, JsonObject row, string idKey = "id")
    {
        var t = T(table);
        int id = Api.Int(row, idKey);
        if (id == 0) row[idKey] = id = t.Count == 0 ? 1 : t.Max(r => Api.Int(r, idKey)) + 1;
        int i = t.FindIndex(r => Api.Int(r, idKey) == id);
        if (i >= 0) t[i] = row; else t.Add(row);
        return row;
    }

    public static JsonObject Find(string table, string key, JsonNode value) =>
        T(table).FirstOrDefault(r => string.Equals(r[key]?.ToString(), value?.ToString(), StringComparison.OrdinalIgnoreCase));

    /// <summary>The seed file: an object whose keys are table names and whose values are arrays of rows.</summary>
    public static void Seed(string json)
    {
        foreach (var (name, rows) in JsonNode.Parse(json).AsObject())
            foreach (var row in rows.AsArray()) T(name).Add(Api.Camel(row).AsObject());
    }
}

/// <summary>Routing (case-insensitive paths), the client's reply envelope and small JSON helpers.</summary>
public static class Api
{
    static readonly Dictionary<string, Func<JsonObject, object>> routes = new(StringComparer.OrdinalIgnoreCase);

    public static void Post(string path, Func<JsonObject, object> handler) => routes["POST " + path] = handler;
    public static void Get(string path, Func<object> handler) => routes["GET " + path] = _ => handler();

    public static async Task Handle(HttpContext ctx)
    {
        if (!routes.TryGetValue(ctx.Request.Method + " " + ctx.Request.Path, out var handler))
        {
            ctx.Response.StatusCode = 404;
            return;
        }
        string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
        var node = string.IsNullOrWhiteSpace(text) ? new JsonObject() : Camel(JsonNode.Parse(text));
        var body = node as JsonObject ?? new JsonObject { ["filas"] = node }; // the bulk loads post an array of rows
        object reply;
        lock (routes) reply = handler(body);
        if (reply is byte[] bytes)
        {
            ctx.Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
            await ctx.Response.Body.WriteAsync(bytes);
            return;
        }
        ctx.Response.ContentType = "application/json";
        await ctx.Response.WriteAsync(((JsonNode)reply).ToJsonString());
    }

    public static JsonObject Ok(JsonNode objetoGenerico, string mensaje = "Operación exitosa") =>
        new() { ["success"] = true, ["mensaje"] = mensaje, ["error"] = null, ["objetoGenerico"] = Copy(objetoGenerico) };

    public static JsonObject Fail(string error) =>
        new() { ["success"] = false, ["mensaje"] = error, ["error"] = error, ["objetoGenerico"] = null };

    /// <summary>Request bodies carry the client's member names (PascalCase); rows are kept with a lower first
    /// letter, which is how the client reads most keys back.</summary>
    public static JsonNode Camel(JsonNode node) => node switch
    {
        JsonObject o => new JsonObject(o.Select(p => KeyValuePair.Create(
            char.ToLowerInvariant(p.Key[0]) + p.Key.Substring(1), p.Value == null ? null : Camel(p.Value)))),
        JsonArray a => new JsonArray(a.Select(e => e == null ? null : Camel(e)).ToArray()),
        _ => node.DeepClone()
    };

    public static JsonNode Copy(JsonNode node) => node?.DeepClone();
    public static JsonArray Array(IEnumerable<JsonNode> rows) => new(rows.Select(r => r?.DeepClone()).ToArray());

    public static int Int(JsonObject o, string key) => o[key] is JsonValue v && decimal.TryParse(v.ToString(),
        System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? (int)d : 0;

    public static decimal Dec(JsonObject o, string key) => o[key] is JsonValue v && decimal.TryParse(v.ToString(),
        System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;

    public static string Str(JsonObject o, string key) => o[key]?.ToString() ?? "";

    public static DateTime Date(JsonObject o, string key) =>
        DateTime.TryParse(Str(o, key), System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : DateTime.MinValue;

    public static X509Certificate2 Certificate()
    {
        using var rsa = RSA.Create(2048);
        var req = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddDnsName("localhost");
        req.CertificateExtensions.Add(san.Build());
        using var cert = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pfx), null);
    }
}
