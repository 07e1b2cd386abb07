/*
 * Moves attendance from devices, USB files and the cloud API into the local log store, and sends
 * stored logs on to the HR database and to HR Web. Each intake path adds logs through the store's
 * Add and reports the count read beside the count that call returns as new. The two send paths
 * each fetch the logs waiting for their target, map each one with its device's config, and write a
 * status back per log so the store records how far each log got. Failures from the device, cloud,
 * database or web client are turned into result messages rather than thrown.
 */
using System.Data.Common;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Hr;
using Belsania.Data;
using Belsania.Data.Cloud;
using Belsania.Data.Hr;

namespace Belsania.App.Services;

/// <summary>
/// Brings attendance in (devices, USB files, the cloud) into the local store, and sends what
/// waits there on to the HR database and HR Web.
/// </summary>
public sealed class AttendanceService(
    DeviceJobs deviceJobs,
    AttendanceLogRepository logs,
    DeviceRepository devices,
    EnrollmentRepository enrollments,
    SettingsRepository settings)
{
    /// <summary>HR Web takes punches in posts of this many.</summary>
    private const int WebBatch = 100;

    /// <summary><paramref name="clearAfterReading"/> reads only what the device has not given before.</summary>
    public async Task<AttendanceResult> DownloadAsync(DeviceConfig device, bool clearAfterReading)
    {
        // clearAfterReading becomes newOnly on the device read; a device failure returns its
        // message unchanged and nothing is stored.
        var result = await deviceJobs.RunAsync("Download", device, c => c.ReadLogs(newOnly: clearAfterReading), read => $"{read.Count} read");
        if (!result.Succeeded) return new AttendanceResult(false, result.Message);
        var added = logs.Add(result.Value!);
        return new AttendanceResult(true, $"{result.Value!.Count} log(s) read, {added} new.");
    }

    /// <summary>Lines that cannot be read are reported by their line number; the rest are stored.</summary>
    public AttendanceResult ImportUsbFile(string path, UsbLogFormat format, string inOutLabel)
    {
        // File.ReadLines streams the file; the parser returns both the good logs and one issue per
        // unreadable line.
        var parsed = UsbLogParser.Parse(File.ReadLines(path), format, inOutLabel);
        var added = logs.Add(parsed.Logs);
        var message = $"{parsed.Logs.Count} log(s) read from {Path.GetFileName(path)}, {added} new.";
        if (parsed.Issues.Count > 0)
            message += " Not read: " + string.Join(" ", parsed.Issues.Select(i => $"line {i.Line}: {i.Message}"));
        // Good lines are stored even when some lines fail, yet any issue makes the result
        // unsuccessful.
        return new AttendanceResult(parsed.Issues.Count == 0, message);
    }

    /// <summary>Fetches the days from <paramref name="from"/> to <paramref name="to"/> and remembers how far the cloud is downloaded.</summary>
    public async Task<AttendanceResult> DownloadCloudAsync(DateTime from, DateTime to, IProgress<string>? progress)
    {
        var cloud = settings.LoadCloud();
        try
        {
            progress?.Report($"Asking the cloud for {from:yyyy-MM-dd} to {to:yyyy-MM-dd}...");
            using var client = new CloudApiClient(cloud);
            var fetched = await client.GetAttendanceAsync(from, to);
            var added = logs.Add(fetched);
            // LastDownload moves to the end date only after the logs are stored; a
            // CloudApiException skips the save, so the mark stays where it was. Other exceptions
            // are not caught here.
            cloud.LastDownload = to;
            settings.SaveCloud(cloud);
            return new AttendanceResult(true, $"{fetched.Count} log(s) fetched, {added} new.");
        }
        catch (CloudApiException ex)
        {
            return new AttendanceResult(false, ex.Message);
        }
    }

    /// <summary>Every log waiting for the HR database, each marked with where it went.</summary>
    public async Task<HrSendResult> SendToHrAsync()
    {
        var hr = settings.LoadHr();
        // Disabled or invalid HR settings stop the send before any database work.
        if (!hr.Enabled || hr.Validate().Count > 0)
            return new HrSendResult(null, "The HR database is not set up or switched off in Settings.");
        // The whole database send runs on a pool thread, so the caller awaits it instead of
        // blocking.
        return await Task.Run(() =>
        {
            TrWriter writer;
            try
            {
                writer = TrWriter.Open(hr);
            }
            catch (Exception ex) when (ex is DbException or HrDatabaseException)
            {
                return new HrSendResult(null, "The HR database could not be reached: " + ex.Message);
            }

            using (writer)
            {
                // Logs whose device id is missing or unknown are mapped with a null device.
                var byId = devices.GetAll().ToDictionary(d => d.Id);
                int tr = 0, pending = 0, failed = 0;
                foreach (var stored in logs.WaitingForHr())
                {
                    var record = TrMapping.From(stored.Log, stored.Log.DeviceId is { } id ? byId.GetValueOrDefault(id) : null);
                    HrStatus status;
                    try
                    {
                        // A null mapping is marked Skipped without a write; a DbException on one
                        // log marks only that log Failed and the loop moves on.
                        status = record is null ? HrStatus.Skipped : writer.Write(record);
                    }
                    catch (DbException)
                    {
                        status = HrStatus.Failed;
                    }
                    // Each status is saved at once, so logs finished before a later throw stay
                    // marked.
                    logs.SetHrStatus(stored.Id, status);
                    // Skipped adds to no counter: 6 saved to TR, 2 pending, 1 failed and 1 skipped
                    // gives a summary of 6, 2 and 1.
                    tr += status == HrStatus.SavedToTr ? 1 : 0;
                    pending += status == HrStatus.SavedToPending ? 1 : 0;
                    failed += status == HrStatus.Failed ? 1 : 0;
                }
                return new HrSendResult(new HrSendSummary(tr, pending, failed), null);
            }
        });
    }

    /// <summary>Logs in the scope (null: the saved settings') that HR Web has not taken yet.</summary>
    public async Task<HrWebSendResult> SendToHrWebAsync(WebScope? scope, IProgress<string>? progress)
    {
        var web = settings.LoadHrWeb();
        // A null scope falls back to the scope built from the saved HR Web settings.
        var waiting = logs.WaitingForWeb(scope ?? WebScope.FromSettings(web));
        var byId = devices.GetAll().ToDictionary(d => d.Id);
        var names = enrollments.GetUsers(waiting.Select(w => w.Log.EnrollId)).ToDictionary(u => u.EnrollId, u => u.Name);
        int sent = 0, already = 0, skipped = 0, failed = 0;

        var punches = new List<(long LogId, HrWebPunch Punch)>();
        foreach (var stored in waiting)
        {
            var mapped = HrWebMapping.From(stored.Log, stored.Log.DeviceId is { } id ? byId.GetValueOrDefault(id) : null, names.GetValueOrDefault(stored.Log.EnrollId));
            // Logs that cannot become a punch are marked Skipped before anything is sent.
            if (mapped.Punch is null)
            {
                logs.SetWebStatus(stored.Id, HrWebStatus.Skipped);
                skipped++;
            }
            else
            {
                punches.Add((stored.Id, mapped.Punch));
            }
        }

        using var client = new HrWebClient(web);
        // 250 punches go as batches of 100, 100 and 50.
        foreach (var batch in punches.Chunk(WebBatch))
        {
            progress?.Report($"Sending {batch.Length} punch(es) to HR Web...");
            IReadOnlyDictionary<long, (HrWebStatus Status, string? Reason)> replies;
            try
            {
                // Punches sharing an id are sent once; the reply for that id is then applied to
                // every log in the batch carrying it. An HrWebException stops at once: earlier
                // batches keep their statuses, and this batch and later ones get none.
                replies = await client.SendAsync(batch.Select(b => b.Punch).DistinctBy(p => p.Id).ToList());
            }
            catch (HrWebException ex)
            {
                return new HrWebSendResult($"{sent} sent, {already} already in HR, {skipped} skipped, then stopped: {ex.Message}", true);
            }
            foreach (var (logId, punch) in batch)
            {
                // A punch missing from the replies counts as Failed.
                var status = replies.TryGetValue(punch.Id, out var reply) ? reply.Status : HrWebStatus.Failed;
                logs.SetWebStatus(logId, status);
                sent += status == HrWebStatus.Sent ? 1 : 0;
                already += status == HrWebStatus.AlreadyInHr ? 1 : 0;
                failed += status == HrWebStatus.Failed ? 1 : 0;
            }
        }
        // Only failures set HasProblems; skipped logs do not.
        return new HrWebSendResult($"{sent} sent, {already} already in HR, {skipped} skipped, {failed} failed.", failed > 0);
    }
}
