using System.Data.Common;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Data.Sqlite;

namespace Belsania.StandIns;

/// <summary>
/// Stand-in for the HR database servers (SQL Server, and Access through OLE DB), which these
/// machines cannot have: a provider factory over SQLite, registered under both provider names.
/// A SQL Server connection string maps to the file <c>{Data Source}/{Initial Catalog}.db</c>, an
/// Access one to the file its Data Source names. A new file gets the HR tables of
/// <c>stubs/hr-schema.sql</c>.
/// </summary>
public sealed class HrStandIn : DbProviderFactory
{
    public static readonly HrStandIn Instance = new();

    public static void Register()
    {
        DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", Instance);
        DbProviderFactories.RegisterFactory("System.Data.OleDb", Instance);
    }

    public override DbConnection CreateConnection() => new HrConnection();
    public override DbCommand CreateCommand() => new SqliteCommand();
    public override DbParameter CreateParameter() => new SqliteParameter();
    public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new();

    private sealed class HrConnection : SqliteConnection
    {
        private string _file = "";

        [AllowNull]
        public override string ConnectionString
        {
            get => base.ConnectionString;
            set
            {
                var given = new DbConnectionStringBuilder { ConnectionString = value ?? "" };
                var source = given.TryGetValue("Data Source", out var s) ? (string)s : "";
                _file = given.TryGetValue("Initial Catalog", out var catalog) ? Path.Combine(source, catalog + ".db") : source;
                base.ConnectionString = new SqliteConnectionStringBuilder { DataSource = _file }.ToString();
            }
        }

        public override void Open()
        {
            var isNew = !File.Exists(_file);
            base.Open();
            if (!isNew) return;
            using var schema = typeof(HrStandIn).Assembly.GetManifestResourceStream("hr-schema.sql")!;
            using var command = CreateCommand();
            command.CommandText = new StreamReader(schema).ReadToEnd();
            command.ExecuteNonQuery();
        }
    }
}
