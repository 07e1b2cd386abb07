/*
 * Lists up to 200 recent jobs whenever the page is activated, keeping the previously chosen job
 * selected by id when it is still listed, otherwise the first. Changing the selection refills the
 * job's lines from the repository.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Jobs;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>What ran lately, scheduled or by hand, and the lines the chosen job wrote.</summary>
public partial class ActivityViewModel : PageViewModel
{
    private const int Shown = 200;

    private readonly JobRepository _jobs;

    public ActivityViewModel(JobRepository jobs) => _jobs = jobs;

    public override string Title => "Activity";

    public ObservableCollection<Job> Jobs { get; } = [];
    public ObservableCollection<JobLine> Lines { get; } = [];

    [ObservableProperty]
    private Job? _selectedJob;

    public override Task ActivateAsync()
    {
        // The id is kept before clearing because the job is matched again by id, not by reference.
        var selected = SelectedJob?.Id;
        Jobs.Clear();
        foreach (var job in _jobs.Recent(Shown)) Jobs.Add(job);
        SelectedJob = Jobs.FirstOrDefault(j => j.Id == selected) ?? Jobs.FirstOrDefault();
        return Task.CompletedTask;
    }

    partial void OnSelectedJobChanged(Job? value)
    {
        Lines.Clear();
        // With no job selected the lines stay empty.
        if (value is null) return;
        foreach (var line in _jobs.Lines(value.Id)) Lines.Add(line);
    }
}
