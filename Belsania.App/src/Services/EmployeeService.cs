using Belsania.Core.Hr;
using Belsania.Data;
using Belsania.Data.Hr;

namespace Belsania.App.Services;

/// <summary>A user in the enrollment store whose card number no employee has yet.</summary>
public sealed record EmployeeCandidate(string CardNo, string Name, string SeenOn);

/// <summary>Everything the employees page shows, read at once.</summary>
public sealed record EmployeeSnapshot(
    IReadOnlyList<HrEmployee> Employees,
    IReadOnlyList<PendingCard> Pending,
    IReadOnlyList<EmployeeCandidate> Candidates,
    IReadOnlyList<string> Departments,
    IReadOnlyList<string> WorkHours);

/// <summary>The HR database's employees, seen beside the users downloaded from devices.</summary>
public sealed class EmployeeService(SettingsRepository settings, EnrollmentRepository enrollments, DeviceRepository devices)
{
    public bool HrReady => settings.LoadHr() is { Enabled: true } hr && hr.Validate().Count == 0;

    public Task<EmployeeSnapshot> LoadAsync() => Task.Run(() =>
    {
        var hr = settings.LoadHr();
        var employees = HrEmployees.Employees(hr);
        var cards = employees.Select(e => e.CardNo).ToHashSet();
        var active = devices.GetAll().Where(d => d.IsActive).ToList();
        // A user's card number is their enroll id as the first device holding them pads it.
        var candidates = enrollments.Summaries(active).Where(s => s.InStore)
            .Select(s => (Summary: s, Device: active.FirstOrDefault(d => s.OnDevices.Contains(d.Name))))
            .Select(x => new EmployeeCandidate(
                x.Device is null ? x.Summary.EnrollId : TrMapping.PadEnrollId(x.Summary.EnrollId, x.Device.EnrollIdLength, x.Device.EnrollIdPadChar),
                x.Summary.Name, x.Summary.EnrolledOnText))
            .Where(c => !cards.Contains(c.CardNo))
            .ToList();
        return new EmployeeSnapshot(employees, HrEmployees.PendingCards(hr), candidates, HrEmployees.Departments(hr), HrEmployees.WorkHours(hr));
    });

    public Task<string> AssignAsync(PendingCard card, HrEmployee employee, bool saveCard) =>
        Task.Run(() => HrEmployees.Assign(settings.LoadHr(), card, employee, saveCard));

    public Task<EmployeeCreation> CreateAsync(IReadOnlyList<EmployeeCandidate> candidates, string department, string workHour) =>
        Task.Run(() => HrEmployees.Create(settings.LoadHr(), candidates.Select(c => (c.CardNo, c.Name)), department, workHour));
}
