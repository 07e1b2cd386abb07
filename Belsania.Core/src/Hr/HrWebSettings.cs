using Belsania.Core.Attendance;

namespace Belsania.Core.Hr;

/// <summary>
/// Connection settings for the HR web destination — sending attendance to
/// <c>POST /api/attendance/webhook/{tenantCode}</c> instead of into the HR database
/// directly ("SQL mode", <see cref="HrSettings"/>).
/// </summary>
/// <remarks>
/// <see cref="SendCloudPunches"/> is a separate switch for punches read from the cloud
/// channel (<see cref="LogSource.Cloud"/>).
/// </remarks>
public sealed class HrWebSettings
{
    public bool Enabled { get; set; } = false;

    // The production API root, set here so an install never has to type it.
    public string BaseUrl { get; set; } = "https://api.hr.example";

    /// <summary>Alphanumeric, up to 50 characters.</summary>
    public string TenantCode { get; set; } = string.Empty;

    /// <summary>Up to 128 characters.</summary>
    public string Secret { get; set; } = string.Empty;

    /// <summary>
    /// The date to send punches from.
    /// </summary>
    public DateTime? SendFrom { get; set; }

    public bool SendDevicePunches { get; set; } = true;

    public bool SendUsbPunches { get; set; } = true;

    /// <summary>
    /// Also send cloud-channel punches to the HR API.
    /// </summary>
    public bool SendCloudPunches { get; set; } = false;

    /// <summary>
    /// The order is fixed as device, USB, cloud; the list is empty when every switch is off, which
    /// Validate reports.
    /// </summary>
    public IReadOnlyList<LogSource> GetSources()
    {
        var sources = new List<LogSource>();
        if (SendDevicePunches) sources.Add(LogSource.Device);
        if (SendUsbPunches) sources.Add(LogSource.UsbFile);
        if (SendCloudPunches) sources.Add(LogSource.Cloud);
        return sources;
    }

    /// <summary>
    /// Trailing slashes are stripped so the path never has "//"; the tenant code is escaped so any
    /// character stays in one path segment.
    /// </summary>
    public Uri GetWebhookUri() => new(
        $"{BaseUrl.Trim().TrimEnd('/')}/api/attendance/webhook/{Uri.EscapeDataString(TenantCode.Trim())}");

    /// <summary>What is missing or wrong, in a form that can be shown back to whoever set this up.</summary>
    public IReadOnlyList<string> Validate()
    {
        var problems = new List<string>();
        // A relative or non-http address fails here, before GetWebhookUri builds a URL from it.
        if (!Uri.TryCreate(BaseUrl.Trim(), UriKind.Absolute, out var baseUri)
            || baseUri.Scheme is not ("https" or "http"))
            problems.Add("API address must be a full http(s) address.");

        if (string.IsNullOrWhiteSpace(TenantCode))
            problems.Add("Tenant code is required.");

        if (string.IsNullOrWhiteSpace(Secret))
            problems.Add("Webhook secret is required.");

        // With no start date there is nothing to bound what is sent, so it must be chosen.
        if (SendFrom is null)
            problems.Add("Choose the date to send punches from.");

        // With every source off, nothing would ever be sent.
        if (!SendDevicePunches && !SendUsbPunches && !SendCloudPunches)
            problems.Add("Choose at least one kind of punch to send.");

        return problems;
    }
}
