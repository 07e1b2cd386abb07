/*
 * Wraps one PhotoCandidate as a row in the upload list and passes its fields through for display.
 * It adds a checkbox state that starts ticked only when the candidate can be uploaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Data.Photos;

namespace Belsania.App.ViewModels;

/// <summary>One file in the photo upload list.</summary>
public partial class PhotoRow : ObservableObject
{
    public PhotoRow(PhotoCandidate candidate)
    {
        Candidate = candidate;
        // This sets the backing field directly, so no change notification is raised during
        // construction.
        _isChecked = candidate.CanUpload;
    }

    public PhotoCandidate Candidate { get; }

    public string Path => Candidate.Path;
    public string FileName => Candidate.FileName;
    /// <summary>
    /// With no EnrollId this shows "—". With EnrollId "12" and no name it shows "12". With a name N
    /// it shows "12 · N".
    /// </summary>
    public string User => Candidate.EnrollId is null ? "—"
        : string.IsNullOrEmpty(Candidate.UserName) ? Candidate.EnrollId : Candidate.EnrollId + " · " + Candidate.UserName;
    public string Size => Candidate.SizeText;
    public string CheckText => Candidate.CheckText;
    public PhotoCheck Check => Candidate.Check;
    public bool CanUpload => Candidate.CanUpload;

    [ObservableProperty]
    private bool _isChecked;
}
