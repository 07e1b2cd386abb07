using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Belsania.StandIns;

/// <summary>
/// Stand-in for the cloud attendance API, on the framework's own web server at 127.0.0.1. It
/// serves what <c>cloud.json</c> in its folder holds, <c>{"devices":[{"serial","name"}],
/// "punches":[{"serial","deviceName","enrollId","time","inOut","temperature","verifyMode"}]}</c>,
/// and refuses any API key but the one it was started with.
/// </summary>
public static class CloudStandIn
{
    public static async Task<WebApplication> StartAsync(string folder, string apiKey, int port)
    {
        var app = WebServer(port);
        var file = Path.Combine(folder, "cloud.json");
        app.Use((context, next) => context.Request.Headers["X-Api-Key"] == apiKey ? next(context) : Refuse(context));
        app.MapGet("/api/devices", () => Read(file)["devices"]);
        app.MapGet("/api/attendance", (DateTime from, DateTime to) => new JsonArray(Read(file)["punches"]!.AsArray()
            .Where(p => p!["time"]!.GetValue<DateTime>().Date >= from.Date && p["time"]!.GetValue<DateTime>().Date <= to.Date)
            .Select(p => p!.DeepClone()).ToArray()));
        await app.StartAsync();
        return app;
    }

    /// <summary>A bare web server on 127.0.0.1, quiet but for warnings.</summary>
    internal static WebApplication WebServer(int port)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        return app;
    }

    private static Task Refuse(HttpContext context)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return Task.CompletedTask;
    }

    private static JsonNode Read(string file) =>
        File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))! : new JsonObject { ["devices"] = new JsonArray(), ["punches"] = new JsonArray() };
}
