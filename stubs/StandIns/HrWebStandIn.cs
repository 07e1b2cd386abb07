using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Belsania.StandIns;

/// <summary>
/// Stand-in for the HR web API's attendance webhook, on the framework's own web server at
/// 127.0.0.1. It takes the tenant and secret it was started with only, keeps every punch it
/// received in <c>hrweb.json</c> in its folder, and answers <c>duplicate</c> for an id it holds.
/// </summary>
public static class HrWebStandIn
{
    public static async Task<WebApplication> StartAsync(string folder, string tenant, string secret, int port)
    {
        var app = CloudStandIn.WebServer(port);
        var file = Path.Combine(folder, "hrweb.json");
        var gate = new Lock();
        app.MapPost("/api/attendance/webhook/{code}", async (string code, HttpContext context) =>
        {
            if (code != tenant) return Results.NotFound();
            if (context.Request.Headers["X-Webhook-Secret"] != secret) return Results.Unauthorized();
            var punches = (await JsonNode.ParseAsync(context.Request.Body))?["punches"]?.AsArray() ?? [];
            var results = new JsonArray();
            lock (gate)
            {
                var held = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : [];
                foreach (var punch in punches)
                {
                    var id = punch!["id"]!.GetValue<long>();
                    var duplicate = held.Any(h => h!["id"]!.GetValue<long>() == id);
                    if (!duplicate) held.Add(punch.DeepClone());
                    results.Add(new JsonObject { ["id"] = id, ["status"] = duplicate ? "duplicate" : "created" });
                }
                File.WriteAllText(file, held.ToJsonString());
            }
            return Results.Json(new JsonObject { ["results"] = results });
        });
        await app.StartAsync();
        return app;
    }
}
