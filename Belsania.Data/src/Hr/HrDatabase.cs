using System.Data.Common;
using Belsania.Core.Hr;

namespace Belsania.Data.Hr;

/// <summary>
/// Connections to the HR system's own database: SQL Server or an Access file, by
/// <see cref="HrSettings.Engine"/>, through the provider factory registered under that name. The
/// SQL sent is what SQL Server, Access and SQLite all take, with <c>@name</c> parameters added in
/// the order they appear.
/// </summary>
internal static class HrDatabase
{
    public static DbConnection Open(HrSettings settings)
    {
        var provider = settings.Engine == HrEngine.Access ? "System.Data.OleDb" : "Microsoft.Data.SqlClient";
        if (!DbProviderFactories.TryGetFactory(provider, out var factory))
            throw new HrDatabaseException($"This machine has no {provider} provider for the HR database.");
        var builder = factory.CreateConnectionStringBuilder() ?? new DbConnectionStringBuilder();
        if (settings.Engine == HrEngine.Access)
        {
            builder["Provider"] = "Microsoft.ACE.OLEDB.12.0";
            builder["Data Source"] = settings.AccessFile.Trim();
        }
        else
        {
            builder["Data Source"] = settings.Server.Trim();
            builder["Initial Catalog"] = settings.Database.Trim();
            builder["Integrated Security"] = settings.WindowsAuthentication;
            if (!settings.WindowsAuthentication)
            {
                builder["User ID"] = settings.User.Trim();
                builder["Password"] = settings.Password;
            }
            // HR servers on the premises mostly run with the certificate SQL Server made itself.
            builder["TrustServerCertificate"] = true;
        }

        var connection = factory.CreateConnection()!;
        connection.ConnectionString = builder.ConnectionString;
        connection.Open();
        return connection;
    }

    public static DbCommand Command(DbConnection connection, DbTransaction? transaction, string sql, params object?[] values)
    {
        var command = connection.CreateCommand();
        command.CommandText = sql;
        command.Transaction = transaction;
        foreach (var value in values)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@p" + command.Parameters.Count;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
        return command;
    }

    public static List<string> Texts(DbConnection connection, string sql)
    {
        using var reader = Command(connection, null, sql).ExecuteReader();
        var texts = new List<string>();
        while (reader.Read())
            texts.Add(reader.IsDBNull(0) ? "" : Convert.ToString(reader.GetValue(0))!.Trim());
        return texts;
    }
}
