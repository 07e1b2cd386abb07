/*
 * Posts attendance punches as JSON to the HR web API's webhook and reports, per punch id, whether
 * HR Web created it, already had it, or rejected it. The secret header is set once in the
 * constructor on one HttpClient. SendAsync maps a missing answer, an HTTP failure or an unreadable
 * reply to an HrWebException with an operator message, and TestAsync reuses it with an empty
 * batch.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Belsania.Core.Hr;

namespace Belsania.Data.Hr;

/// <summary>
/// The HR web API's attendance webhook: punches are posted to
/// <see cref="HrWebSettings.GetWebhookUri"/> with the <c>X-Webhook-Secret</c> header, and each
/// comes back created, duplicate or rejected.
/// </summary>
public sealed class HrWebClient : IDisposable
{
    /// <summary>
    /// The web defaults write the anonymous body's property names in camelCase, such as "localTime"
    /// and "deviceId".
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HrWebSettings _settings;
    private readonly HttpClient _http = new();

    public HrWebClient(HrWebSettings settings)
    {
        _settings = settings;
        _http.DefaultRequestHeaders.Add("X-Webhook-Secret", settings.Secret.Trim());
    }

    /// <summary>Posts no punches: proves the address, tenant and secret.</summary>
    public async Task<string> TestAsync()
    {
        // Any success status with a readable reply counts as a pass, because an empty batch
        // produces no per-punch results to check.
        await SendAsync([]);
        return $"HR Web accepted tenant {_settings.TenantCode.Trim()}.";
    }

    /// <summary>What HR Web made of each punch, by punch id.</summary>
    public async Task<IReadOnlyDictionary<long, (HrWebStatus Status, string? Reason)>> SendAsync(IReadOnlyList<HrWebPunch> punches)
    {
        // The wire carries the punch's wall-clock time with Malaysia's offset.
        var body = new
        {
            punches = punches.Select(p => new
            {
                p.Id, p.DeviceId, p.DeviceName, p.UserId, p.UserName,
                LocalTime = new DateTimeOffset(DateTime.SpecifyKind(p.LocalTime, DateTimeKind.Unspecified), HrWebMapping.MalaysiaOffset),
                p.VerifyMode, p.VerifyModeText, p.InOut, p.InOutText, p.Temperature,
            }),
        };

        HttpResponseMessage response;
        try
        {
            // The body's punches sequence is enumerated during serialization, so each punch's time
            // is converted at this point.
            response = await _http.PostAsJsonAsync(_settings.GetWebhookUri(), body, Json);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            throw new HrWebException($"HR Web at {_settings.BaseUrl} did not answer: {ex.Message}", ex);
        }

        using (response)
        {
            // 401 and 403 point to the secret, and 404 to the tenant, and both are checked before
            // the general success test so each gets its own message.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                throw new HrWebException("HR Web refused the webhook secret. Check it in Settings.");
            if (response.StatusCode == HttpStatusCode.NotFound)
                throw new HrWebException($"HR Web does not know tenant {_settings.TenantCode.Trim()}.");
            if (!response.IsSuccessStatusCode)
                throw new HrWebException($"HR Web answered {(int)response.StatusCode} {response.ReasonPhrase}.");
            try
            {
                var reply = await response.Content.ReadFromJsonAsync<Reply>(Json) ?? throw new JsonException("Empty reply.");
                // "created" maps to Sent and "duplicate" to AlreadyInHr. Any other status string,
                // unknown ones included, counts as Failed, and its reason is kept.
                return reply.Results.ToDictionary(r => r.Id, r => (r.Status switch
                {
                    "created" => HrWebStatus.Sent,
                    "duplicate" => HrWebStatus.AlreadyInHr,
                    _ => HrWebStatus.Failed,
                }, r.Reason));
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException or ArgumentException)
            {
                throw new HrWebException($"HR Web's reply could not be read: {ex.Message}", ex);
            }
        }
    }

    public void Dispose() => _http.Dispose();

    /// <summary>
    /// Results binds case-insensitively to the reply's "results" array, and a missing array
    /// surfaces as an exception at ToDictionary.
    /// </summary>
    private sealed record Reply(List<Result> Results);

    private sealed record Result(long Id, string Status, string? Reason);
}
