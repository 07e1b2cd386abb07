namespace Belsania.Core.Attendance;

/// <summary>
/// Connection details for the cloud API, plus the Enroll ID matching rule used when
/// pulling records into a device.
/// </summary>
public sealed class CloudSettings
{
    public bool Enabled { get; set; }
    public string BaseUrl { get; set; } = "https://api.attendance.example";
    public string ApiKey { get; set; } = "";

    /// <summary>Pad character for matching device Enroll ID strings to cloud user ids.</summary>
    public string EnrollIdPadChar { get; set; } = "0";

    /// <summary>Pad every Enroll ID written to a device to this many characters. null leaves them alone.</summary>
    public int? EnrollIdLength { get; set; }

    /// <summary>Up to when the cloud has already been downloaded, so the next run only asks for what is new.</summary>
    public DateTime? LastDownload { get; set; }

    /// <summary>
    /// Only the URL and key are checked; Enabled is not consulted, so disabled settings still
    /// report issues.
    /// </summary>
    public IReadOnlyList<string> Validate()
    {
        var issues = new List<string>();
        // Surrounding spaces are trimmed before parsing, and any scheme but http or https is
        // rejected.
        if (!Uri.TryCreate(BaseUrl.Trim(), UriKind.Absolute, out var uri) ||
            uri.Scheme is not ("https" or "http"))
            issues.Add("Base URL must be a full http(s) address.");
        if (string.IsNullOrWhiteSpace(ApiKey))
            issues.Add("API key is required.");
        return issues;
    }
}
