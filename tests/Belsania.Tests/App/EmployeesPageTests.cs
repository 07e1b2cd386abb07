/*
 * Runs the employees page against an HR database holding one employee, E1 Ali, and one punch for
 * card 77 that no employee owns. The local store has users 42 Bo and E1 Ali, and Gate holds a card
 * for 42, with enroll ids five long. Refreshing must list the employee, show card 77 as pending
 * and show Bo as the only user not yet an employee. Assigning the card or creating the ticked user
 * must then clear its row.
 */
using Belsania.Core.Enrollment;
using Belsania.Core.Hr;
using Belsania.Data.Hr;

namespace Belsania.Tests.App;

public class EmployeesPageTests : IDisposable
{
    private readonly TestApp _app = new();
    private readonly HrSettings _hr = new() { Enabled = true, Server = TempFolder.Create(), Database = "HR", User = "sa" };
    private Belsania.App.ViewModels.EmployeesViewModel Page => _app.Composition.EmployeesPage;

    public EmployeesPageTests()
    {
        _app.Composition.Settings.SaveHr(_hr);
        // DEFAULT is what the page is then expected to show for department and work hour.
        HrEmployees.Create(_hr, [("E1", "Ali")], "DEFAULT", "DEFAULT");
        using var writer = TrWriter.Open(_hr);
        writer.Write(new TrRecord
        {
            Date = new(2026, 3, 2), Time = new(2026, 3, 2, 8, 0, 0), CardNo = "77", Status = "", UnitNo = "1", ReaderNo = "1",
            ContName = "F24", DrName = "Gate", TransCode = "AT", TransDesc = "IN", BusNo = "1", Job = "1", Temperature = "0", DeviceId = 1,
        });
        var gate = _app.AddDevice("F24", 6201);
        // A length of 5 is why user 42's card shows as 00042.
        gate.Config.EnrollIdLength = 5;
        _app.Composition.Devices.Save(gate.Config);
        _app.Composition.Enrollments.SaveUsers([new EnrolledUser { EnrollId = "42", Name = "Bo" }, new EnrolledUser { EnrollId = "E1", Name = "Ali" }]);
        _app.Composition.Enrollments.SetHoldings(gate.Config.Id, [new("42", new(CredentialKind.Card), UserRole.User, true)]);
    }

    public void Dispose() => _app.Dispose();

    [Fact]
    public async Task Refreshing_lists_employees_pending_cards_and_users_that_are_no_employee()
    {
        await Page.ActivateAsync();

        Assert.True(Page.HrReady);
        Assert.Equal(["Ali (E1)"], Page.Employees.Select(e => e.Label));
        // The one pending card has the single punch written above, seen on its date.
        Assert.Equal(("77", 1, "02 Mar 2026"), (Page.Pending.Single().CardNo, Page.PendingPunches, Page.Pending.Single().Seen));
        Assert.Equal([("00042", "Bo", "Gate")], Page.Candidates.Select(c => (c.CardNo, c.Name, c.SeenOn)));
        Assert.Equal(("DEFAULT", "DEFAULT"), (Page.Department, Page.WorkHour));
    }

    [Fact]
    public async Task A_pending_card_is_assigned_to_an_employee()
    {
        await Page.ActivateAsync();
        var row = Page.Pending.Single();
        row.Employee = Page.Employees.Single();
        // "yes" answers the confirmation the assign command asks for.
        _app.Dialogs.Answers.Enqueue("yes");

        await Page.AssignCommand.ExecuteAsync(row);

        Assert.Equal("Moved 1 punch(es) of card 77 to Ali (E1).", Page.Results.Single().Text);
        Assert.Empty(Page.Pending);
    }

    [Fact]
    public async Task Ticked_users_become_employees()
    {
        await Page.ActivateAsync();
        Page.Candidates.Single().IsChecked = true;
        Assert.Equal("Create 1 employee", Page.CreateText);
        _app.Dialogs.Answers.Enqueue("yes");

        await Page.CreateCommand.ExecuteAsync(null);

        Assert.Equal("1 employee(s) created.", Page.Results.Single().Text);
        // The new employee takes the padded card number as its id.
        Assert.Equal(["Ali (E1)", "Bo (00042)"], Page.Employees.Select(e => e.Label));
        Assert.Empty(Page.Candidates);
    }
}
