/*
 * Reads and changes the HR database's employees, department and work-hour codes, and its TRPENDING
 * punches, through HrDatabase's Open, Command and Texts. Each method opens its own connection and
 * disposes it before returning. PendingCards groups unassigned punches by card. Assign moves one
 * card's punches into TR in a single transaction. Create inserts employees one by one and reports
 * the result per card. The Text helper reads NULL as "" and trims every value.
 */
using System.Data.Common;
using Belsania.Core.Hr;
using static Belsania.Data.Hr.HrDatabase;

namespace Belsania.Data.Hr;

/// <summary>Employees, departments, work hours and pending cards of the HR database.</summary>
public static class HrEmployees
{
    public static IReadOnlyList<HrEmployee> Employees(HrSettings settings)
    {
        using var connection = Open(settings);
        // Missing EMPID, EMPNAME or CARDNO values come back as empty strings, not nulls.
        using var reader = Command(connection, null, "SELECT EMPID, EMPNAME, CARDNO FROM EMPLOYEE ORDER BY EMPNAME").ExecuteReader();
        var employees = new List<HrEmployee>();
        while (reader.Read())
            employees.Add(new HrEmployee(Text(reader, 0), Text(reader, 1), Text(reader, 2)));
        return employees;
    }

    public static IReadOnlyList<string> Departments(HrSettings settings)
    {
        using var connection = Open(settings);
        // Texts returns the first column of each row, trimmed, with NULL as "".
        return Texts(connection, "SELECT DEPTCODE FROM DEPARTMENT ORDER BY DEPTCODE");
    }

    public static IReadOnlyList<string> WorkHours(HrSettings settings)
    {
        using var connection = Open(settings);
        return Texts(connection, "SELECT WHCODE FROM WORKHOUR ORDER BY WHCODE");
    }

    /// <summary>TRPENDING by card, with the days of its first and last punch and the doors it was seen at.</summary>
    public static IReadOnlyList<PendingCard> PendingCards(HrSettings settings)
    {
        using var connection = Open(settings);
        // Every pending row is read, and the grouping below is done in memory rather than in SQL.
        using var reader = Command(connection, null, "SELECT CARDNO, TRDATE, TRTIME, DRNAME FROM TRPENDING").ExecuteReader();
        var rows = new List<(string Card, DateTime Day, string Device)>();
        while (reader.Read())
        {
            // The Single layout keeps the whole time in TRTIME and leaves TRDATE empty.
            var day = reader.IsDBNull(1) ? Convert.ToDateTime(reader.GetValue(2)) : Convert.ToDateTime(reader.GetValue(1));
            // Keeping only the date makes First and Last days rather than times.
            rows.Add((Text(reader, 0), day.Date, Text(reader, 3)));
        }
        // Three punches of one card seen at doors "B", "" and "B" give Punches 3 and Devices "B":
        // empty door names are dropped and the rest are made distinct and sorted.
        return rows.GroupBy(r => r.Card).OrderBy(g => g.Key)
            .Select(g => new PendingCard(g.Key, g.Count(), g.Min(r => r.Day), g.Max(r => r.Day),
                string.Join(", ", g.Select(r => r.Device).Where(d => d.Length > 0).Distinct().Order())))
            .ToList();
    }

    /// <summary>
    /// Moves the card's pending punches into TR as the employee's, in one transaction; with
    /// <paramref name="saveCard"/> the card first becomes the employee's card.
    /// </summary>
    public static string Assign(HrSettings settings, PendingCard card, HrEmployee employee, bool saveCard)
    {
        using var connection = Open(settings);
        using var transaction = connection.BeginTransaction();
        // Saving the card comes first, inside the transaction, so it rolls back together with the
        // move if the move fails.
        if (saveCard)
            Command(connection, transaction, "UPDATE EMPLOYEE SET CARDNO = @p0 WHERE EMPID = @p1", card.CardNo, employee.EmpId).ExecuteNonQuery();
        // Without saveCard, the punches are written under the employee's existing card number
        // rather than the pending one.
        var cardNo = saveCard ? card.CardNo : employee.CardNo;
        const string columns = "STATUS, UNITNO, READERNO, CONTNAME, DRNAME, TRANSCODE, TRANSDESC, BUSNO, JOB, TEMPERATURE, DEVICEID, IMPORTFROM";
        // The INSERT ... SELECT copies the date, time and every other listed column as they are
        // and replaces only CARDNO. Its row count is the number of punches moved.
        var moved = Command(connection, transaction,
            $"INSERT INTO TR (TRDATE, TRTIME, CARDNO, {columns}) SELECT TRDATE, TRTIME, @p0, {columns} FROM TRPENDING WHERE CARDNO = @p1",
            cardNo, card.CardNo).ExecuteNonQuery();
        // The delete runs after the copy in the same transaction, so a failure before Commit
        // leaves both TR and TRPENDING as they were.
        Command(connection, transaction, "DELETE FROM TRPENDING WHERE CARDNO = @p0", card.CardNo).ExecuteNonQuery();
        transaction.Commit();
        return $"Moved {moved} punch(es) of card {card.CardNo} to {employee.Label}." + (saveCard ? $" Card {card.CardNo} is now {employee.Label}'s card." : "");
    }

    /// <summary>Each card number becomes an employee with it as both EMPID and CARDNO; ones already there are left alone.</summary>
    public static EmployeeCreation Create(HrSettings settings, IEnumerable<(string CardNo, string Name)> people, string department, string workHour)
    {
        // There is no transaction here, so each employee that is inserted stays even if a later
        // one fails.
        using var connection = Open(settings);
        var created = 0;
        var existing = new List<string>();
        var failed = new List<(string, string)>();
        foreach (var (cardNo, name) in people)
        {
            try
            {
                // A card counts as existing when it matches either an EMPID or a CARDNO.
                // Convert.ToInt64 accepts whatever integer type the provider returns for COUNT.
                var there = Convert.ToInt64(Command(connection, null, "SELECT COUNT(*) FROM EMPLOYEE WHERE EMPID = @p0 OR CARDNO = @p1", cardNo, cardNo).ExecuteScalar());
                if (there > 0) { existing.Add(cardNo); continue; }
                Command(connection, null, "INSERT INTO EMPLOYEE (EMPID, EMPNAME, CARDNO, DEPARTMENT, WORKHOUR) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    cardNo, name, cardNo, department, workHour).ExecuteNonQuery();
                created++;
            }
            catch (DbException ex)
            {
                // A database error is recorded for that card only, and the loop goes on with the
                // remaining people.
                failed.Add((cardNo, ex.Message));
            }
        }
        return new EmployeeCreation(created, existing, failed);
    }

    private static string Text(DbDataReader reader, int column) => reader.IsDBNull(column) ? "" : Convert.ToString(reader.GetValue(column))!.Trim();
}
