/*
 * Checks the schedule planner and schedule validation. From the settings and a current time, the
 * planner works out each kind's next run and reports which runs are due. Completing a run moves
 * only that kind on, and updated settings are followed.
 */
using Belsania.Core.Scheduling;

namespace Belsania.Tests.Core;

public class SchedulePlannerTests
{
    // A Wednesday.
    private static readonly DateTime Now = new(2026, 3, 4, 9, 0, 0);

    /// <summary>
    /// Switches on the log download at the given time and days, plus a clock sync at 3:00 on
    /// Wednesdays, which has already passed at Now.
    /// </summary>
    private static ScheduleSettings Settings(TimeSpan time, params DayOfWeek[] days) => new()
    {
        LogDownload = new() { Enabled = true, Time = time, Days = [.. days] },
        ClockSync = new() { Enabled = true, Time = new(3, 0, 0), Days = [DayOfWeek.Wednesday] },
    };

    /// <summary>
    /// From Wednesday 9:00: 10:00 Wednesday is later today, 9:00 Wednesday equals now so it moves
    /// to next week, and 8:00 Thursday is tomorrow.
    /// </summary>
    [Theory]
    [InlineData(10, DayOfWeek.Wednesday, "2026-03-04 10:00")]
    [InlineData(9, DayOfWeek.Wednesday, "2026-03-11 09:00")]
    [InlineData(8, DayOfWeek.Thursday, "2026-03-05 08:00")]
    public void The_next_run_is_the_first_chosen_day_and_time_strictly_after_now(int hour, DayOfWeek day, string expected)
    {
        var planner = new SchedulePlanner(Settings(new(hour, 0, 0), day), Now);
        Assert.Equal(DateTime.Parse(expected), planner.NextRun(ScheduleKind.LogDownload));
    }

    [Fact]
    public void A_switched_off_entry_has_no_next_run()
    {
        var settings = Settings(new(10, 0, 0), DayOfWeek.Wednesday);
        settings.LogDownload.Enabled = false;
        var planner = new SchedulePlanner(settings, Now);

        Assert.Null(planner.NextRun(ScheduleKind.LogDownload));
        // The cloud download is never switched on here, so it has no run either.
        Assert.Null(planner.NextRun(ScheduleKind.CloudDownload));
    }

    [Fact]
    public void Due_runs_stay_due_until_completed_and_completing_moves_only_that_kind()
    {
        var settings = Settings(new(10, 0, 0), DayOfWeek.Wednesday);
        var planner = new SchedulePlanner(settings, Now);

        // At 9:59 nothing is due, since the 10:00 download has not come and the 3:00 clock sync
        // was planned for next week.
        Assert.Empty(planner.Due(Now.AddMinutes(59)));
        var later = Now.AddHours(2);
        // Updating with the same settings at 11:00 keeps the passed 10:00 run due until it is
        // completed.
        planner.Update(Settings(new(10, 0, 0), DayOfWeek.Wednesday), later);
        Assert.Equal([ScheduleKind.LogDownload], planner.Due(later));

        planner.Completed(ScheduleKind.LogDownload, later);
        Assert.Empty(planner.Due(later));
        // Completing at 11:00 moves the download to next Wednesday at 10:00, while the clock sync
        // stays at next Wednesday 3:00.
        Assert.Equal(Now.Date.AddDays(7).AddHours(10), planner.NextRun(ScheduleKind.LogDownload));
        Assert.Equal(Now.Date.AddDays(7).AddHours(3), planner.NextRun(ScheduleKind.ClockSync));
    }

    [Fact]
    public void A_changed_time_moves_the_run()
    {
        var planner = new SchedulePlanner(Settings(new(10, 0, 0), DayOfWeek.Wednesday), Now);

        // Changing the time to 11:30 at 9:30 replans the run for 11:30 today.
        planner.Update(Settings(new(11, 30, 0), DayOfWeek.Wednesday), Now.AddMinutes(30));

        Assert.Equal(Now.Date.AddHours(11.5), planner.NextRun(ScheduleKind.LogDownload));
    }

    [Fact]
    public void A_switched_on_entry_needs_a_time_and_a_day()
    {
        // The switched-off cloud entry with no time raises nothing, while the switched-on clock
        // sync with no time and no days raises both messages.
        var settings = new ScheduleSettings { ClockSync = new() { Enabled = true }, CloudDownload = new() { Time = null } };

        Assert.Equal(["Clock sync: choose a time.", "Clock sync: choose at least one day."], settings.Validate());
        Assert.Empty(Settings(new(1, 0, 0), DayOfWeek.Sunday).Validate());
    }
}
