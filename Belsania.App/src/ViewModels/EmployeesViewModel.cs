/*
 * Shows HR employees, cards whose punches are waiting, and users who can become employees, and
 * runs the two HR writes: assigning waiting punches and creating employees. RefreshAsync pulls one
 * snapshot from EmployeeService and copies it into the bound collections in place. AssignAsync and
 * CreateAsync each ask for confirmation, call the service, add result lines and then refresh.
 * IsBusy is set around every service call. HR and database exceptions become LoadError or error
 * result lines instead of escaping. Ticked candidate rows drive CreateText through handlers
 * attached during refresh.
 */
using System.Collections.ObjectModel;
using System.Data.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Data;
using Belsania.Data.Hr;

namespace Belsania.App.ViewModels;

/// <summary>Employee management: HR employees, cards with punches waiting, and users that can become employees.</summary>
public partial class EmployeesViewModel : PageViewModel
{
    private readonly EmployeeService _service;
    private readonly IDialogService _dialogs;

    public EmployeesViewModel(EmployeeService service, IDialogService dialogs)
    {
        _service = service;
        _dialogs = dialogs;
    }

    public override string Title => "Employees";

    public ObservableCollection<HrEmployee> Employees { get; } = [];
    public ObservableCollection<PendingRow> Pending { get; } = [];
    public ObservableCollection<CandidateRow> Candidates { get; } = [];
    public ObservableCollection<string> Departments { get; } = [];
    public ObservableCollection<string> WorkHours { get; } = [];
    /// <summary>
    /// Result lines are only ever added here, so messages build up across actions.
    /// </summary>
    public ObservableCollection<ResultLine> Results { get; } = [];

    [ObservableProperty]
    private bool _hrReady;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string? _loadError;

    [ObservableProperty]
    private bool _saveCardOnEmployee;

    [ObservableProperty]
    private string? _department;

    [ObservableProperty]
    private string? _workHour;

    [ObservableProperty]
    private string _createText = "Create employees";

    /// <summary>How many punches are waiting in TRPENDING in total.</summary>
    [ObservableProperty]
    private int _pendingPunches;

    /// <summary>
    /// Every activation of the page runs a full reload instead of reusing the earlier contents.
    /// </summary>
    public override Task ActivateAsync() => RefreshAsync();

    [RelayCommand]
    private async Task RefreshAsync()
    {
        HrReady = _service.HrReady;
        // When HR is not ready, the method returns before touching any collection, so earlier
        // rows, IsBusy and LoadError stay as they were.
        if (!HrReady)
        {
            return;
        }

        IsBusy = true;
        LoadError = null;
        try
        {
            // The snapshot is loaded before any collection is cleared, so a failed load leaves the
            // previous rows on screen with LoadError set.
            var snapshot = await _service.LoadAsync();

            Employees.Clear();
            foreach (var employee in snapshot.Employees)
            {
                Employees.Add(employee);
            }

            Pending.Clear();
            foreach (var card in snapshot.Pending)
            {
                Pending.Add(new PendingRow(card));
            }
            // The total is summed over all waiting cards, e.g. cards with 3 and 4 punches give 7.
            PendingPunches = snapshot.Pending.Sum(p => p.Punches);

            // Keep ticks the administrator had already made across the refresh, since candidates
            // are regenerated as a fresh list.
            var tickedCards = Candidates.Where(c => c.IsChecked).Select(c => c.CardNo).ToHashSet();

            Candidates.Clear();
            foreach (var candidate in snapshot.Candidates)
            {
                var row = new CandidateRow(candidate) { IsChecked = tickedCards.Contains(candidate.CardNo) };
                // The tick is restored in the initializer before this handler is attached, so
                // restored ticks raise no event; that is why UpdateCreateText is called once after
                // the loop.
                row.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(CandidateRow.IsChecked))
                    {
                        UpdateCreateText();
                    }
                };
                Candidates.Add(row);
            }
            UpdateCreateText();

            // Keep the chosen department and work hours while they are still offered; otherwise fall back to DEFAULT.
            Reset(Departments, snapshot.Departments);
            Reset(WorkHours, snapshot.WorkHours);
            // A department or work hour that is null or no longer offered falls back to DEFAULT,
            // e.g. a removed department resets the choice.
            Department = Departments.Contains(Department ?? "") ? Department : "DEFAULT";
            WorkHour = WorkHours.Contains(WorkHour ?? "") ? WorkHour : "DEFAULT";
        }
        catch (Exception ex) when (ex is HrDatabaseException or DbException)
        {
            // Only HrDatabaseException and DbException are caught here; other exceptions escape
            // the command, although finally still clears IsBusy.
            LoadError = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task AssignAsync(PendingRow? row)
    {
        // A missing row or a row with no employee chosen is reported without opening a dialog.
        if (row?.Employee is null)
        {
            Results.Add(new ResultLine("Choose the employee in the row first.", IsError: true));
            return;
        }

        // The extra warning appears only when SaveCardOnEmployee is on, the same flag that is
        // passed to the service below.
        var keptNote = SaveCardOnEmployee
            ? $"\n\nCard {row.CardNo} will also be saved on {row.Employee.Label}, replacing their current card number."
            : "";

        if (!_dialogs.Confirm(
                "Assign punches",
                $"Move {row.Punches} punch(es) for card {row.CardNo} from TRPENDING into the attendance tables as {row.Employee.Label}?{keptNote}"))
        {
            return;
        }

        IsBusy = true;
        try
        {
            // The service's returned text is shown as a success line.
            Results.Add(new ResultLine(await _service.AssignAsync(row.Card, row.Employee, SaveCardOnEmployee), IsError: false));
        }
        catch (Exception ex) when (ex is HrDatabaseException or DbException)
        {
            Results.Add(new ResultLine($"Card {row.CardNo}: {ex.Message} Nothing was moved.", IsError: true));
        }
        finally
        {
            IsBusy = false;
        }

        // The refresh runs after success and after a caught failure, so the pending rows and
        // totals show the outcome.
        await RefreshAsync();
    }

    [RelayCommand]
    private async Task CreateAsync()
    {
        // The selection is taken before the dialog, so the count in the prompt matches what is
        // sent.
        var chosen = Candidates.Where(c => c.IsChecked).Select(c => c.Candidate).ToList();
        if (chosen.Count == 0)
        {
            Results.Add(new ResultLine("Tick the users to create as employees.", IsError: true));
            return;
        }

        // A null choice falls back to DEFAULT, the same rule that refresh applies.
        var department = Department ?? "DEFAULT";
        var workHour = WorkHour ?? "DEFAULT";

        if (!_dialogs.Confirm(
                "Create employees",
                $"Create {chosen.Count} employee(s) in the HR database with department {department} and work hours {workHour}?\n\n" +
                "Each gets the card number shown as both employee ID and card number."))
        {
            return;
        }

        IsBusy = true;
        try
        {
            var result = await _service.CreateAsync(chosen, department, workHour);
            Results.Add(new ResultLine($"{result.Created} employee(s) created.", IsError: false));

            // Users who were already employees get an informational line, not an error line. Each
            // failure gets its own error line.
            if (result.AlreadyExisted.Count > 0)
            {
                Results.Add(new ResultLine(
                    $"Already employees, left unchanged: {string.Join(", ", result.AlreadyExisted)}",
                    IsError: false));
            }

            foreach (var (cardNo, reason) in result.Failed)
            {
                Results.Add(new ResultLine($"{cardNo}: {reason}", IsError: true));
            }
        }
        catch (Exception ex) when (ex is HrDatabaseException or DbException)
        {
            Results.Add(new ResultLine(ex.Message, IsError: true));
        }
        finally
        {
            IsBusy = false;
        }

        await RefreshAsync();
    }

    private void UpdateCreateText()
    {
        var count = Candidates.Count(c => c.IsChecked);
        // The singular form is used only for one. For example, 0 gives "Create 0 employees" and 3
        // gives "Create 3 employees".
        CreateText = count == 1 ? "Create 1 employee" : $"Create {count} employees";
    }

    /// <summary>
    /// Replace the contents of a collection in place, keeping the instance the view is bound to.
    /// </summary>
    private static void Reset(ObservableCollection<string> target, IEnumerable<string> values)
    {
        // Clearing and refilling keeps the collection instance the view is bound to, which a new
        // collection would not.
        target.Clear();
        foreach (var value in values)
        {
            target.Add(value);
        }
    }
}
