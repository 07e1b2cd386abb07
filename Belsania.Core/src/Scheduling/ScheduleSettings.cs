namespace Belsania.Core.Scheduling;

/// <summary>The timetable: one entry per <see cref="ScheduleKind"/>. Every entry starts switched off.</summary>
public sealed class ScheduleSettings
{
    public ScheduleEntry LogDownload { get; set; } = new();
    public ScheduleEntry ClockSync { get; set; } = new();
    public ScheduleEntry CloudDownload { get; set; } = new();

    public static string Describe(ScheduleKind kind) => kind switch
    {
        ScheduleKind.LogDownload => "Attendance download",
        ScheduleKind.ClockSync => "Clock sync",
        ScheduleKind.CloudDownload => "Cloud download",
        _ => kind.ToString(),
    };

    /// <summary>A switched-off entry is never checked, so it may be left half filled in.</summary>
    public IReadOnlyList<string> Validate()
    {
        var problems = new List<string>();
        foreach (var (kind, entry) in new[] { (ScheduleKind.LogDownload, LogDownload), (ScheduleKind.ClockSync, ClockSync), (ScheduleKind.CloudDownload, CloudDownload) })
        {
            if (!entry.Enabled) continue;
            if (entry.Time is null) problems.Add($"{Describe(kind)}: choose a time.");
            if (entry.Days.Count == 0) problems.Add($"{Describe(kind)}: choose at least one day.");
        }
        return problems;
    }
}
