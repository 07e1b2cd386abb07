namespace Belsania.Core.Scheduling;

/// <summary>One automatic job of the timetable: on or off, at a time of day, on chosen days.</summary>
public sealed class ScheduleEntry
{
    public bool Enabled { get; set; }

    /// <summary>Time of day; null until one is chosen.</summary>
    public TimeSpan? Time { get; set; }

    public List<DayOfWeek> Days { get; set; } = [];
}
