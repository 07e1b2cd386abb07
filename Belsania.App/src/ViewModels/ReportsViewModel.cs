/*
 * Builds a report over stored logs between From and To. Run turns each log into a Punch, resolving
 * its card number, name and device text. It then groups those punches by date and card into
 * DailyInOut rows. DailyInOut chooses which list and which column set the view and ExportCsv use.
 * ExportCsv writes the chosen rows as CSV, formatting each value by the kind of its column at the
 * same position.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;
using Belsania.Core.Reports;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>The stored punches of a date range, each or as a card's first and last of the day, and their CSV.</summary>
public partial class ReportsViewModel : PageViewModel
{
    /// <summary>
    /// The order must match the object arrays built in ExportCsv, because each value is formatted
    /// by Columns[i].Kind at the same index; the same holds for DailyColumns.
    /// </summary>
    private static readonly ReportColumn[] PunchColumns =
    [
        new("Card no", ColumnKind.Text), new("Employee ID", ColumnKind.Text), new("Name", ColumnKind.Text), new("Time", ColumnKind.DateTime),
        new("Device", ColumnKind.Text), new("Verified by", ColumnKind.Text), new("Temperature", ColumnKind.Number),
    ];

    private static readonly ReportColumn[] DailyColumns =
    [
        new("Date", ColumnKind.Date), new("Card no", ColumnKind.Text), new("Employee ID", ColumnKind.Text), new("Name", ColumnKind.Text),
        new("In", ColumnKind.Time), new("Out", ColumnKind.Time), new("Punches", ColumnKind.Number),
    ];

    private readonly AttendanceLogRepository _logs;
    private readonly DeviceRepository _devices;
    private readonly EnrollmentRepository _store;
    private readonly IDialogService _dialogs;

    public ReportsViewModel(AttendanceLogRepository logs, DeviceRepository devices, EnrollmentRepository store, IDialogService dialogs)
    {
        _logs = logs;
        _devices = devices;
        _store = store;
        _dialogs = dialogs;
    }

    public override string Title => "Reports";

    public ObservableCollection<Punch> Punches { get; } = [];
    public ObservableCollection<DailyInOut> Daily { get; } = [];

    /// <summary>
    /// NotifyPropertyChangedFor on DailyInOut raises the change for this property whenever the mode
    /// switches.
    /// </summary>
    public IReadOnlyList<ReportColumn> Columns => DailyInOut ? DailyColumns : PunchColumns;

    [ObservableProperty] private DateTime _from = DateTime.Today;
    [ObservableProperty] private DateTime _to = DateTime.Today;

    /// <summary>Daily first and last punches instead of every punch.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Columns))]
    private bool _dailyInOut;

    [ObservableProperty] private string? _statusMessage;

    public override Task ActivateAsync()
    {
        // The report is rebuilt each time the page is activated.
        Run();
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void Run()
    {
        // Keyed by Id for lookup per log; ToDictionary throws if two devices share an Id.
        var devices = _devices.GetAll().ToDictionary(d => d.Id);
        // The end is exclusive, so adding a day to To's date includes all of To. From and To on
        // the same day cover that day's midnight up to the next midnight.
        var stored = _logs.Between(From.Date, To.Date.AddDays(1));
        // Names are fetched only for the enroll ids found in the range; duplicate enroll ids
        // returned by the store would make ToDictionary throw.
        var names = _store.GetUsers(stored.Select(s => s.Log.EnrollId)).ToDictionary(u => u.EnrollId, u => u.Name);
        Punches.Clear();
        foreach (var log in stored.Select(s => s.Log))
        {
            // A log without a DeviceId, or whose device is no longer stored, gets a null device.
            var device = log.DeviceId is { } id ? devices.GetValueOrDefault(id) : null;
            // The card number falls back from the mapped card, to the log's own CardNo, to the
            // enroll id. The Device text depends on the source: USB logs show their device number,
            // or 0; cloud logs show SourceName, or "Cloud"; all others show the device's name, or
            // nothing.
            Punches.Add(new Punch
            {
                // The card number the HR database gets, so the report and HR agree.
                CardNo = TrMapping.From(log, device)?.CardNo ?? log.CardNo ?? log.EnrollId,
                EmployeeId = log.EnrollId,
                Name = names.GetValueOrDefault(log.EnrollId) ?? "",
                Time = log.Timestamp,
                Device = log.Source switch
                {
                    LogSource.UsbFile => $"USB file, device {log.SourceDeviceNo ?? 0}",
                    LogSource.Cloud => log.SourceName ?? "Cloud",
                    _ => device?.Name ?? "",
                },
                VerifiedBy = log.VerifyModeName,
                Temperature = log.Temperature?.ToString("0.#", CultureInfo.InvariantCulture) ?? "",
            });
        }

        // Grouping uses each Punch's resolved CardNo rather than the enroll id, and groups are
        // ordered by date and then by card.
        Daily.Clear();
        foreach (var day in Punches.GroupBy(p => (p.Time.Date, p.CardNo)).OrderBy(g => g.Key.Date).ThenBy(g => g.Key.CardNo))
        {
            // Min and Max, so the order of punches does not matter. Punches at 08:02 and 17:30
            // give In 08:02, Out 17:30 and Punches 2; a lone 08:02 gives an empty Out.
            var first = day.Min(p => p.Time);
            var last = day.Max(p => p.Time);
            // Employee ID and name come from the group's first punch.
            Daily.Add(new DailyInOut(day.Key.Date, day.Key.CardNo, day.First().EmployeeId, day.First().Name,
                first.TimeOfDay, day.Count() > 1 ? last.TimeOfDay : null, day.Count()));
        }
        StatusMessage = $"{Punches.Count} punch(es), {Daily.Count} card-day(s).";
    }

    [RelayCommand]
    private void ExportCsv()
    {
        // The mode and both dates as yyyyMMdd make up the suggested file name.
        var name = $"{(DailyInOut ? "daily-in-out" : "punches")}-{From:yyyyMMdd}-{To:yyyyMMdd}.csv";
        // A cancelled dialog writes nothing and leaves the status as it was.
        if (_dialogs.SaveFile("Save the report as CSV", "CSV files (*.csv)|*.csv", name) is not { } path) return;
        // Each array follows its column set's order, which Format relies on.
        IEnumerable<object?[]> rows = DailyInOut
            ? Daily.Select(d => new object?[] { d.Date, d.CardNo, d.EmployeeId, d.Name, d.In, d.Out, d.Punches })
            : Punches.Select(p => new object?[] { p.CardNo, p.EmployeeId, p.Name, p.Time, p.Device, p.VerifiedBy, p.Temperature });
        // Header cells are escaped the same way as values.
        var lines = new List<string> { string.Join(",", Columns.Select(c => Csv(c.Header))) };
        // Each value is first formatted by its column's kind and then escaped.
        lines.AddRange(rows.Select(r => string.Join(",", r.Select((value, i) => Csv(Format(value, Columns[i].Kind))))));
        try
        {
            File.WriteAllLines(path, lines);
            // Subtracting one leaves out the header line.
            StatusMessage = $"Saved {lines.Count - 1} row(s) to {path}.";
        }
        catch (IOException ex)
        {
            // Only IOException is reported, in an error dialog; the status is not changed.
            _dialogs.Error("Export", ex.Message);
        }
    }

    /// <summary>
    /// Date columns drop the time of day; other DateTime values keep it. TimeSpan is written as
    /// hh:mm:ss, which suits TimeOfDay values, always under a day. Numbers use the invariant
    /// culture, so decimals always use a point.
    /// </summary>
    private static string Format(object? value, ColumnKind kind) => value switch
    {
        null => "",
        DateTime t => t.ToString(kind == ColumnKind.Date ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };

    /// <summary>
    /// Quotes a field only when it holds a comma, quote or line break, doubling any inner quotes:
    /// a,"b" becomes "a,""b""".
    /// </summary>
    private static string Csv(string text) =>
        text.IndexOfAny([',', '"', '\n', '\r']) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
}
