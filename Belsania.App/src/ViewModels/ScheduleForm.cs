/*
 * Gives the timetable settings a change-notifying edit surface, working on a private copy taken
 * through FormCopy.Of in From and copied out again by ToSettings.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Scheduling;

namespace Belsania.App.ViewModels;

/// <summary>The timetable's entries, each with its switch, time of day and days.</summary>
public sealed class ScheduleForm : ObservableObject
{
    private readonly ScheduleSettings _value;

    public ScheduleForm() : this(new ScheduleSettings()) { }

    private ScheduleForm(ScheduleSettings value) => _value = value;

    public static ScheduleForm From(ScheduleSettings settings) => new(FormCopy.Of(settings));

    public ScheduleSettings ToSettings() => FormCopy.Of(_value);

    /// <summary>
    /// ScheduleEntry is a class with default reference equality, so PropertyChanged fires only when
    /// a whole entry is replaced; edits to an entry's Enabled, Time or Days raise nothing here.
    /// </summary>
    public ScheduleEntry LogDownload { get => _value.LogDownload; set => SetProperty(_value.LogDownload, value, _value, (s, v) => s.LogDownload = v); }
    public ScheduleEntry ClockSync { get => _value.ClockSync; set => SetProperty(_value.ClockSync, value, _value, (s, v) => s.ClockSync = v); }
    public ScheduleEntry CloudDownload { get => _value.CloudDownload; set => SetProperty(_value.CloudDownload, value, _value, (s, v) => s.CloudDownload = v); }
}
