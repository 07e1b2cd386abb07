using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Devices;

namespace Belsania.App.ViewModels;

/// <summary>One active device on the dashboard: whether it answers, and how far its clock is off.</summary>
public partial class DeviceCard : ObservableObject
{
    private readonly DeviceJobs _deviceJobs;

    public DeviceCard(DeviceConfig device, DeviceJobs deviceJobs)
    {
        Device = device;
        _deviceJobs = deviceJobs;
    }

    public DeviceConfig Device { get; }

    [ObservableProperty]
    private DeviceState _state;

    [ObservableProperty]
    private string _detail = "";

    /// <summary>Reads the device clock: an answer is Online with the drift, a failure Offline with why.</summary>
    [RelayCommand]
    private async Task CheckAsync()
    {
        State = DeviceState.Checking;
        Detail = "Checking...";
        var outcome = await _deviceJobs.RunAsync("Check", Device, c => c.GetTime(), t => $"Clock {DashboardViewModel.DescribeDrift(t - DateTime.Now)}");
        State = outcome.Succeeded ? DeviceState.Online : DeviceState.Offline;
        Detail = outcome.Message;
    }
}
