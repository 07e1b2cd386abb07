namespace Belsania.Core.Scheduling;

/// <summary>
/// When each automatic job runs next. A run stays due until it is reported completed, so a job
/// noticed late still runs once.
/// </summary>
public sealed class SchedulePlanner
{
    private readonly Dictionary<ScheduleKind, (ScheduleEntry Entry, string Setting, DateTime? Next)> _plans = [];

    public SchedulePlanner(ScheduleSettings settings, DateTime now) => Update(settings, now);

    public DateTime? NextRun(ScheduleKind kind) => _plans[kind].Next;

    /// <summary>Entries whose settings did not change keep their next run, even one already due.</summary>
    public void Update(ScheduleSettings settings, DateTime now)
    {
        foreach (var kind in Enum.GetValues<ScheduleKind>())
        {
            var entry = Entry(settings, kind);
            if (!_plans.TryGetValue(kind, out var plan) || Setting(entry) != plan.Setting)
                _plans[kind] = (entry, Setting(entry), NextAfter(entry, now));
        }
    }

    public IReadOnlyList<ScheduleKind> Due(DateTime now) =>
        _plans.Where(p => p.Value.Next <= now).Select(p => p.Key).Order().ToList();

    public void Completed(ScheduleKind kind, DateTime at) =>
        _plans[kind] = _plans[kind] with { Next = NextAfter(_plans[kind].Entry, at) };

    private static string Setting(ScheduleEntry entry) =>
        $"{entry.Enabled}|{entry.Time}|{string.Join(",", entry.Days.Distinct().Order())}";

    private static ScheduleEntry Entry(ScheduleSettings settings, ScheduleKind kind) => kind switch
    {
        ScheduleKind.ClockSync => settings.ClockSync,
        ScheduleKind.CloudDownload => settings.CloudDownload,
        _ => settings.LogDownload,
    };

    /// <summary>The first chosen day and time strictly after <paramref name="after"/>.</summary>
    private static DateTime? NextAfter(ScheduleEntry entry, DateTime after)
    {
        if (!entry.Enabled || entry.Time is not { } time) return null;
        for (var day = 0; day <= 7; day++)
        {
            var candidate = after.Date.AddDays(day) + time;
            if (candidate > after && entry.Days.Contains(candidate.DayOfWeek)) return candidate;
        }
        return null;
    }
}
