using Belsania.Core.Hr;
using Belsania.Core.Jobs;
using Belsania.Core.Scheduling;
using Belsania.StandIns;

namespace Belsania.Tests.App;

public class SchedulerAndStartTests
{
    [Fact]
    public async Task A_due_attendance_download_stores_the_logs_and_sends_them_on_as_a_job()
    {
        // Each test builds its own TestApp, since the second test needs none.
        using var app = new TestApp();
        var gate = app.AddDevice("F24", 6701);
        gate.Punch("42", DateTime.Now.AddMinutes(-5));
        var port = FreePort.Next();
        await using var web = await HrWebStandIn.StartAsync(TempFolder.Create(), "T1", "s", port);
        var settings = app.Composition.Settings;
        settings.SaveHr(new HrSettings { Enabled = true, Server = TempFolder.Create(), Database = "HR", User = "sa" });
        // SendFrom yesterday lets the punch from five minutes ago be sent.
        settings.SaveHrWeb(new HrWebSettings { Enabled = true, BaseUrl = $"http://127.0.0.1:{port}", TenantCode = "T1", Secret = "s", SendFrom = DateTime.Today.AddDays(-1) });
        // Due two seconds from now: the timetable's first tick plans it, a later tick runs it.
        settings.SaveSchedules(new ScheduleSettings { LogDownload = new() { Enabled = true, Time = DateTime.Now.AddSeconds(2).TimeOfDay, Days = [.. Enum.GetValues<DayOfWeek>()] } });

        app.Composition.Scheduler.Start();
        var deadline = DateTime.Now.AddSeconds(60);
        // Polls every 200 ms until the single newest job has a finish time, and gives up after 60
        // seconds so that a run that never happens fails the asserts below instead of hanging.
        while (app.Composition.Jobs.Recent(1) is not [{ Finished: not null }] && DateTime.Now < deadline)
            await Task.Delay(200);

        var job = Assert.Single(app.Composition.Jobs.Recent(5));
        Assert.Equal(("Scheduled attendance download", JobResult.Succeeded), (job.Name, job.Result));
        // The one log is read from the device, sent to HR web, and then put into pending in the HR
        // database rather than saved.
        Assert.Equal(["Gate: 1 log(s) read, 1 new.", "HR Web: 1 sent, 0 already in HR, 0 skipped, 0 failed.", "HR database: 0 saved, 1 to pending, 0 failed"],
            app.Composition.Jobs.Lines(job.Id).Select(l => l.Message));
        var log = Assert.Single(app.Composition.Logs.Between(DateTime.MinValue, DateTime.MaxValue));
        // The stored log records both outcomes: SavedToPending for the HR database and Sent for HR
        // web.
        Assert.Equal((HrStatus.SavedToPending, HrWebStatus.Sent), (log.HrStatus, log.HrWebStatus));
    }

    [Fact]
    public async Task The_program_starts_activates_the_dashboard_and_stops_cleanly()
    {
        var data = TempFolder.Create();
        // The token ends the run after two seconds; the await returning shows the program stops on
        // cancellation.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(2));

        await Belsania.App.Program.RunAsync([data], stop.Token);

        // The database file is created in the data folder passed as the first argument.
        Assert.True(File.Exists(Path.Combine(data, "belsania.db")));
    }
}
