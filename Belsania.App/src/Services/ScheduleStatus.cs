using CommunityToolkit.Mvvm.ComponentModel;

namespace Belsania.App.Services;

/// <summary>What the timetable is doing now and what it does next, for the dashboard.</summary>
public partial class ScheduleStatus : ObservableObject
{
    /// <summary>The job running now, or null.</summary>
    [ObservableProperty]
    private string? _running;

    [ObservableProperty]
    private string _summary = "";
}
