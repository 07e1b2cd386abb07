using System.Data.Common;
using Belsania.Core.Hr;

namespace Belsania.Data.Hr;

/// <summary>
/// Writes attendance rows into the HR database: a punch of an employee's card goes to <c>TR</c>;
/// any other goes to <c>TRPENDING</c> when the settings stage them there, else to <c>TR</c> too.
/// </summary>
public sealed class TrWriter : IDisposable
{
    private const string Columns = "TRDATE, TRTIME, CARDNO, STATUS, UNITNO, READERNO, CONTNAME, DRNAME, TRANSCODE, TRANSDESC, BUSNO, JOB, TEMPERATURE, DEVICEID, IMPORTFROM";

    private static readonly DateTime TimeOnlyDay = new(1900, 1, 1);

    private readonly HrSettings _settings;
    private readonly DbConnection _connection;
    private readonly HashSet<string> _employeeCards;

    private TrWriter(HrSettings settings, DbConnection connection)
    {
        _settings = settings;
        _connection = connection;
        _employeeCards = HrDatabase.Texts(connection, "SELECT CARDNO FROM EMPLOYEE").Where(c => c.Length > 0).ToHashSet();
    }

    /// <summary>
    /// Throws the provider's DbException when the database cannot be reached, and an
    /// HrDatabaseException when this machine has no provider for it.
    /// </summary>
    public static TrWriter Open(HrSettings settings) => new(settings, HrDatabase.Open(settings));

    /// <summary>Opens the database and counts TR, for the settings page.</summary>
    public static string Test(HrSettings settings)
    {
        using var connection = HrDatabase.Open(settings);
        try
        {
            var rows = Convert.ToInt64(HrDatabase.Command(connection, null, "SELECT COUNT(*) FROM TR").ExecuteScalar());
            return $"Connected. The TR table holds {rows} row(s).";
        }
        catch (DbException ex)
        {
            throw new HrDatabaseException($"Connected, but this is not an HR database: {ex.Message}", ex);
        }
    }

    public HrStatus Write(TrRecord record)
    {
        var toPending = _settings.UsePendingTable && !_employeeCards.Contains(record.CardNo.Trim());
        var (date, time) = _settings.Layout == TrTableLayout.Single
            ? ((DateTime?)null, record.Time)
            : (record.Date.Date, _settings.TimeIncludesDate ? record.Time : TimeOnlyDay + record.Time.TimeOfDay);
        HrDatabase.Command(_connection, null,
            $"INSERT INTO {(toPending ? "TRPENDING" : "TR")} ({Columns}) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
            date, time, record.CardNo, record.Status, record.UnitNo, record.ReaderNo, record.ContName, record.DrName, record.TransCode,
            record.TransDesc, record.BusNo, record.Job, record.Temperature, record.DeviceId, record.ImportFrom).ExecuteNonQuery();
        return toPending ? HrStatus.SavedToPending : HrStatus.SavedToTr;
    }

    public void Dispose() => _connection.Dispose();
}
