/*
 * Defines attendance report data: a single punch record with required card and time, a per-day
 * summary with In, nullable Out and punch count, and report column descriptors.
 */
namespace Belsania.Core.Reports;

public sealed record Punch
{
    /// <summary>
    /// Object initializers must set CardNo and Time; the other text fields default to empty
    /// strings.
    /// </summary>
    public required string CardNo { get; init; }
    public string EmployeeId { get; init; } = "";
    public string Name { get; init; } = "";
    public required DateTime Time { get; init; }
    public string Device { get; init; } = "";
    public string VerifiedBy { get; init; } = "";
    public string Temperature { get; init; } = "";
}

public sealed record DailyInOut(
    DateTime Date,
    string CardNo,
    string EmployeeId,
    string Name,
    TimeSpan In,
    TimeSpan? Out,
    int Punches);

public sealed record ReportColumn(string Header, ColumnKind Kind);
