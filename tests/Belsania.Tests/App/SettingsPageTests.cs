using Belsania.Core.Hr;
using Belsania.Core.Scheduling;
using Belsania.StandIns;

namespace Belsania.Tests.App;

public class SettingsPageTests : IDisposable
{
    private readonly TestApp _app = new();
    private Belsania.App.ViewModels.SettingsViewModel Page => _app.Composition.SettingsPage;

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// Writes the text to old.ini in a fresh temp folder and returns its path, ready to queue as a
    /// dialog answer.
    /// </summary>
    private static string Ini(string text)
    {
        var path = Path.Combine(TempFolder.Create(), "old.ini");
        File.WriteAllText(path, text);
        return path;
    }

    [Fact]
    public async Task Saving_is_refused_with_every_problem_and_otherwise_kept()
    {
        await Page.ActivateAsync();
        Page.Form.Enabled = true;
        // The cloud download entry is switched on but has no time or days.
        Page.Schedules.CloudDownload = new ScheduleEntry { Enabled = true };
        Page.AddFormatCommand.Execute(null);
        Page.AddFormatCommand.Execute(null);
        // The first added format is named FORMAT1, as the name saved after the removal shows.
        // Naming the second one "format1" clashes with it regardless of case.
        Page.UsbFormats[1].Name = "format1";

        Page.SaveCommand.Execute(null);
        Assert.True(Page.StatusIsError);
        // Every problem is gathered into one message: first the HR database, then the USB formats,
        // then the schedules.
        Assert.Equal("SQL Server name is required. Database name is required. User is required unless Windows sign-in is used. USB format name FORMAT1 is used twice. " +
            "Cloud download: choose a time. Cloud download: choose at least one day. The cloud download schedule needs the cloud API switched on.", Page.StatusMessage);

        Page.SelectedFormat = Page.UsbFormats[1];
        // The remove command deletes the selected format, which is the renamed duplicate.
        Page.RemoveFormatCommand.Execute(null);
        Page.Form.Server = "hr";
        Page.Form.Database = "HR";
        // Windows sign-in removes the need for a user.
        Page.Form.WindowsAuthentication = true;
        // A switched-off entry clears all three schedule complaints, including the need for the
        // cloud API.
        Page.Schedules.CloudDownload = new ScheduleEntry();
        Page.SaveCommand.Execute(null);
        Assert.Equal("Saved.", Page.StatusMessage);
        // The stored HR server and the one remaining format are read back from the settings.
        Assert.Equal(("hr", "FORMAT1"), (_app.Composition.Settings.LoadHr().Server, _app.Composition.Settings.LoadUsbFormats().Single().Name));
    }

    [Fact]
    public async Task The_hr_database_cloud_and_hr_web_are_tested()
    {
        var cloudPort = FreePort.Next();
        var webPort = FreePort.Next();
        await using var cloud = await CloudStandIn.StartAsync(TempFolder.Create(), "k", cloudPort);
        await using var web = await HrWebStandIn.StartAsync(TempFolder.Create(), "T1", "s", webPort);
        await Page.ActivateAsync();
        Page.Form.Server = TempFolder.Create();
        Page.Form.Database = "HR";
        Page.Form.User = "sa";
        Page.Cloud.BaseUrl = $"http://127.0.0.1:{cloudPort}";
        Page.Cloud.ApiKey = "k";
        Page.Web.BaseUrl = $"http://127.0.0.1:{webPort}";
        Page.Web.TenantCode = "T1";
        Page.Web.Secret = "s";

        await Page.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal("Connected. The TR table holds 0 row(s).", Page.StatusMessage);
        await Page.TestCloudCommand.ExecuteAsync(null);
        Assert.Equal("Cloud connected. 0 device(s): ", Page.StatusMessage);
        await Page.TestHrWebCommand.ExecuteAsync(null);
        Assert.Equal("HR Web accepted tenant T1.", Page.StatusMessage);
        // Testing HR web leaves SendFrom unset.
        Assert.Null(Page.Web.SendFrom);

        // A server path that does not exist makes the connection test end in an error.
        Page.Form.Server = "/no/such/server";
        await Page.TestConnectionCommand.ExecuteAsync(null);
        Assert.True(Page.StatusIsError);
    }

    [Fact]
    public async Task The_old_apps_ini_files_fill_the_forms_and_the_formats()
    {
        await Page.ActivateAsync();
        // The [DATABASE-DEFAULT] AccessFile switches the engine to Access, and the [CLOUD-API]
        // section switches the cloud on with its key.
        _app.Dialogs.Answers.Enqueue(Ini("[DATABASE-DEFAULT]\nAccessFile=hr.mdb\n[CLOUD-API]\nURL=http://127.0.0.1:9\nAPIKey=k2\n"));
        Page.ImportFromOldAppCommand.Execute(null);
        Assert.Equal((HrEngine.Access, "hr.mdb", true, "k2"), (Page.Form.Engine, Page.Form.AccessFile, Page.Cloud.Enabled, Page.Cloud.ApiKey));

        Page.AddFormatCommand.Execute(null);
        // The existing "OLD" matches the ini section "[old]" regardless of case, so that section
        // counts as already here.
        Page.UsbFormats[0].Name = "OLD";
        _app.Dialogs.Answers.Enqueue(Ini("[old]\nDelimiter=,\n[NEW]\nFirstLine=1\n[BAD]\nLength=x\n[ZERO]\nEnrollIdCol=0\n"));
        Page.ImportLogConfigCommand.Execute(null);
        Assert.Equal(["OLD", "NEW"], Page.UsbFormats.Select(f => f.Name));
        // Only NEW is added. BAD and ZERO are listed with their reasons, and the added formats
        // stay on the page alone until saved.
        Assert.Equal("Added 1 format(s), 1 already here. Not imported: BAD: Length is not a number. ZERO: Column numbers start at 1. Save to keep them.", Page.StatusMessage);
    }
}
