/*
 * Fills the store directly with logs and a finished job, then activates the reports and activity
 * pages and checks what they list. The reports test also exports the daily rows to a CSV file,
 * whose path comes from the scripted save dialog.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Jobs;

namespace Belsania.Tests.App;

public class ReportsAndActivityTests : IDisposable
{
    private readonly TestApp _app = new();

    public void Dispose() => _app.Dispose();

    [Fact]
    public async Task Punches_and_daily_in_out_are_reported_and_exported_as_csv()
    {
        var gate = _app.AddDevice("F24", 6601);
        gate.Config.EnrollIdLength = 5;
        // Saving the config again stores the padding length of 5, which turns enroll id "42" into
        // card "00042" on the reports.
        _app.Composition.Devices.Save(gate.Config);
        var day = DateTime.Today;
        _app.Composition.Logs.Add([
            new AttendanceLog { DeviceId = gate.Config.Id, EnrollId = "42", Timestamp = day.AddHours(8), VerifyMode = 1 },
            new AttendanceLog { DeviceId = gate.Config.Id, EnrollId = "42", Timestamp = day.AddHours(17.5), VerifyMode = 3 },
            new AttendanceLog { Source = LogSource.UsbFile, EnrollId = "7", CardNo = "7", Timestamp = day.AddHours(9), SourceDeviceNo = 2 },
        ]);
        var page = _app.Composition.ReportsPage;
        await page.ActivateAsync();

        // Punches come in time order: 8:00, 9:00, then 17:30. The USB log names its device number,
        // and with no verify mode set it shows as "Mode 0".
        Assert.Equal([("00042", "Gate", "Fingerprint"), ("7", "USB file, device 2", "Mode 0"), ("00042", "Gate", "Card")],
            page.Punches.Select(p => (p.CardNo, p.Device, p.VerifiedBy)));
        // Card 00042's 8:00 and 17:30 punches give its In and Out over 2 punches. Card 7's single
        // punch gives In only.
        Assert.Equal([("00042", TimeSpan.FromHours(8), (TimeSpan?)TimeSpan.FromHours(17.5), 2), ("7", TimeSpan.FromHours(9), null, 1)],
            page.Daily.Select(d => (d.CardNo, d.In, d.Out, d.Punches)));

        // With DailyInOut set, the export writes the daily rows rather than the punches.
        page.DailyInOut = true;
        var csv = Path.Combine(TempFolder.Create(), "daily.csv");
        _app.Dialogs.Answers.Enqueue(csv);
        page.ExportCsvCommand.Execute(null);
        // Card no holds the padded id while Employee ID keeps the raw enroll id. Name and a
        // missing Out are left blank.
        Assert.Equal(["Date,Card no,Employee ID,Name,In,Out,Punches", $"{day:yyyy-MM-dd},00042,42,,08:00:00,17:30:00,2", $"{day:yyyy-MM-dd},7,7,,09:00:00,,1"],
            File.ReadAllLines(csv));
    }

    [Fact]
    public async Task Recent_jobs_are_listed_with_the_lines_of_the_chosen_one()
    {
        var jobs = _app.Composition.Jobs;
        var job = jobs.Start("Upload users", "Manual");
        jobs.AddLine(job.Id, "Gate: 2 users", false);
        jobs.AddLine(job.Id, "42: Photo not written", true);
        jobs.Finish(job, JobResult.Partial, "1 of 2 step(s) failed");
        var page = _app.Composition.ActivityPage;

        // After activation, the one job is selected and its lines are shown in the order they were
        // added, each with its error flag.
        await page.ActivateAsync();

        Assert.Equal(("Upload users", JobResult.Partial, "1 of 2 step(s) failed"), (page.SelectedJob!.Name, page.SelectedJob.Result, page.SelectedJob.Summary));
        Assert.Equal([("Gate: 2 users", false), ("42: Photo not written", true)], page.Lines.Select(l => (l.Message, l.IsError)));
    }
}
