using System;

namespace Belsania.Core.Hr;

/// <summary>
/// A single HR-web punch.
/// </summary>
public sealed record HrWebPunch
{
    public required long Id { get; init; }
    public required string DeviceId { get; init; }
    public required string DeviceName { get; init; }
    public required int UserId { get; init; }
    public string? UserName { get; init; }
    /// <summary>Local wall-clock time of the punch.</summary>
    public required DateTime LocalTime { get; init; }
    /// <summary>Verify mode from HR-web, kept as the raw string.</summary>
    public required string VerifyMode { get; init; }
    public string? VerifyModeText { get; init; }
    /// <summary>Raw in/out flag from HR-web.</summary>
    public required string InOut { get; init; }
    public required string InOutText { get; init; }
    /// <summary>
    /// Null means no temperature came with this punch.
    /// </summary>
    public decimal? Temperature { get; init; }
}

/// <summary>
/// Carries either a mapped punch or the reason a raw entry was skipped; both are nullable, so
/// callers check which one is set.
/// </summary>
public sealed record HrWebMapResult(HrWebPunch? Punch, string? SkipReason);
