/*
 * Shows who is enrolled where and moves users between the enrollment store and the active devices.
 * Devices holds the active devices and is refreshed on activation; Rows are built from the store's
 * summaries against those devices. Selecting a row fills Holdings with what each device holds for
 * that user. Scan, download, upload and delete each run through DeviceJobs, and on success list
 * the device's enrollments within the same operation and store them as that device's holdings.
 * Then the rows are rebuilt, so the grid always reflects the store after each action.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>
/// Who is enrolled where: the store's users beside what each active device holds, and moving
/// users between the store and the devices.
/// </summary>
public partial class EnrollmentViewModel : PageViewModel
{
    private readonly EnrollmentRepository _store;
    private readonly DeviceRepository _devices;
    private readonly DeviceJobs _deviceJobs;
    private readonly IDialogService _dialogs;

    public EnrollmentViewModel(EnrollmentRepository store, DeviceRepository devices, DeviceJobs deviceJobs, IDialogService dialogs)
    {
        _store = store;
        _devices = devices;
        _deviceJobs = deviceJobs;
        _dialogs = dialogs;
    }

    public override string Title => "Enrollment";

    public ObservableCollection<EnrollmentRow> Rows { get; } = [];
    public ObservableCollection<DeviceHoldings> Holdings { get; } = [];
    public ObservableCollection<DeviceConfig> Devices { get; } = [];
    public ObservableCollection<ResultLine> Results { get; } = [];

    [ObservableProperty] private EnrollmentRow? _selectedRow;
    [ObservableProperty] private DeviceConfig? _selectedDevice;
    [ObservableProperty] private bool _isBusy;

    public override Task ActivateAsync()
    {
        // Devices must be refreshed before Reload, because the summaries and each row's device
        // count are built from this list.
        SelectedDevice = ActiveDevices.Reload(Devices, _devices, SelectedDevice);
        Reload();
        return Task.CompletedTask;
    }

    partial void OnSelectedRowChanged(EnrollmentRow? value)
    {
        Holdings.Clear();
        if (value is null) return;
        // Every device in the list gets an entry, including ones holding nothing for this user.
        foreach (var device in Devices)
            Holdings.Add(DeviceHoldings.For(device.Name,
                _store.Holdings(device.Id).Where(e => e.EnrollId == value.EnrollId).Select(e => e.Credential).ToList()));
    }

    /// <summary>Lists every active device's users into the store's view of what it holds.</summary>
    [RelayCommand]
    private async Task ScanAsync()
    {
        IsBusy = true;
        foreach (var device in Devices)
        {
            // Entries are counted by distinct enroll id, so two entries for id 7 count as one
            // user.
            var outcome = await _deviceJobs.RunAsync("Scan", device, c => c.ListEnrollments(), e => $"{e.Select(x => x.EnrollId).Distinct().Count()} user(s) enrolled");
            // A failed device keeps its old holdings, and the loop carries on to the next device.
            if (outcome.Succeeded) _store.SetHoldings(device.Id, outcome.Value!);
            Results.Add(new ResultLine($"{device.Name}: {outcome.Message}", !outcome.Succeeded));
        }
        IsBusy = false;
        Reload();
    }

    /// <summary>The ticked users, or every user when none is ticked, from the chosen device into the store.</summary>
    [RelayCommand]
    private async Task DownloadAsync()
    {
        if (SelectedDevice is not { } device) { Results.Add(new ResultLine("Choose a device first.", IsError: true)); return; }
        var ticked = Ticked();
        IsBusy = true;
        // No ticked users means a null filter, which reads every user; otherwise the set's
        // Contains is the filter.
        var outcome = await _deviceJobs.RunAsync("Download users", device,
            c => (Read: c.ReadEnrollments(ticked.Count == 0 ? null : ticked.Contains), Held: c.ListEnrollments()),
            r => $"{r.Read.Users.Count} user(s) downloaded");
        IsBusy = false;
        if (outcome.Succeeded)
        {
            // Users are saved first, then the device's holdings are replaced with the list taken
            // after the read.
            _store.SaveUsers(outcome.Value.Read.Users);
            _store.SetHoldings(device.Id, outcome.Value.Held);
        }
        // Per-user issues are reported only on success; a failure reports just its message.
        Report(device, outcome.Message, !outcome.Succeeded, outcome.Succeeded ? outcome.Value.Read.Issues : []);
    }

    /// <summary>The ticked users, as the store holds them, onto the chosen device.</summary>
    [RelayCommand]
    private async Task UploadAsync()
    {
        if (SelectedDevice is not { } device) { Results.Add(new ResultLine("Choose a device first.", IsError: true)); return; }
        // Only ticked users the store holds come back, so ticking users never downloaded leaves
        // nothing to upload.
        var users = _store.GetUsers(Ticked());
        if (users.Count == 0) { Results.Add(new ResultLine("Tick downloaded users to upload.", IsError: true)); return; }
        IsBusy = true;
        var outcome = await _deviceJobs.RunAsync("Upload users", device,
            c => (Written: c.WriteEnrollments(users), Held: c.ListEnrollments()),
            r => $"{r.Written.Users} user(s) uploaded with {r.Written.Credentials} credential(s)");
        IsBusy = false;
        if (outcome.Succeeded) _store.SetHoldings(device.Id, outcome.Value.Held);
        Report(device, outcome.Message, !outcome.Succeeded, outcome.Succeeded ? outcome.Value.Written.Issues : []);
    }

    /// <summary>The ticked users off the chosen device, once the operator agrees.</summary>
    [RelayCommand]
    private async Task DeleteAsync()
    {
        if (SelectedDevice is not { } device) { Results.Add(new ResultLine("Choose a device first.", IsError: true)); return; }
        var ticked = Ticked();
        if (ticked.Count == 0) { Results.Add(new ResultLine("Tick the users to delete.", IsError: true)); return; }
        // Declining returns quietly, with no result line.
        if (!_dialogs.Confirm("Delete users", $"Delete {ticked.Count} user(s) from {device.Name}? The store keeps its copy.")) return;
        IsBusy = true;
        var outcome = await _deviceJobs.RunAsync("Delete users", device,
            c => (Deleted: c.DeleteUsers(ticked), Held: c.ListEnrollments()),
            r => $"{r.Deleted.Users} user(s) deleted");
        IsBusy = false;
        if (outcome.Succeeded) _store.SetHoldings(device.Id, outcome.Value.Held);
        Report(device, outcome.Message, !outcome.Succeeded, outcome.Succeeded ? outcome.Value.Deleted.Issues : []);
    }

    /// <summary>
    /// Ticked users are collected by enroll id from the rows currently shown.
    /// </summary>
    private HashSet<string> Ticked() => Rows.Where(r => r.IsChecked).Select(r => r.EnrollId).ToHashSet();

    private void Report(DeviceConfig device, string message, bool isError, IEnumerable<EnrollmentIssue> issues)
    {
        Results.Add(new ResultLine($"{device.Name}: {message}", isError));
        foreach (var issue in issues) Results.Add(new ResultLine($"{issue.EnrollId}: {issue.Message}", IsError: true));
        Reload();
    }

    private void Reload()
    {
        // The selection is restored by enroll id; if that user is gone SelectedRow becomes null,
        // which also empties Holdings.
        var selected = SelectedRow?.EnrollId;
        Rows.Clear();
        // Each row gets the active device count to set its holdings beside.
        foreach (var summary in _store.Summaries(Devices.ToList())) Rows.Add(new EnrollmentRow(summary, Devices.Count));
        SelectedRow = Rows.FirstOrDefault(r => r.EnrollId == selected);
    }
}
