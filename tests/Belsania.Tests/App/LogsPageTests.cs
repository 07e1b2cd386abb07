using Belsania.Core.Attendance;
using Belsania.StandIns;

namespace Belsania.Tests.App;

public class LogsPageTests : IDisposable
{
    private readonly TestApp _app = new();
    private Belsania.App.ViewModels.LogsViewModel Page => _app.Composition.LogsPage;

    public void Dispose() => _app.Dispose();

    [Fact]
    public async Task The_chosen_device_is_downloaded_and_its_logs_shown()
    {
        // AddDevice names the device "Gate", which is the prefix of the result lines checked
        // below.
        var gate = _app.AddDevice("F24", 6401);
        gate.Punch("42", DateTime.Today.AddHours(8));
        gate.Punch("43", DateTime.Today.AddHours(9));
        await Page.ActivateAsync();

        await Page.DownloadCommand.ExecuteAsync(null);
        // The second download reads 0 logs and adds 0, so the two punches are not taken from the
        // device again, and the logs list still holds just "42" and "43".
        await Page.DownloadCommand.ExecuteAsync(null);

        Assert.Equal(["Gate: 2 log(s) read, 2 new.", "Gate: 0 log(s) read, 0 new."], Page.Results.Select(r => r.Text));
        Assert.Equal(["42", "43"], Page.Logs.Select(l => l.Log.EnrollId));
    }

    [Fact]
    public async Task A_usb_file_is_imported_with_its_bad_lines_told()
    {
        _app.Composition.Settings.SaveUsbFormats([new UsbLogFormat { Name = "USB", EnrollIdLength = 5 }]);
        var file = Path.Combine(TempFolder.Create(), "GLG_001.TXT");
        // The third line has only 3 tab-separated columns against the header's 6, so it is
        // reported as not read. The format's EnrollIdLength of 5 pads "42" to the card number
        // "00042".
        File.WriteAllLines(file, ["No\tEnNo\tName\tMNo\tMode\tDateTime", $"1\t42\tAli\t1\t1\t{DateTime.Today:yyyy/MM/dd} 08:00:00", "2\t43\tBo"]);
        await Page.ActivateAsync();
        // The label set on the page before the import is the one the imported log carries.
        Page.InOutLabel = "IN";
        // The file pick takes this path from the scripted dialog answers.
        _app.Dialogs.Answers.Enqueue(file);

        Page.ImportUsbCommand.Execute(null);

        // A partly failed import is flagged as an error even though one log was stored.
        Assert.Equal(("1 log(s) read from GLG_001.TXT, 1 new. Not read: line 3: Has 3 columns; this format needs 6.", true), (Page.Results.Single().Text, Page.Results.Single().IsError));
        Assert.Equal(("00042", "IN"), (Page.Logs.Single().Log.CardNo, Page.Logs.Single().Log.InOutLabel));
    }

    [Fact]
    public async Task The_cloud_is_downloaded_and_the_day_remembered()
    {
        var folder = TempFolder.Create();
        File.WriteAllText(Path.Combine(folder, "cloud.json"),
            $$"""{"devices":[],"punches":[{"serial":"SN1","deviceName":"Lobby","enrollId":"7","time":"{{DateTime.Today:yyyy-MM-dd}}T07:30:00","inOut":"IN","temperature":null,"verifyMode":20}]}""");
        var port = FreePort.Next();
        await using var cloud = await CloudStandIn.StartAsync(folder, "k", port);
        _app.Composition.Settings.SaveCloud(new CloudSettings { Enabled = true, BaseUrl = $"http://127.0.0.1:{port}", ApiKey = "k" });
        await Page.ActivateAsync();

        await Page.DownloadCloudCommand.ExecuteAsync(null);

        Assert.Equal("Cloud: 1 log(s) fetched, 1 new.", Page.Results.Last().Text);
        // A cloud log's source key is "cloud:" followed by the device serial.
        Assert.Equal(("7", "cloud:SN1"), (Page.Logs.Single().Log.EnrollId, Page.Logs.Single().Log.SourceKey));
        // After the download, the cloud settings remember today as the last download day.
        Assert.Equal(DateTime.Today, _app.Composition.Settings.LoadCloud().LastDownload);
    }
}
