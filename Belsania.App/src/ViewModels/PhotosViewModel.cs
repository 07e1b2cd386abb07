/*
 * Lists a chosen folder of photos as rows and uploads the ticked ones to the selected device.
 * PickFolder reads candidates with the enrollment store's help and rebuilds Rows. UploadAsync
 * turns each ticked, uploadable row into an EnrolledUser that carries only a photo credential. It
 * runs the write through DeviceJobs, then lists the outcome and each per-user issue in Results.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using Belsania.Data;
using Belsania.Data.Photos;

namespace Belsania.App.ViewModels;

/// <summary>A folder of photos named by enroll id, sent to a device as each user's photo.</summary>
public partial class PhotosViewModel : PageViewModel
{
    private readonly EnrollmentRepository _store;
    private readonly DeviceRepository _devices;
    private readonly DeviceJobs _deviceJobs;
    private readonly IDialogService _dialogs;

    public PhotosViewModel(EnrollmentRepository store, DeviceRepository devices, DeviceJobs deviceJobs, IDialogService dialogs)
    {
        _store = store;
        _devices = devices;
        _deviceJobs = deviceJobs;
        _dialogs = dialogs;
    }

    public override string Title => "Photos";

    public ObservableCollection<PhotoRow> Rows { get; } = [];
    public ObservableCollection<DeviceConfig> Devices { get; } = [];
    public ObservableCollection<ResultLine> Results { get; } = [];

    /// <summary>
    /// Passed to the folder dialog as its starting point, and replaced only when a folder is
    /// actually chosen.
    /// </summary>
    [ObservableProperty] private string? _folder;
    [ObservableProperty] private DeviceConfig? _selectedDevice;
    [ObservableProperty] private bool _isBusy;

    public override Task ActivateAsync()
    {
        // Reload receives the current selection, and its result becomes the selection.
        SelectedDevice = ActiveDevices.Reload(Devices, _devices, SelectedDevice);
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void PickFolder()
    {
        // A cancelled dialog leaves Folder, Rows and Results unchanged.
        if (_dialogs.PickFolder("Choose the folder of photos", Folder) is not { } folder) return;
        Folder = folder;
        // Cleared before reading, so a folder that fails to read leaves an empty list rather than
        // the previous folder's rows.
        Rows.Clear();
        try
        {
            foreach (var candidate in PhotoCandidate.ReadFolder(folder, _store)) Rows.Add(new PhotoRow(candidate));
        }
        catch (IOException ex)
        {
            // Only IOException becomes a result line; rows added before the failure stay in the
            // list.
            Results.Add(new ResultLine(ex.Message, IsError: true));
        }
    }

    /// <summary>Each ticked photo goes as a user with that one photo, so nothing else of theirs changes.</summary>
    [RelayCommand]
    private async Task UploadAsync()
    {
        if (SelectedDevice is not { } device) { Results.Add(new ResultLine("Choose a device first.", IsError: true)); return; }
        // A row needs both the tick and CanUpload; any other row is left out silently.
        var chosen = Rows.Where(r => r.IsChecked && r.CanUpload).ToList();
        if (chosen.Count == 0) { Results.Add(new ResultLine("Tick the photos to upload.", IsError: true)); return; }
        // The file bytes are read here, at upload time, so the photo sent is the file's current
        // content rather than its content when the folder was listed.
        var users = chosen.Select(r => new EnrolledUser
        {
            EnrollId = r.Candidate.EnrollId!,
            Credentials = [new() { Credential = new Credential(CredentialKind.Photo), Data = File.ReadAllBytes(r.Path) }],
        }).ToList();
        IsBusy = true;
        // The job's result count fills the message; for example, 3 users written gives "3 photo(s)
        // uploaded".
        var outcome = await _deviceJobs.RunAsync("Upload photos", device, c => c.WriteEnrollments(users), r => $"{r.Users} photo(s) uploaded");
        IsBusy = false;
        Results.Add(new ResultLine($"{device.Name}: {outcome.Message}", !outcome.Succeeded));
        // With no result value there are no issue lines; otherwise each issue is shown as an error
        // under its enroll id.
        foreach (var issue in outcome.Value?.Issues ?? []) Results.Add(new ResultLine($"{issue.EnrollId}: {issue.Message}", IsError: true));
    }
}
