using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>
/// One enrolled person, flattened to strings and flags so the grid binds to plain text.
/// </summary>
public partial class EnrollmentRow : ObservableObject
{
    /// <summary>
    /// This is fixed when the row is built, so OnDevices only reflects a new device count once the
    /// row is rebuilt.
    /// </summary>
    private readonly int _activeDevices;

    public EnrollmentRow(EnrollmentSummary summary, int activeDevices)
    {
        _activeDevices = activeDevices;
        Summary = summary;
    }

    public EnrollmentSummary Summary { get; }

    public string EnrollId => Summary.EnrollId;
    /// <summary>
    /// People not yet in the store have no name or templates to show, so they get a placeholder and
    /// a blank.
    /// </summary>
    public string Name => Summary.InStore ? Summary.Name : "(not downloaded)";
    public string Role => Summary.Role.ToString();
    public string Templates => Summary.InStore ? Summary.TemplatesText : "";
    public string EnrolledOn => Summary.EnrolledOnText;
    /// <summary>
    /// For example, "2 / 3" means the person is on 2 of the 3 active devices.
    /// </summary>
    public string OnDevices => $"{Summary.OnDevices.Count} / {_activeDevices}";

    /// <summary>Whether the person's data has been downloaded into the store.</summary>
    public bool InStore => Summary.InStore;

    [ObservableProperty]
    private bool _isChecked;
}
