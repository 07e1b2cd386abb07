/*
 * Backs the settings page, which holds editable forms for the HR database, the cloud API, HR Web
 * and the schedules, plus a list of USB log formats. ActivateAsync reloads every form and the
 * format list from SettingsRepository each time the page opens, so unsaved edits are dropped. Save
 * gathers validation errors from all sections and writes them all, or writes nothing if any error
 * is found. The test and import commands act only on the in-memory forms. Every command reports
 * through StatusMessage and StatusIsError.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;
using Belsania.Core.Scheduling;
using Belsania.Data;
using Belsania.Data.Cloud;
using Belsania.Data.Hr;
using Belsania.Data.Import;
using Belsania.App.Services;

namespace Belsania.App.ViewModels;

/// <summary>
/// The HR database and cloud API connections.
/// </summary>
public partial class SettingsViewModel : PageViewModel
{
    private readonly SettingsRepository _settings;
    private readonly IDialogService _dialogs;

    /// <summary>
    /// Form and Cloud are replaced with new instances by LoadForms rather than edited in place, so
    /// bindings see a property change.
    /// </summary>
    [ObservableProperty] private HrForm _form;
    [ObservableProperty] private CloudForm _cloud;
    [ObservableProperty] private HrWebForm _web;
    [ObservableProperty] private ScheduleForm _schedules;
    [ObservableProperty] private UsbLogFormat? _selectedFormat;
    /// <summary>
    /// StatusMessage and StatusIsError are always set together through SetStatus.
    /// </summary>
    [ObservableProperty] private string? _statusMessage;
    [ObservableProperty] private bool _statusIsError;

    /// <summary>The USB log formats the sync page reads with.</summary>
    public ObservableCollection<UsbLogFormat> UsbFormats { get; } = new();

    public SettingsViewModel(SettingsRepository settings, IDialogService dialogs)
    {
        _settings = settings;
        _dialogs = dialogs;
        _form = new HrForm();
        _cloud = new CloudForm();
        _web = new HrWebForm();
        _schedules = new ScheduleForm();
    }

    public override string Title => "Settings";

    /// <summary>Raised after the form is replaced (an import), so the open
    /// password box can be filled in - the form binds it one way only.</summary>
    public event EventHandler? FormReloaded;

    /// <summary>
    /// Completes synchronously. Clearing the status hides any message left from the last visit.
    /// </summary>
    public override Task ActivateAsync()
    {
        // Reload anything the importer wrote since this page last opened.
        Web = HrWebForm.From(_settings.LoadHrWeb());
        LoadForms(_settings.LoadHr(), _settings.LoadCloud());
        Schedules = ScheduleForm.From(_settings.LoadSchedules());
        UsbFormats.Clear();
        foreach (var format in _settings.LoadUsbFormats()) UsbFormats.Add(format);
        StatusMessage = null;
        return Task.CompletedTask;
    }

    // -------- commands --------

    [RelayCommand]
    private void Save()
    {
        var settings = Form.ToSettings();
        // HR errors count only when the section is enabled, so a disabled section with invalid
        // values still saves. A mutable list is created either way because later sections append
        // to it.
        var errors = settings.Enabled ? settings.Validate().ToList() : new List<string>();

        var cloud = Cloud.ToSettings();
        if (cloud.Enabled) errors.AddRange(cloud.Validate().Select(e => "Cloud: " + e));

        var web = Web.ToSettings();
        if (web.Enabled) errors.AddRange(web.Validate().Select(e => "HR Web: " + e));

        // Formats with a blank name are left out of validation and out of what gets saved, so such
        // rows are lost on save.
        var formats = UsbFormats.Where(f => !string.IsNullOrWhiteSpace(f.Name)).ToList();
        foreach (var format in formats)
            errors.AddRange(format.Validate().Select(e => $"USB format {format.Name}: {e}"));

        // Names are trimmed and compared ignoring case. For example, "Main" and " main " form one
        // group, which adds the error "USB format name Main is used twice."
        foreach (var name in formats.GroupBy(f => f.Name.Trim(), StringComparer.OrdinalIgnoreCase)
                                     .Where(g => g.Count() > 1))
            errors.Add($"USB format name {name.Key} is used twice.");

        var schedules = Schedules.ToSettings();
        errors.AddRange(schedules.Validate());
        // This rule spans two sections: the schedule may be valid on its own but still depends on
        // the cloud switch.
        if (schedules.CloudDownload.Enabled && !cloud.Enabled)
            errors.Add("The cloud download schedule needs the cloud API switched on.");

        // All errors are joined with spaces into one status line, and the early return keeps every
        // section unsaved.
        if (errors.Count > 0)
        {
            SetStatus(string.Join(" ", errors), isError: true);
            return;
        }

        _settings.SaveHr(settings);
        _settings.SaveCloud(cloud);
        _settings.SaveHrWeb(web);
        _settings.SaveUsbFormats(formats);
        _settings.SaveSchedules(schedules);
        SetStatus("Saved.");
    }

    [RelayCommand]
    private async Task TestConnectionAsync()
    {
        var settings = Form.ToSettings();
        // Unlike Save, this validates even when the HR section is disabled.
        var errors = settings.Validate();
        if (errors.Count > 0) { SetStatus(string.Join(" ", errors), isError: true); return; }

        SetStatus("Connecting...");
        try
        {
            // Opening a connection is blocking I/O; keep it off the UI thread.
            var message = await Task.Run(() => TrWriter.Test(settings));
            SetStatus(message);
        }
        catch (Exception ex) when (ex is HrDatabaseException or System.Data.Common.DbException)
        {
            SetStatus(ex.Message, isError: true);
        }
    }

    [RelayCommand]
    private async Task TestCloudAsync()
    {
        var settings = Cloud.ToSettings();
        var errors = settings.Validate();
        if (errors.Count > 0) { SetStatus("Cloud: " + string.Join(" ", errors), isError: true); return; }

        SetStatus("Contacting the cloud...");
        try
        {
            using var client = new CloudApiClient(settings);
            var devices = await client.GetDevicesAsync();
            // The count is the full total, but at most five names are listed. With 7 devices, the
            // message shows "7 device(s):" and the first five names.
            SetStatus($"Cloud connected. {devices.Count} device(s): " +
                      $"{string.Join(", ", devices.Take(5).Select(d => d.Name))}");
        }
        catch (CloudApiException ex)
        {
            SetStatus(ex.Message, isError: true);
        }
    }

    [RelayCommand]
    private async Task TestHrWebAsync()
    {
        var settings = Web.ToSettings();
        // The test sends nothing; a date is needed only to pass validation.
        settings.SendFrom ??= DateTime.Today;
        settings.SendDevicePunches = true;
        var errors = settings.Validate();
        if (errors.Count > 0) { SetStatus("HR Web: " + string.Join(" ", errors), isError: true); return; }

        SetStatus("Contacting HR Web...");
        try
        {
            using var client = new HrWebClient(settings);
            SetStatus(await client.TestAsync());
        }
        catch (HrWebException ex)
        {
            SetStatus(ex.Message, isError: true);
        }
    }

    [RelayCommand]
    private void BrowseAccessFile()
    {
        var path = _dialogs.PickFile(
            "Choose the HR Access database",
            "Access databases (*.mdb;*.accdb)|*.mdb;*.accdb");
        // Cancelling the dialog leaves the current path unchanged.
        if (path is not null) Form.AccessFile = path;
    }

    [RelayCommand]
    private void ImportFromOldApp()
    {
        var path = _dialogs.PickFile(
            "Choose the old app's Belsania.ini",
            "Belsania.ini|Belsania.ini|INI files (*.ini)|*.ini");
        if (path is null) return;

        try
        {
            var lines = System.IO.File.ReadAllLines(path);
            var fromOldApp = BelsaniaIniImporter.Parse(lines);
            var cloud = BelsaniaIniImporter.ParseCloud(lines);

            // Either section may be missing. The missing one keeps the form's current values
            // through the ToSettings round trip below.
            if (fromOldApp is null && cloud is null)
            {
                SetStatus(
                    "That file has no [DATABASE-DEFAULT] or [CLOUD-API] section.",
                    isError: true);
                return;
            }

            LoadForms(fromOldApp ?? Form.ToSettings(), cloud ?? Cloud.ToSettings());
            // The imported values live only in the forms until Save is run.
            SetStatus("Imported. Check the values, test the connections, then save.");
        }
        catch (System.IO.IOException ex)
        {
            SetStatus(ex.Message, isError: true);
        }
    }

    // -------- USB log formats (LogConfig.ini) --------

    [RelayCommand]
    private void AddFormat()
    {
        // The new format is selected so it can be edited right away.
        var format = new UsbLogFormat { Name = NextName() };
        UsbFormats.Add(format);
        SelectedFormat = format;
    }

    [RelayCommand]
    private void RemoveFormat()
    {
        // Does nothing when no format is selected.
        if (SelectedFormat is { } format) UsbFormats.Remove(format);
    }

    [RelayCommand]
    private void ImportLogConfig()
    {
        var path = _dialogs.PickFile(
            "Choose the old app's LogConfig.ini",
            "LogConfig.ini|LogConfig.ini|INI files (*.ini)|*.ini");
        if (path is null) return;

        try
        {
            var result = LogConfigImporter.Import(path);
            var added = 0;
            foreach (var format in result.Formats)
            {
                // A name already in the list, compared ignoring case and untrimmed, is skipped
                // rather than merged. The check also sees formats added earlier in this loop, so
                // repeats within the file are skipped too.
                if (UsbFormats.Any(f => string.Equals(f.Name, format.Name, StringComparison.OrdinalIgnoreCase)))
                    continue;

                UsbFormats.Add(format);
                added++;
            }

            // Counts the formats from the file that were not added. For example, 5 formats with 2
            // already present gives "Added 3 format(s), 2 already here".
            var duplicates = result.Formats.Count - added;
            // The status is flagged as an error whenever any entry was skipped, even if others
            // were added.
            SetStatus(
                $"Added {added} format(s){(duplicates > 0 ? $", {duplicates} already here" : "")}" +
                $"{(result.Skipped.Count > 0 ? ". Not imported: " + string.Join(" ", result.Skipped) : ".")} " +
                "Save to keep them.",
                isError: result.Skipped.Count > 0);
        }
        catch (System.IO.IOException ex)
        {
            SetStatus(ex.Message, isError: true);
        }
    }

    private string NextName()
    {
        // Returns the first unused FORMATn. If FORMAT1 and FORMAT3 exist, this returns FORMAT2.
        // The loop ends because the list is finite.
        for (var n = 1; ; n++)
        {
            var name = $"FORMAT{n}";
            if (!UsbFormats.Any(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)))
                return name;
        }
    }

    /// <summary>
    /// Used by ActivateAsync and by the old-app import. Both callers rely on the event firing after
    /// Form and Cloud are set.
    /// </summary>
    private void LoadForms(HrSettings hr, CloudSettings cloud)
    {
        Form = HrForm.From(hr);
        Cloud = CloudForm.From(cloud);

        // The password box cannot be bound, so it has to be filled in
        // again after the form is replaced.
        FormReloaded?.Invoke(this, EventArgs.Empty);
    }

    private void SetStatus(string message, bool isError = false)
    {
        StatusMessage = message;
        StatusIsError = isError;
    }
}
