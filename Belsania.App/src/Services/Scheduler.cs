using Belsania.Core.Attendance;
using Belsania.Core.Jobs;
using Belsania.Core.Scheduling;
using Belsania.Data;
using Microsoft.Extensions.Logging;
using Belsania.Core.Devices;
using Belsania.Data.Hr;

namespace Belsania.App.Services;

/// <summary>
/// A timer that watches the day of the week and the time of day, and runs the automatic jobs
/// that are due. It is a strict timetable: a job that is switched off never runs, and a device
/// that is switched off is never touched.
///
/// Every run is recorded as a job under the logs, with which devices were done and which
/// failed, so the side tells the truth about what the timetable did overnight.
/// </summary>
public sealed class Scheduler : IDisposable
{
    /// <summary>
    /// A due job is noticed up to this long after its time, since the planner is only asked once
    /// per tick.
    /// </summary>
    private static readonly TimeSpan Tick = TimeSpan.FromSeconds(20);

    private readonly SettingsRepository settings;
    private readonly DeviceRepository devices;
    private readonly AttendanceLogRepository logs;
    private readonly AttendanceService attendance;
    private readonly DeviceJobs deviceJobs;
    private readonly JobRepository jobs;
    private readonly ScheduleStatus status;
    private readonly ILogger<Scheduler> logger;

    private CancellationTokenSource? _cts;
    private Task? _loop;
    private SchedulePlanner? _planner;

    public Scheduler(
        SettingsRepository settings,
        DeviceRepository devices,
        AttendanceLogRepository logs,
        AttendanceService attendance,
        DeviceJobs deviceJobs,
        JobRepository jobs,
        ScheduleStatus status,
        ILogger<Scheduler> logger)
    {
        this.settings = settings;
        this.devices = devices;
        this.logs = logs;
        this.attendance = attendance;
        this.deviceJobs = deviceJobs;
        this.jobs = jobs;
        this.status = status;
        this.logger = logger;
    }

    /// <summary>Start the schedule. It wakes, asks "is anything due?", and sleeps again.</summary>
    public void Start()
    {
        _cts = new CancellationTokenSource();
        // Task.Run keeps the loop off the thread that calls Start, so the first tick's work does
        // not hold that thread up.
        _loop = Task.Run(() => LoopAsync(_cts.Token));
    }

    public void Dispose()
    {
        _cts?.Cancel();
        // Cancelling leaves the loop task cancelled, so Wait throws an AggregateException. A run
        // still busy after five seconds is not waited for.
        try { _loop?.Wait(TimeSpan.FromSeconds(5)); }
        catch (AggregateException) { }
        _cts?.Dispose();
    }

    private async Task LoopAsync(CancellationToken ct)
    {
        using var timer = new PeriodicTimer(Tick);
        while (!ct.IsCancellationRequested)
        {
            try
            {
                // The first tick runs at once on start, before any wait.
                await TickAsync(ct);
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                return;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Scheduled run failed");
                // Clears the status line even when the failure came before a job started.
                status.Running = null;
            }

            // Cancellation here throws out of the loop instead of returning false.
            if (!await timer.WaitForNextTickAsync(ct))
            {
                return;
            }
        }
    }

    private async Task TickAsync(CancellationToken ct)
    {
        var schedules = settings.LoadSchedules();
        var now = DateTime.Now;
        // The planner is built once. Later ticks pass it the freshly loaded settings, so edits in
        // Settings apply without a restart.
        _planner ??= new SchedulePlanner(schedules, now);
        _planner.Update(schedules, now);
        UpdateSummary();

        foreach (var kind in _planner.Due(now))
        {
            // Cancellation is only checked between jobs; a job already running is not interrupted.
            ct.ThrowIfCancellationRequested();
            status.Running = $"Running scheduled {ScheduleSettings.Describe(kind).ToLowerInvariant()}...";
            try
            {
                await RunAsync(kind);
            }
            finally
            {
                // In finally, so the planner hears of the run and the status clears even when
                // RunAsync throws. That exception then skips the remaining due kinds of this tick.
                _planner.Completed(kind, DateTime.Now);
                status.Running = null;
                UpdateSummary();
            }
        }
    }

    // One scheduled job

    /// <summary>
    /// Run one scheduled job and put what happened in the logs. The job opens before the first
    /// device is touched and is sealed afterwards, so a job that fails half way through says so
    /// instead of quietly disappearing.
    /// </summary>
    private async Task RunAsync(ScheduleKind kind)
    {
        var job = jobs.Start("Scheduled " + ScheduleSettings.Describe(kind).ToLowerInvariant(), "Schedule");
        var lines = new List<(string Text, bool NeedsAttention)>();

        switch (kind)
        {
            case ScheduleKind.ClockSync:
                foreach (var device in ReachableDevices())
                {
                    var result = await deviceJobs.RunAsync(
                        "Clock sync",
                        device,
                        client =>
                        {
                            // Sets the device to this machine's clock, then reads it back, so the
                            // message shows what the device actually holds.
                            client.SetTime(DateTime.Now);
                            return client.GetTime();
                        },
                        after => $"Clock set to {after:yyyy-MM-dd HH:mm:ss}");
                    lines.Add((device.Name + ": " + result.Message, !result.Succeeded));
                }
                break;

            case ScheduleKind.LogDownload:
                foreach (var device in ReachableDevices())
                {
                    // Devices are downloaded one after another, and everything waiting is sent
                    // once afterwards.
                    var result = await attendance.DownloadAsync(device, clearAfterReading: true);
                    lines.Add((device.Name + ": " + result.Message, !result.Succeeded));
                }
                await SendWaitingAsync(lines);
                break;

            case ScheduleKind.CloudDownload:
                // The cloud is not one of the device cards, so it runs on its own: from the last
                // good day to today.
                var cloud = settings.LoadCloud();
                // Any validation entry at all counts as not set up.
                if (!cloud.Enabled || cloud.Validate().Count > 0)
                {
                    lines.Add(("The cloud API is not set up or switched off in Settings.", true));
                }
                else
                {
                    // .Date drops the time, so the whole day of the last download is fetched
                    // again. Without a last download it starts at yesterday's midnight.
                    var from = (cloud.LastDownload ?? DateTime.Today.AddDays(-1)).Date;
                    var result = await attendance.DownloadCloudAsync(from, DateTime.Today, null);
                    lines.Add(("Cloud: " + result.Message, !result.Succeeded));
                    await SendWaitingAsync(lines);
                }
                break;
        }

        // A job that touched nothing — no device configured, none switched on — still says so
        // rather than writing an empty job to the logs.
        if (lines.Count == 0)
        {
            lines.Add(("No active network or serial devices.", false));
        }

        foreach (var (text, problem) in lines)
        {
            jobs.AddLine(job.Id, text, problem);
        }

        // For example, one failure in three lines gives "1 of 3 step(s) failed" and
        // Partial. The "no active devices" line counts as done.
        var failed = lines.Count(l => l.NeedsAttention);
        var summary = failed == 0
            ? $"{lines.Count} step(s) done"
            : $"{failed} of {lines.Count} step(s) failed";
        jobs.Finish(job,
            failed == 0 ? JobResult.Succeeded :
            failed == lines.Count ? JobResult.Failed : JobResult.Partial,
            summary);
    }

    /// <summary>
    /// After a download, move what it collected on the way to the companies' own systems, with
    /// whichever interface is switched on. And everything else still waiting is handed to the
    /// company API, so an attendance run that downloaded nothing but had rows from earlier days
    /// finishes what it started.
    /// </summary>
    private async Task SendWaitingAsync(List<(string Text, bool NeedsAttention)> lines)
    {
        var web = settings.LoadHrWeb();
        // HR Web is only called when it is on, valid and has rows waiting in its scope.
        if (web.Enabled && web.Validate().Count == 0
            && logs.CountWebWaiting(WebScope.FromSettings(web)) > 0)
        {
            var result = await attendance.SendToHrWebAsync(null, null);
            lines.Add(("HR Web: " + result.Message, result.HasProblems));
        }

        if (!settings.LoadHr().Enabled)
        {
            return;
        }
        var pending = logs.CountByHrStatus();
        // Rows that failed before are retried together with rows never sent.
        if (pending.NotSent + pending.Failed == 0)
        {
            return;
        }

        var got = await attendance.SendToHrAsync();
        // A missing Summary means the send gave an Error instead, which is always flagged.
        lines.Add(got.Summary is { } summary
            ? ($"HR database: {summary.SavedToTr} saved, {summary.SavedToPending} to pending, {summary.Failed} failed", summary.Failed > 0)
            : ("HR database: " + got.Error, true));
    }

    /// <summary>
    /// Switched-off devices and USB connections are never included.
    /// </summary>
    private IEnumerable<DeviceConfig> ReachableDevices() =>
        devices.GetAll().Where(d =>
            d.IsActive
            && d.Connection != ConnectionType.Usb);

    private void UpdateSummary()
    {
        // Before the first tick there is no planner and the summary stays as it was.
        if (_planner == null)
        {
            return;
        }
        // Kinds with no next run are left out, e.g. "Next: clock sync at 03:00 · attendance
        // download at 06:30".
        var next = Enum.GetValues<ScheduleKind>()
            .Select(k => (kind: k, at: _planner.NextRun(k)))
            .Where(x => x.at != null)
            .Select(x => $"{ScheduleSettings.Describe(x.kind).ToLowerInvariant()} at {x.at:HH:mm}")
            .ToList();

        status.Summary = next.Count == 0
            ? "No automatic jobs. Set them up in Settings."
            : "Next: " + string.Join(" · ", next);
    }
}
