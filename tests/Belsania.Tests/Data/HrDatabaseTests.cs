/*
 * Exercises TrWriter and HrEmployees against SQLite files in a fresh temp folder, with providers
 * registered through HrStandIn.Register. Each test writes TrRecord values through a TrWriter
 * opened from the shared HrSettings. It then reads the TR and TRPENDING tables back directly with
 * Rows. The tests cover connection checks, routing of punches by whether the card belongs to an
 * employee, the date and time column layouts, moving pending punches to an employee, and creating
 * employees.
 */
using System.Data.Common;
using Belsania.Core.Hr;
using Belsania.Data.Hr;
using Belsania.StandIns;
using Microsoft.Data.Sqlite;

namespace Belsania.Tests.Data;

/// <summary>The HR database jobs through the HR stand-in (SQLite files behind both provider names).</summary>
public class HrDatabaseTests
{
    /// <summary>
    /// Server points at a new temp folder, and Rows opens HR.db inside it, so the writer's tables
    /// must end up in that file for the assertions to see them.
    /// </summary>
    private readonly HrSettings _settings = new() { Enabled = true, Server = TempFolder.Create(), Database = "HR", User = "sa" };

    /// <summary>
    /// xUnit builds a new instance for each test, so the providers are registered before every test
    /// touches a connection.
    /// </summary>
    public HrDatabaseTests() => HrStandIn.Register();

    /// <summary>
    /// Every column except card, time and door is fixed, so tests differ only in who punched, when
    /// and at which door.
    /// </summary>
    private static TrRecord Record(string card, DateTime at, string door = "Gate") => new()
    {
        Date = at.Date, Time = at, CardNo = card, Status = "", UnitNo = "1", ReaderNo = "1", ContName = "F24", DrName = door,
        TransCode = "AT", TransDesc = "IN", BusNo = "1", Job = "1", Temperature = "0", DeviceId = 1,
    };

    /// <summary>
    /// A single UNION ALL query tags each row with its table name, so a test can see where every
    /// punch went. TRDATE is read as nullable because the Single layout leaves it empty.
    /// </summary>
    private List<(string Table, string Card, DateTime? Date, DateTime Time)> Rows()
    {
        using var db = new SqliteConnection($"Data Source={Path.Combine(_settings.Server, "HR.db")}");
        db.Open();
        var command = db.CreateCommand();
        command.CommandText = "SELECT 'TR', CARDNO, TRDATE, TRTIME FROM TR UNION ALL SELECT 'TRPENDING', CARDNO, TRDATE, TRTIME FROM TRPENDING";
        using var reader = command.ExecuteReader();
        var rows = new List<(string, string, DateTime?, DateTime)>();
        while (reader.Read()) rows.Add((reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetDateTime(2), reader.GetDateTime(3)));
        return rows;
    }

    private void Write(params TrRecord[] records)
    {
        // The writer is disposed when Write returns, which ends its connection before Rows opens
        // its own.
        using var writer = TrWriter.Open(_settings);
        foreach (var record in records) writer.Write(record);
    }

    [Fact]
    public void Testing_the_connection_counts_tr_and_tells_a_missing_or_foreign_database()
    {
        // A fresh database reports zero rows in TR.
        Assert.Equal("Connected. The TR table holds 0 row(s).", TrWriter.Test(_settings));
        // A server path that does not exist surfaces as a provider DbException rather than an
        // HrDatabaseException.
        Assert.ThrowsAny<DbException>(() => TrWriter.Test(new HrSettings { Server = "/no/such/server", Database = "HR", User = "sa" }));
        var other = Path.Combine(TempFolder.Create(), "other.mdb");
        // An empty file given as an Access database is reported as HrDatabaseException.
        File.WriteAllBytes(other, []);
        Assert.Throws<HrDatabaseException>(() => TrWriter.Test(new HrSettings { Engine = HrEngine.Access, AccessFile = other }));
    }

    [Fact]
    public void Employees_punches_go_to_tr_and_others_to_pending_unless_it_is_off()
    {
        // Only card "00042" belongs to an employee, so its punch is saved to TR while "00077" goes
        // to TRPENDING.
        HrEmployees.Create(_settings, [("00042", "Ali")], "DEFAULT", "DEFAULT");
        var at = new DateTime(2026, 3, 2, 8, 15, 0);
        using (var writer = TrWriter.Open(_settings))
            Assert.Equal([HrStatus.SavedToTr, HrStatus.SavedToPending], [writer.Write(Record("00042", at)), writer.Write(Record("00077", at))]);
        // With UsePendingTable off, the unknown card "00078" is written to TR as well.
        _settings.UsePendingTable = false;
        using (var writer = TrWriter.Open(_settings))
            Assert.Equal(HrStatus.SavedToTr, writer.Write(Record("00078", at)));

        // The rows are ordered by table and then by card, so the check does not depend on insert
        // order.
        Assert.Equal([("TR", "00042"), ("TR", "00078"), ("TRPENDING", "00077")], Rows().Select(r => (r.Table, r.Card)).Order());
    }

    /// <summary>
    /// Daily without TimeIncludesDate keeps the date in TRDATE and only the time of day in TRTIME,
    /// on a fixed base date. Daily with TimeIncludesDate puts the full timestamp in TRTIME. Single
    /// leaves TRDATE null and puts the full timestamp in TRTIME.
    /// </summary>
    [Theory]
    [InlineData(TrTableLayout.Daily, false, "2026-03-02", "1900-01-01 08:15")]
    [InlineData(TrTableLayout.Daily, true, "2026-03-02", "2026-03-02 08:15")]
    [InlineData(TrTableLayout.Single, false, null, "2026-03-02 08:15")]
    public void The_layout_decides_the_date_and_time_columns(TrTableLayout layout, bool timeIncludesDate, string? date, string time)
    {
        _settings.Layout = layout;
        _settings.TimeIncludesDate = timeIncludesDate;

        Write(Record("1", new DateTime(2026, 3, 2, 8, 15, 0)));

        var row = Assert.Single(Rows());
        Assert.Equal((date is null ? null : DateTime.Parse(date), DateTime.Parse(time)), (row.Date, row.Time));
    }

    [Fact]
    public void Pending_cards_are_grouped_and_assigned_whole()
    {
        // E1 is the only employee, so the punches of cards 77 and 88 all go to TRPENDING.
        HrEmployees.Create(_settings, [("E1", "Ali")], "DEFAULT", "DEFAULT");
        var ali = HrEmployees.Employees(_settings).Single();
        Write(Record("77", new(2026, 3, 2, 8, 0, 0)), Record("77", new(2026, 3, 4, 17, 0, 0), "Back"), Record("88", new(2026, 3, 3, 9, 0, 0)));

        var pending = HrEmployees.PendingCards(_settings);
        // The two punches of card 77 are grouped with a count of 2, the first and last day, and
        // their distinct doors joined in sorted order as "Back, Gate".
        Assert.Equal(new PendingCard("77", 2, new(2026, 3, 2), new(2026, 3, 4), "Back, Gate"), pending[0]);

        // Assign moves both punches to TR under the employee's own card E1. With saveCard false,
        // the employee keeps E1 as their card.
        Assert.Equal("Moved 2 punch(es) of card 77 to Ali (E1).", HrEmployees.Assign(_settings, pending[0], ali, saveCard: false));
        Assert.Equal([("TR", "E1"), ("TR", "E1"), ("TRPENDING", "88")], Rows().Select(r => (r.Table, r.Card)).Order());
        Assert.Equal("E1", HrEmployees.Employees(_settings).Single().CardNo);

        // With saveCard true, card 88 becomes the employee's card, so the moved punch stays under
        // 88 in TR.
        HrEmployees.Assign(_settings, pending[1], ali, saveCard: true);
        Assert.Equal("88", HrEmployees.Employees(_settings).Single().CardNo);
        Assert.Equal([("TR", "88"), ("TR", "E1"), ("TR", "E1")], Rows().Select(r => (r.Table, r.Card)).Order());
    }

    [Fact]
    public void Creating_employees_reports_cards_already_there()
    {
        // A new database already holds one department and one work-hours entry, both named
        // "DEFAULT".
        Assert.Equal(["DEFAULT"], HrEmployees.Departments(_settings));
        Assert.Equal(["DEFAULT"], HrEmployees.WorkHours(_settings));

        var first = HrEmployees.Create(_settings, [("42", "Ali"), ("43", "Bo")], "DEFAULT", "DEFAULT");
        // "42" already exists, so only "44" is created, and its empty name is accepted.
        var again = HrEmployees.Create(_settings, [("42", "Ali"), ("44", "")], "DEFAULT", "DEFAULT");

        Assert.Equal((2, 1), (first.Created, again.Created));
        Assert.Equal(["42"], again.AlreadyExisted);
        // Label is "name (card)", so the nameless employee shows as " (44)" and sorts first.
        Assert.Equal([" (44)", "Ali (42)", "Bo (43)"], HrEmployees.Employees(_settings).Select(e => e.Label));
    }
}
