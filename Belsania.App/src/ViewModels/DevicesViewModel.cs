/*
 * Backs the device management page: it lists stored devices, edits one through a DeviceForm, and
 * runs connection and clock jobs through DeviceJobs. Changing the selection replaces the form and
 * clears status and clock text, so commands that change the selection set their status afterwards.
 * Each device job first turns the current form into a DeviceConfig through TryBuildConfig, so it
 * uses the form's values, saved or not. Results reach the view through StatusMessage,
 * StatusIsError and ClockText.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.Data;
using Belsania.Data.Import;

namespace Belsania.App.ViewModels;

public partial class DevicesViewModel : PageViewModel
{
    private readonly DeviceRepository repository;
    private readonly DeviceJobs deviceJobs;
    private readonly IDialogService dialogs;

    public DevicesViewModel(DeviceRepository repository, DeviceJobs deviceJobs, IDialogService dialogs)
    {
        this.repository = repository;
        this.deviceJobs = deviceJobs;
        this.dialogs = dialogs;
        Devices = new ObservableCollection<DeviceConfig>();
        // Codes of every entry in DeviceModels.All, in that order.
        Models = DeviceModels.All.Select(m => m.Code).ToList();
        // Every value of ConnectionType.
        ConnectionTypes = Enum.GetValues<ConnectionType>();
    }

    public override string Title => "Devices";

    public ObservableCollection<DeviceConfig> Devices { get; }

    public IReadOnlyList<string> Models { get; }

    public IReadOnlyList<ConnectionType> ConnectionTypes { get; }

    /// <summary>
    /// Also true for a new unsaved device, since it tests the form rather than the selected device.
    /// </summary>
    public bool HasSelection => Form is not null;

    /// <summary>Heading for the editor, depends on whether we are creating or editing.</summary>
    public string EditorTitle => SelectedDevice?.Name ?? (Form is null ? "" : "New device");

    /// <summary>
    /// Rebuilds the list each time the page is shown and reopens the same device by id, or nothing
    /// if that id is gone.
    /// </summary>
    public override Task ActivateAsync()
    {
        Reload(SelectedDevice?.Id);
        return Task.CompletedTask;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(EditorTitle))]
    private DeviceConfig? selectedDevice;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelection), nameof(EditorTitle))]
    private DeviceForm? form;

    [ObservableProperty]
    private string? statusMessage;

    [ObservableProperty]
    private bool statusIsError;

    [ObservableProperty]
    private string? clockText;

    /// <summary>
    /// Runs whenever the selection changes, Reload included; a null selection closes the editor.
    /// </summary>
    partial void OnSelectedDeviceChanged(DeviceConfig? value)
    {
        Form = value is null ? null : DeviceForm.From(value);
        ClockText = null;
        StatusMessage = null;
    }

    // ---- Editor commands ------------------------------------------

    [RelayCommand]
    private void New()
    {
        // The selection is cleared first because its change handler sets Form to null, which would
        // wipe a form assigned before it. The two clears below still matter when the selection was
        // already null and no handler ran.
        SelectedDevice = null;
        Form = new DeviceForm();
        ClockText = null;
        StatusMessage = null;
    }

    [RelayCommand]
    private void Save()
    {
        if (!TryBuildConfig(out var config))
        {
            return;
        }

        // The config's id is passed with the name; for a new device it is 0, as set in
        // TryBuildConfig.
        if (repository.NameExists(config!.Name, config.Id))
        {
            SetStatus($"Another device is already called {config.Name}.", isError: true);
            return;
        }

        var id = repository.Save(config);
        // Reload reselects the saved device by the id Save returns, and that can clear the status,
        // so "Saved." is set after it.
        Reload(id);
        SetStatus("Saved.");
    }

    [RelayCommand]
    private void Delete()
    {
        var current = SelectedDevice;
        if (current is null)
        {
            return;
        }

        if (!dialogs.Confirm("Delete device", $"Delete {current.Name} from this app? Nothing on the device itself is changed."))
        {
            return;
        }

        // A false result is reported as the device having downloaded logs; it then stays in the
        // list and stays selected.
        if (!repository.TryDelete(current.Id))
        {
            dialogs.Info("Delete device",
                $"{current.Name} has downloaded logs, so it can't be deleted. Untick \"Active\" and save to hide it instead.");
            return;
        }

        SelectedDevice = null;
        Reload(selectIdAfter: null);
    }

    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        if (!TryBuildConfig(out var config))
        {
            return;
        }

        SetStatus("Connecting...");
        // The device time read here serves as the connection check and, on success, is also shown
        // as the clock.
        var outcome = await deviceJobs.RunAsync(
            operationName: "Test connection",
            config: config!,
            operation: client => client.GetTime(),
            describe: _ => "Connected");

        SetStatus(outcome.Succeeded ? "Connected successfully." : outcome.Message, isError: !outcome.Succeeded);
        if (outcome.Succeeded)
        {
            ShowClock(outcome.Value);
        }
    }

    [RelayCommand]
    private async Task ReadClockAsync()
    {
        if (!TryBuildConfig(out var config))
        {
            return;
        }

        SetStatus("Reading clock...");
        var outcome = await deviceJobs.RunAsync(
            operationName: "Read clock",
            config: config!,
            operation: client => client.GetTime(),
            describe: t => $"Device clock {t:yyyy-MM-dd HH:mm:ss}");

        // On success the status is cleared, so the clock line alone shows the result.
        SetStatus(outcome.Succeeded ? null : outcome.Message, isError: !outcome.Succeeded);
        if (outcome.Succeeded)
        {
            ShowClock(outcome.Value);
        }
    }

    [RelayCommand]
    private async Task SyncClockAsync()
    {
        if (!TryBuildConfig(out var config))
        {
            return;
        }

        SetStatus("Setting clock...");
        var outcome = await deviceJobs.RunAsync(
            operationName: "Clock sync",
            config: config!,
            operation: client =>
            {
                // The clock is read back after setting it, so the shown time and drift come from
                // the device rather than the PC time that was sent.
                client.SetTime(DateTime.Now);
                return client.GetTime();
            },
            describe: t => $"Clock set to {t:yyyy-MM-dd HH:mm:ss}");

        SetStatus(outcome.Succeeded ? "Clock synced with this PC." : outcome.Message, isError: !outcome.Succeeded);
        if (outcome.Succeeded)
        {
            ShowClock(outcome.Value);
        }
    }

    [RelayCommand]
    private void ImportFromOldApp()
    {
        var path = dialogs.PickFile(
            "Choose the old app's FPConfig.ini",
            "FPConfig.ini|FPConfig.ini|INI files (*.ini)|*.ini");
        if (path is null)
        {
            return;
        }

        IReadOnlyList<DeviceConfig> found;
        try
        {
            // Only IOException is handled here; other exceptions from the importer are not caught.
            found = FpConfigImporter.Import(path);
        }
        catch (IOException ex)
        {
            dialogs.Error("Import devices", ex.Message);
            return;
        }

        var added = 0;
        var skipped = 0;
        foreach (var device in found)
        {
            // Imported devices are checked as new ones, with id 0. Since each device is saved
            // before the next is checked, a name repeated within the file is also counted as
            // skipped.
            if (repository.NameExists(device.Name, 0))
            {
                skipped++;
                continue;
            }

            repository.Save(device);
            added++;
        }

        // Keeps whatever device was open before the import.
        Reload(SelectedDevice?.Id);
        dialogs.Info(
            "Import devices",
            $"Added {added} device(s)." + (skipped > 0 ? $" Skipped {skipped} with names that already exist." : ""));
    }

    // ---- Helpers --------------------------------------------------

    private bool TryBuildConfig(out DeviceConfig? config)
    {
        config = null;
        if (Form is null)
        {
            return false;
        }

        // An existing device keeps its id; with nothing selected the config gets id 0.
        var (built, problems) = Form.ToConfig(SelectedDevice?.Id ?? 0);
        if (built is null)
        {
            // All validation problems become one error line, and the calling command stops.
            SetStatus(string.Join(" ", problems), isError: true);
            return false;
        }

        config = built;
        return true;
    }

    private void ShowClock(DateTime deviceTime)
    {
        // Positive drift means the device is ahead: a device reading 10:00:05 while the PC reads
        // 10:00:00 gives +5 seconds.
        var drift = deviceTime - DateTime.Now;
        ClockText = $"{deviceTime:yyyy-MM-dd HH:mm:ss}, {DashboardViewModel.DescribeDrift(drift)}";
    }

    private void SetStatus(string? message, bool isError = false)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }

    /// <summary>Reload the list, and pick a device to show. Null just shows the list with nothing open.</summary>
    private void Reload(long? selectIdAfter)
    {
        Devices.Clear();
        foreach (var device in repository.GetAll())
        {
            Devices.Add(device);
        }

        // An id no longer in the list leaves nothing selected, the same as passing null.
        SelectedDevice = selectIdAfter is { } id ? Devices.FirstOrDefault(d => d.Id == id) : null;
    }
}
