/*
 * Opens the app's SQLite file and makes sure its tables exist. Open creates the data folder,
 * resolves the file to a full path and runs the whole schema once per path per process. It
 * remembers the paths already done in a static set under a lock, so later opens skip the schema.
 * Command builds the parameterized commands the repositories use. Json holds the serializer
 * options the settings store reads and writes with.
 */
using Belsania.App.Services;
using Microsoft.Data.Sqlite;

namespace Belsania.Data;

/// <summary>
/// The app's own SQLite file, <c>belsania.db</c> in the data folder. The schema lives here only
/// and is created the first time the file is opened in this process.
/// </summary>
internal static class LocalDatabase
{
    /// <summary>
    /// Full paths of the files whose schema has already run in this process. The set is shared by
    /// every caller and only touched inside the lock.
    /// </summary>
    private static readonly HashSet<string> Ready = [];

    /// <summary>Settings classes are stored by what they hold, not by what they work out.</summary>
    public static readonly System.Text.Json.JsonSerializerOptions Json = new() { IgnoreReadOnlyProperties = true, WriteIndented = true };

    /// <summary>
    /// Every statement uses IF NOT EXISTS, so running it on a file made in an earlier process
    /// changes nothing. The UNIQUE constraint on logs lets a punch with the same source key, enroll
    /// id, timestamp, verify mode and raw in/out mode be stored only once.
    /// </summary>
    private const string Schema = """
        CREATE TABLE IF NOT EXISTS devices (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            name TEXT NOT NULL,
            config TEXT NOT NULL);
        CREATE TABLE IF NOT EXISTS logs (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            source INTEGER NOT NULL,
            source_key TEXT NOT NULL,
            device_id INTEGER,
            enroll_id TEXT NOT NULL,
            timestamp TEXT NOT NULL,
            verify_mode INTEGER NOT NULL,
            in_out_mode_raw INTEGER NOT NULL,
            temperature TEXT,
            source_device_no INTEGER,
            source_ref TEXT,
            source_name TEXT,
            in_out_label TEXT,
            card_no TEXT,
            hr_status INTEGER NOT NULL DEFAULT 0,
            hr_web_status INTEGER NOT NULL DEFAULT 0,
            UNIQUE (source_key, enroll_id, timestamp, verify_mode, in_out_mode_raw));
        CREATE INDEX IF NOT EXISTS logs_timestamp ON logs (timestamp);
        CREATE TABLE IF NOT EXISTS jobs (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            name TEXT NOT NULL,
            kind TEXT NOT NULL,
            started TEXT NOT NULL,
            finished TEXT,
            result INTEGER NOT NULL DEFAULT 0,
            summary TEXT NOT NULL DEFAULT '');
        CREATE TABLE IF NOT EXISTS job_lines (
            id INTEGER PRIMARY KEY AUTOINCREMENT,
            job_id INTEGER NOT NULL REFERENCES jobs (id),
            at TEXT NOT NULL,
            text TEXT NOT NULL,
            is_error INTEGER NOT NULL);
        CREATE TABLE IF NOT EXISTS users (
            enroll_id TEXT PRIMARY KEY,
            name TEXT NOT NULL,
            role INTEGER NOT NULL);
        CREATE TABLE IF NOT EXISTS credentials (
            enroll_id TEXT NOT NULL REFERENCES users (enroll_id),
            kind INTEGER NOT NULL,
            idx INTEGER NOT NULL,
            password INTEGER NOT NULL,
            source_family INTEGER,
            data BLOB NOT NULL);
        CREATE TABLE IF NOT EXISTS holdings (
            device_id INTEGER NOT NULL,
            enroll_id TEXT NOT NULL,
            kind INTEGER NOT NULL,
            idx INTEGER NOT NULL,
            role INTEGER NOT NULL,
            enabled INTEGER NOT NULL);
        """;

    public static SqliteConnection Open(AppPaths paths)
    {
        Directory.CreateDirectory(paths.DataDirectory);
        // The full path is the key in Ready, so two spellings of the same folder share one entry.
        var file = Path.GetFullPath(Path.Combine(paths.DataDirectory, "belsania.db"));
        var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
        connection.Open();
        // Under the lock, so no caller reads the file before its tables exist.
        lock (Ready)
        {
            if (!Ready.Contains(file))
            {
                // All the CREATE statements go in one command text, and Microsoft.Data.Sqlite runs
                // each statement in it.
                Command(connection, Schema).ExecuteNonQuery();
                Ready.Add(file);
            }
        }
        return connection;
    }

    /// <summary>A command whose values go in as parameters, named as in the SQL.</summary>
    public static SqliteCommand Command(SqliteConnection connection, string sql, params (string Name, object? Value)[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        foreach (var (name, value) in values)
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return command;
    }
}
