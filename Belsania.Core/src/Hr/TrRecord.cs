/*
 * Holds one access transaction as an immutable record whose members are set only at creation;
 * every member except ImportFrom is required there, and ImportFrom defaults to an empty string.
 */
namespace Belsania.Core.Hr;

/// <summary>
/// Access transaction record.
/// </summary>
public sealed record TrRecord
{
    /// <summary>
    /// Date and Time are two separate DateTime values, and nothing here combines them or checks
    /// that they agree.
    /// </summary>
    public required DateTime Date { get; init; }
    public required DateTime Time { get; init; }
    public required string CardNo { get; init; }
    public required string Status { get; init; }
    public required string UnitNo { get; init; }
    public required string ReaderNo { get; init; }
    public required string ContName { get; init; }
    public required string DrName { get; init; }
    public required string TransCode { get; init; }
    public required string TransDesc { get; init; }
    public required string BusNo { get; init; }
    public required string Job { get; init; }
    public required string Temperature { get; init; }
    public required int DeviceId { get; init; }
    public string ImportFrom { get; init; } = "";
}
