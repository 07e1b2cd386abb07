/*
 * Stores attendance logs in the local SQLite database. Every method opens its own connection
 * through LocalDatabase.Open. Add inserts a batch in one transaction with INSERT OR IGNORE and
 * counts only the rows actually inserted. The read methods share Query, which returns StoredLog
 * rows carrying the row id, the log, and its HR and HR Web statuses. Callers later use that id
 * with SetHrStatus or SetWebStatus to record what happened to the row.
 */
using Belsania.App.Services;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;
using Belsania.Data.Hr;
using Microsoft.Data.Sqlite;
using static Belsania.Data.LocalDatabase;

namespace Belsania.Data;

/// <summary>
/// Every punch downloaded, imported or fetched, once. A log is the same log when its source,
/// enroll id, time, verify mode and raw in/out mode are.
/// </summary>
public sealed class AttendanceLogRepository(AppPaths paths)
{
    /// <summary>
    /// The order here fixes the reader ordinals in Query: 0 is id, 13 is hr_status and 14 is
    /// hr_web_status.
    /// </summary>
    private const string Columns = "id, source, device_id, enroll_id, timestamp, verify_mode, in_out_mode_raw, temperature, " +
        "source_device_no, source_ref, source_name, in_out_label, card_no, hr_status, hr_web_status";

    /// <summary>Returns how many of the logs were new.</summary>
    public int Add(IEnumerable<AttendanceLog> logs)
    {
        using var db = Open(paths);
        using var transaction = db.BeginTransaction();
        // ExecuteNonQuery gives 1 for an inserted row and 0 for an ignored one, so 3 logs of which
        // 1 was already stored return 2.
        var added = 0;
        foreach (var log in logs)
        {
            // INSERT OR IGNORE skips any row that would break a constraint of the table instead of
            // failing the batch. hr_status and hr_web_status are not given, so new rows take the
            // table's defaults.
            added += Command(db, "INSERT OR IGNORE INTO logs (source, source_key, device_id, enroll_id, timestamp, verify_mode, in_out_mode_raw, " +
                "temperature, source_device_no, source_ref, source_name, in_out_label, card_no) VALUES (@source, @key, @device, @enroll, @time, " +
                "@verify, @inout, @temperature, @deviceNo, @ref, @name, @label, @card)",
                ("@source", (int)log.Source), ("@key", log.SourceKey), ("@device", log.DeviceId), ("@enroll", log.EnrollId),
                ("@time", log.Timestamp), ("@verify", log.VerifyMode), ("@inout", log.InOutModeRaw), ("@temperature", log.Temperature),
                ("@deviceNo", log.SourceDeviceNo), ("@ref", log.SourceRef), ("@name", log.SourceName), ("@label", log.InOutLabel),
                ("@card", log.CardNo)).ExecuteNonQuery();
        }
        // Nothing is kept until this commit; an exception earlier disposes the transaction
        // uncommitted, and none of the batch is kept.
        transaction.Commit();
        return added;
    }

    /// <summary>Logs at or after <paramref name="from"/> and before <paramref name="to"/>, oldest first.</summary>
    public IReadOnlyList<StoredLog> Between(DateTime from, DateTime to) =>
        Query("timestamp >= @from AND timestamp < @to", ("@from", from), ("@to", to));

    public HrStatusCounts CountByHrStatus()
    {
        using var db = Open(paths);
        // Each comparison is 1 or 0, so SUM counts the matching rows; COALESCE turns the NULL of
        // an empty table into 0.
        using var reader = Command(db, "SELECT COALESCE(SUM(hr_status = @notSent), 0), COALESCE(SUM(hr_status = @failed), 0) FROM logs",
            ("@notSent", (int)HrStatus.NotSent), ("@failed", (int)HrStatus.Failed)).ExecuteReader();
        // An aggregate query without GROUP BY always yields exactly one row.
        reader.Read();
        return new HrStatusCounts(reader.GetInt32(0), reader.GetInt32(1));
    }

    /// <summary>Logs never sent to the HR database, or that failed there before.</summary>
    public IReadOnlyList<StoredLog> WaitingForHr() =>
        Query("hr_status IN (@notSent, @failed)", ("@notSent", (int)HrStatus.NotSent), ("@failed", (int)HrStatus.Failed));

    public void SetHrStatus(long id, HrStatus status) => Set("hr_status", id, (int)status);

    public int CountWebWaiting(WebScope scope)
    {
        // Count and list share one WHERE clause, so they agree for the same scope.
        var (where, values) = WebWaiting(scope);
        using var db = Open(paths);
        // COUNT(*) comes back as a 64-bit integer, so it is converted to int.
        return Convert.ToInt32(Command(db, $"SELECT COUNT(*) FROM logs WHERE {where}", values).ExecuteScalar());
    }

    /// <summary>Logs of the scope's sources, from its start, not yet taken by HR Web.</summary>
    public IReadOnlyList<StoredLog> WaitingForWeb(WebScope scope)
    {
        var (where, values) = WebWaiting(scope);
        return Query(where, values);
    }

    private static (string Where, (string, object?)[] Values) WebWaiting(WebScope scope)
    {
        // The sources are a handful of enum numbers; each goes in as its own parameter. No
        // source matches nothing.
        var sources = scope.Sources.Select((s, i) => ($"@s{i}", (object?)(int)s)).ToList();
        // Two sources give "source IN (@s0, @s1)"; none gives "source IN (NULL)".
        return ($"hr_web_status IN (@notSent, @failed) AND timestamp >= @from AND source IN ({string.Join(", ", sources.Select(s => s.Item1).DefaultIfEmpty("NULL"))})",
            [("@notSent", (int)HrWebStatus.NotSent), ("@failed", (int)HrWebStatus.Failed), ("@from", scope.From), .. sources]);
    }

    public void SetWebStatus(long id, HrWebStatus status) => Set("hr_web_status", id, (int)status);

    /// <summary>
    /// The column name is put straight into the SQL; the two callers pass fixed names only.
    /// </summary>
    private void Set(string column, long id, int status)
    {
        using var db = Open(paths);
        // An id with no row updates nothing and raises no error.
        Command(db, $"UPDATE logs SET {column} = @status WHERE id = @id", ("@status", status), ("@id", id)).ExecuteNonQuery();
    }

    private IReadOnlyList<StoredLog> Query(string where, params (string, object?)[] values)
    {
        using var db = Open(paths);
        // Ordering by id as well as timestamp keeps logs that share a time in insertion order.
        using var reader = Command(db, $"SELECT {Columns} FROM logs WHERE {where} ORDER BY timestamp, id", values).ExecuteReader();
        var logs = new List<StoredLog>();
        while (reader.Read())
            logs.Add(new StoredLog(reader.GetInt64(0), new AttendanceLog
            {
                Source = (LogSource)reader.GetInt32(1),
                DeviceId = reader.IsDBNull(2) ? null : reader.GetInt64(2),
                EnrollId = reader.GetString(3),
                Timestamp = reader.GetDateTime(4),
                VerifyMode = reader.GetInt32(5),
                InOutModeRaw = reader.GetInt32(6),
                Temperature = reader.IsDBNull(7) ? null : reader.GetDecimal(7),
                SourceDeviceNo = reader.IsDBNull(8) ? null : reader.GetInt32(8),
                SourceRef = Text(reader, 9),
                SourceName = Text(reader, 10),
                InOutLabel = Text(reader, 11),
                CardNo = Text(reader, 12),
            }, (HrStatus)reader.GetInt32(13), (HrWebStatus)reader.GetInt32(14)));
        return logs;
    }

    /// <summary>
    /// Nullable text columns come back as null instead of throwing.
    /// </summary>
    private static string? Text(SqliteDataReader reader, int column) => reader.IsDBNull(column) ? null : reader.GetString(column);
}
