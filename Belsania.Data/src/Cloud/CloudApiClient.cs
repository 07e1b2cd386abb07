/*
 * Reads the device list and attendance punches from a cloud HTTP API and turns the punches into
 * AttendanceLog records. The constructor fixes the base address and the key header once on one
 * HttpClient, which every request then reuses. Both public calls go through GetAsync, which turns
 * a missing answer, a refused key, a failing status or an unreadable body into a CloudApiException
 * whose message is meant for the operator. Dispose releases the HttpClient.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;

namespace Belsania.Data.Cloud;

/// <summary>
/// The cloud attendance API: <c>GET /api/devices</c> and <c>GET /api/attendance?from=&amp;to=</c>,
/// signed with the <c>X-Api-Key</c> header.
/// </summary>
public sealed class CloudApiClient : IDisposable
{
    /// <summary>
    /// Web defaults read camelCase JSON property names case-insensitively, so a field "serial"
    /// binds to Serial.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly CloudSettings _settings;
    private readonly HttpClient _http;

    public CloudApiClient(CloudSettings settings)
    {
        _settings = settings;
        _http = new HttpClient { BaseAddress = new Uri(settings.BaseUrl.Trim().TrimEnd('/') + "/") };
        _http.DefaultRequestHeaders.Add("X-Api-Key", settings.ApiKey.Trim());
    }

    public async Task<IReadOnlyList<CloudDevice>> GetDevicesAsync() => await GetAsync<List<CloudDevice>>("api/devices");

    /// <summary>The punches of the days from <paramref name="from"/> to <paramref name="to"/>, both included.</summary>
    public async Task<IReadOnlyList<AttendanceLog>> GetAttendanceAsync(DateTime from, DateTime to)
    {
        // Only the day is sent, in invariant yyyy-MM-dd form, so any time of day in from or to is
        // ignored.
        var punches = await GetAsync<List<CloudPunch>>(
            $"api/attendance?from={from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&to={to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}");
        // EnrollId is kept as the cloud sent it, while CardNo is the trimmed id padded to the
        // configured length with the configured character.
        return punches.Select(p => new AttendanceLog
        {
            Source = LogSource.Cloud,
            SourceRef = p.Serial,
            SourceName = p.DeviceName,
            EnrollId = p.EnrollId,
            CardNo = TrMapping.PadEnrollId(p.EnrollId.Trim(), _settings.EnrollIdLength, _settings.EnrollIdPadChar),
            Timestamp = p.Time,
            InOutLabel = p.InOut,
            Temperature = p.Temperature,
            VerifyMode = p.VerifyMode,
        }).ToList();
    }

    private async Task<T> GetAsync<T>(string path)
    {
        HttpResponseMessage response;
        try
        {
            // The request uses the shared default headers, so the API key travels with every call.
            response = await _http.GetAsync(path);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // A TaskCanceledException here also covers an HttpClient timeout, so a slow cloud gets
            // the same "did not answer" message.
            throw new CloudApiException($"The cloud at {_settings.BaseUrl} did not answer: {ex.Message}", ex);
        }

        // Disposing the response on every path, including the throws below, releases the
        // connection.
        using (response)
        {
            // 401 and 403 are checked before the general success test so that a bad key gets its
            // own message rather than a bare status code.
            if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
                throw new CloudApiException("The cloud refused the API key. Check it in Settings.");
            if (!response.IsSuccessStatusCode)
                throw new CloudApiException($"The cloud answered {(int)response.StatusCode} {response.ReasonPhrase}.");
            try
            {
                // A JSON null body would otherwise return null, so it is turned into a
                // JsonException and reported by the catch below like any other unreadable reply.
                return await response.Content.ReadFromJsonAsync<T>(Json) ?? throw new JsonException("Empty reply.");
            }
            catch (Exception ex) when (ex is JsonException or NotSupportedException)
            {
                throw new CloudApiException($"The cloud's reply could not be read: {ex.Message}", ex);
            }
        }
    }

    public void Dispose() => _http.Dispose();

    /// <summary>
    /// The record is bound through its constructor parameters, and the case-insensitive options
    /// match them to the reply's camelCase names.
    /// </summary>
    private sealed record CloudPunch(string Serial, string DeviceName, string EnrollId, DateTime Time, string? InOut, decimal? Temperature, int VerifyMode);
}
