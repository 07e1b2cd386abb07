/*
 * Wraps an EmployeeCandidate as a checkable list row, showing placeholder text when its name or
 * SeenOn is empty, with IsChecked raising change notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.App.Services;

namespace Belsania.App.ViewModels;

public partial class CandidateRow : ObservableObject
{
    public CandidateRow(EmployeeCandidate candidate)
    {
        Candidate = candidate;
    }

    public EmployeeCandidate Candidate { get; }

    public string CardNo => Candidate.CardNo;

    public string Name => Candidate.Name.Length > 0 ? Candidate.Name : "(no name)";

    public string SeenOn => Candidate.SeenOn.Length > 0 ? Candidate.SeenOn : "Not on a device";

    [ObservableProperty]
    private bool isChecked;
}
