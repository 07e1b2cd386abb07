namespace Belsania.Core.Enrollment;

/// <summary>
/// One per-device enrollment row.
/// </summary>
public sealed record DeviceEnrollmentEntry(
    string EnrollId,
    Credential Credential,
    UserRole Role,
    bool Enabled);
