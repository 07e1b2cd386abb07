/*
 * Drives the devices page through its commands: saving a new device, refusing an empty or taken
 * name, deleting only a device without logs, testing the connection, reading and syncing the
 * clock, and importing devices from the old app's FPConfig.ini. Dialog answers are queued in
 * _app.Dialogs before the command that asks for them. What the page told the user is read back
 * from Told.
 */
using Belsania.Core.Attendance;

namespace Belsania.Tests.App;

public class DevicesPageTests : IDisposable
{
    private readonly TestApp _app = new();
    private Belsania.App.ViewModels.DevicesViewModel Page => _app.Composition.DevicesPage;

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// Starts a new device form and fills in its name, host and port; each test then decides
    /// whether to save it.
    /// </summary>
    private void NewDevice(string name, int port)
    {
        Page.NewCommand.Execute(null);
        Page.Form!.Name = name;
        Page.Form.Host = "127.0.0.1";
        Page.Form.Port = port;
    }

    [Fact]
    public void A_new_device_is_saved_and_selected()
    {
        NewDevice("Gate", 6101);
        Page.SaveCommand.Execute(null);

        Assert.Equal(("Saved.", "Gate"), (Page.StatusMessage, Page.SelectedDevice!.Name));
        Assert.Equal(6101, _app.Composition.Devices.GetAll().Single().Port);
    }

    [Fact]
    public void A_form_error_or_a_taken_name_is_not_saved()
    {
        _app.AddDevice("F24", 6102);
        NewDevice("", 6103);
        Page.SaveCommand.Execute(null);
        Assert.Equal((true, "Name is required."), (Page.StatusIsError, Page.StatusMessage));

        // A leading space and a different case still clash with the existing Gate. The message
        // keeps the name as typed, hence the two spaces.
        Page.Form!.Name = " gate";
        Page.SaveCommand.Execute(null);
        Assert.Equal("Another device is already called  gate.", Page.StatusMessage);
        Assert.Single(_app.Composition.Devices.GetAll());
    }

    [Fact]
    public async Task A_device_with_logs_is_kept_and_one_without_is_deleted()
    {
        var gate = _app.AddDevice("F24", 6104);
        _app.AddDevice("F24", 6105, "Back");
        // One log tied to Gate makes Gate the device that must survive its delete.
        _app.Composition.Logs.Add([new AttendanceLog { DeviceId = gate.Config.Id, EnrollId = "1", Timestamp = DateTime.Now }]);
        await Page.ActivateAsync();

        Page.SelectedDevice = Page.Devices.Single(d => d.Name == "Gate");
        // Each "yes" answers one delete confirmation, in queue order.
        _app.Dialogs.Answers.Enqueue("yes");
        Page.DeleteCommand.Execute(null);
        Page.SelectedDevice = Page.Devices.Single(d => d.Name == "Back");
        _app.Dialogs.Answers.Enqueue("yes");
        Page.DeleteCommand.Execute(null);

        Assert.Contains("has downloaded logs", _app.Dialogs.Told.Single());
        Assert.Equal(["Gate"], _app.Composition.Devices.GetAll().Select(d => d.Name));
    }

    [Fact]
    public async Task The_connection_is_tested_and_the_clock_read_and_synced()
    {
        var gate = _app.AddDevice("F24", 6106);
        // The test expects 630 here to read as 10 min ahead, and as "in step" after the sync.
        File.WriteAllText(Path.Combine(gate.Folder, "clock"), "630");
        await Page.ActivateAsync();
        Page.SelectedDevice = Page.Devices.Single();

        await Page.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal("Connected successfully.", Page.StatusMessage);
        await Page.ReadClockCommand.ExecuteAsync(null);
        Assert.EndsWith("10 min ahead", Page.ClockText);
        await Page.SyncClockCommand.ExecuteAsync(null);
        Assert.Equal("Clock synced with this PC.", Page.StatusMessage);
        Assert.EndsWith("in step", Page.ClockText);

        // Nothing answers on port 6199, so the test must fail with the connection error.
        Page.Form!.Port = 6199;
        await Page.TestConnectionCommand.ExecuteAsync(null);
        Assert.Equal((true, "Test connection failed: Could not connect to Gate (127.0.0.1:6199): Not connected."), (Page.StatusIsError, Page.StatusMessage));
    }

    [Fact]
    public void The_old_apps_devices_are_imported_but_taken_names_skipped()
    {
        _app.AddDevice("F24", 6107);
        var ini = Path.Combine(TempFolder.Create(), "FPConfig.ini");
        // Gate already exists, so only Yard is added.
        File.WriteAllText(ini, "[Gate]\nIP=10.0.0.1\n[Yard]\nComPort=2\n");
        // The queued path answers the file dialog the import opens.
        _app.Dialogs.Answers.Enqueue(ini);

        Page.ImportFromOldAppCommand.Execute(null);

        Assert.Equal("Added 1 device(s). Skipped 1 with names that already exist.", _app.Dialogs.Told.Single());
        Assert.Equal(["Gate", "Yard"], Page.Devices.Select(d => d.Name));
    }
}
