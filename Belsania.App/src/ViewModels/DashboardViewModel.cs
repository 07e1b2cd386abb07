using System.Collections.ObjectModel;
using System.Globalization;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>The first page: every active device checked, and what the timetable does next.</summary>
public partial class DashboardViewModel : PageViewModel
{
    private readonly DeviceRepository _devices;
    private readonly DeviceJobs _deviceJobs;

    public DashboardViewModel(DeviceRepository devices, DeviceJobs deviceJobs, ScheduleStatus schedule)
    {
        _devices = devices;
        _deviceJobs = deviceJobs;
        Schedule = schedule;
    }

    public override string Title => "Dashboard";

    public ObservableCollection<DeviceCard> Cards { get; } = [];

    public ScheduleStatus Schedule { get; }

    /// <summary>Asks the main window to show the Activity page.</summary>
    public event EventHandler? ActivityRequested;

    /// <summary>Rebuilds the cards from the active devices and checks them all, one after another.</summary>
    public override async Task ActivateAsync()
    {
        Cards.Clear();
        foreach (var device in _devices.GetAll().Where(d => d.IsActive))
            Cards.Add(new DeviceCard(device, _deviceJobs));
        foreach (var card in Cards.ToList())
            await card.CheckCommand.ExecuteAsync(null);
    }

    [RelayCommand]
    private void ShowActivity() => ActivityRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// How a device clock stands against this PC's; positive is ahead. Device clocks tell whole
    /// seconds and cut the fraction, so the drift is rounded up to the device's own whole seconds
    /// and a second either way is still in step.
    /// </summary>
    public static string DescribeDrift(TimeSpan drift)
    {
        var seconds = (long)Math.Ceiling(drift.TotalSeconds);
        var direction = seconds > 0 ? "ahead" : "behind";
        seconds = Math.Abs(seconds);
        return seconds < 2 ? "in step"
            : seconds < 60 ? $"{seconds.ToString(CultureInfo.InvariantCulture)} s {direction}"
            : seconds < 3600 ? $"{(seconds / 60).ToString(CultureInfo.InvariantCulture)} min {direction}"
            : $"{(seconds / 3600).ToString(CultureInfo.InvariantCulture)} h {direction}";
    }
}
