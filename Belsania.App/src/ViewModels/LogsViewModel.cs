/*
 * The page lists stored logs between From and To, and has three commands that bring logs in: a
 * device download, a USB file import and a cloud download. Each command adds ResultLines and then
 * calls Refresh, so the list includes what was just stored. Refresh asks the repository for the
 * range up to the day after To, because that end is exclusive, which keeps all of To's day in the
 * list. ActivateAsync reloads the device and format choices and then refreshes.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>The stored logs of a date range, and the ways logs come in: a device, a USB file, the cloud.</summary>
public partial class LogsViewModel : PageViewModel
{
    private readonly AttendanceLogRepository _logs;
    private readonly DeviceRepository _devices;
    private readonly SettingsRepository _settings;
    private readonly AttendanceService _attendance;
    private readonly IDialogService _dialogs;

    public LogsViewModel(AttendanceLogRepository logs, DeviceRepository devices, SettingsRepository settings, AttendanceService attendance, IDialogService dialogs)
    {
        _logs = logs;
        _devices = devices;
        _settings = settings;
        _attendance = attendance;
        _dialogs = dialogs;
    }

    public override string Title => "Logs";

    public ObservableCollection<StoredLog> Logs { get; } = [];
    public ObservableCollection<DeviceConfig> Devices { get; } = [];
    public ObservableCollection<UsbLogFormat> Formats { get; } = [];
    public ObservableCollection<ResultLine> Results { get; } = [];
    public IReadOnlyList<string> InOutLabels { get; } = ["AUTO", "IN", "OUT"];

    [ObservableProperty] private DateTime _from = DateTime.Today;
    [ObservableProperty] private DateTime _to = DateTime.Today;
    [ObservableProperty] private DeviceConfig? _selectedDevice;
    /// <summary>
    /// Passed to the device download as is; it starts on.
    /// </summary>
    [ObservableProperty] private bool _clearAfterReading = true;
    [ObservableProperty] private UsbLogFormat? _selectedFormat;
    /// <summary>
    /// One of InOutLabels, handed to ImportUsbFile with the file; it starts as "AUTO".
    /// </summary>
    [ObservableProperty] private string _inOutLabel = "AUTO";
    [ObservableProperty] private bool _isBusy;

    public override Task ActivateAsync()
    {
        // ActiveDevices.Reload gets the current selection and its result becomes the new
        // selection.
        SelectedDevice = ActiveDevices.Reload(Devices, _devices, SelectedDevice);
        Reset(Formats, _settings.LoadUsbFormats());
        // Matched by Name rather than by reference, so a chosen format survives the reload when
        // one of that name still exists; otherwise the first format, or null when there are none.
        SelectedFormat = Formats.FirstOrDefault(f => f.Name == SelectedFormat?.Name) ?? Formats.FirstOrDefault();
        Refresh();
        return Task.CompletedTask;
    }

    /// <summary>The logs of the days from From to To, both included.</summary>
    [RelayCommand]
    private void Refresh() => Reset(Logs, _logs.Between(From.Date, To.Date.AddDays(1)));

    [RelayCommand]
    private async Task DownloadAsync()
    {
        // Without a device nothing is downloaded and the list is not refreshed.
        if (SelectedDevice is not { } device)
        {
            Results.Add(new ResultLine("Choose a device first.", IsError: true));
            return;
        }
        IsBusy = true;
        // IsBusy is true only while this awaited download runs.
        var result = await _attendance.DownloadAsync(device, ClearAfterReading);
        IsBusy = false;
        // The device name prefixes the service's message, and a result that did not succeed is
        // shown as an error.
        Results.Add(new ResultLine($"{device.Name}: {result.Message}", !result.Succeeded));
        Refresh();
    }

    [RelayCommand]
    private void ImportUsb()
    {
        if (SelectedFormat is not { } format)
        {
            Results.Add(new ResultLine("Choose a USB log format first (set them up in Settings).", IsError: true));
            return;
        }
        // A cancelled dialog gives null: the command stops with no result line and no refresh.
        if (_dialogs.PickFile("Choose a USB attendance file", "Attendance files (*.txt;*.dat;*.csv)|*.txt;*.dat;*.csv|All files|*.*") is not { } path)
            return;
        try
        {
            var result = _attendance.ImportUsbFile(path, format, InOutLabel);
            Results.Add(new ResultLine(result.Message, !result.Succeeded));
        }
        catch (IOException ex)
        {
            Results.Add(new ResultLine(ex.Message, IsError: true));
        }
        Refresh();
    }

    [RelayCommand]
    private async Task DownloadCloudAsync()
    {
        var cloud = _settings.LoadCloud();
        // A switched-off cloud setting, or any validation problem, stops the command before
        // anything is fetched.
        if (!cloud.Enabled || cloud.Validate().Count > 0)
        {
            Results.Add(new ResultLine("The cloud API is not set up or switched off in Settings.", IsError: true));
            return;
        }
        IsBusy = true;
        // Unlike Refresh, To's date is passed without adding a day. Progress<T> raises its handler
        // on the context it was created on, so each progress message is added as a non-error line.
        var result = await _attendance.DownloadCloudAsync(From.Date, To.Date, new Progress<string>(p => Results.Add(new ResultLine(p, false))));
        IsBusy = false;
        Results.Add(new ResultLine("Cloud: " + result.Message, !result.Succeeded));
        Refresh();
    }

    /// <summary>
    /// Clears and refills the same collection because the collection properties are get-only and
    /// bound. Each Add raises its own change notification.
    /// </summary>
    private static void Reset<T>(ObservableCollection<T> target, IEnumerable<T> values)
    {
        target.Clear();
        foreach (var value in values) target.Add(value);
    }
}
