namespace Belsania.Core.Hr;

/// <summary>
/// Where to put the attendance so the HR system can see it — its database directly,
/// not the webhook <see cref="HrWebSettings"/> uses.
///
/// Off by default.
/// </summary>
public sealed class HrSettings
{
    /// <summary>
    /// When off, nothing is written to the HR database, whatever else is set.
    /// </summary>
    public bool Enabled { get; set; } = false;

    /// <summary>SQL Server instance, e.g. <c>localhost\SQLEXPRESS</c> or a server name.</summary>
    public string Server { get; set; } = string.Empty;

    public string Database { get; set; } = string.Empty;

    /// <summary>Leave blank to use <see cref="WindowsAuthentication"/> instead.</summary>
    public string User { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    /// <summary>
    /// Use the signed-in Windows account instead of a SQL username and password.
    /// </summary>
    public bool WindowsAuthentication { get; set; } = false;

    /// <summary>Which HR database is being fed — see <see cref="HrEngine"/>.</summary>
    public HrEngine Engine { get; set; } = HrEngine.SqlServer;

    /// <summary>Which columns the attendance table takes.</summary>
    public TrTableLayout Layout { get; set; }

    /// <summary>
    /// What the punch time column holds — a full point in time, or the time of day only.
    /// </summary>
    public bool TimeIncludesDate { get; set; } = false;

    public bool EzyMode { get; set; } = false;

    /// <summary>
    /// Whether to copy employee info from the device to the HR database.
    /// </summary>
    public bool CopyEmployeeInfo { get; set; } = true;

    /// <summary>
    /// Stage punches in a pending table instead of writing the attendance table directly.
    /// </summary>
    public bool UsePendingTable { get; set; } = true;

    /// <summary>
    /// What is missing or wrong, in a form that can be shown back to whoever set this up.
    /// </summary>
    public IReadOnlyList<string> Validate()
    {
        var problems = new List<string>();

        // Only the SQL Server engine needs server, database and user; every other engine needs
        // only the Access file.
        if (Engine == HrEngine.SqlServer)
        {
            if (string.IsNullOrWhiteSpace(Server)) problems.Add("SQL Server name is required.");
            if (string.IsNullOrWhiteSpace(Database)) problems.Add("Database name is required.");
            // A user is needed only for SQL sign-in; a password may be left blank.
            if (!WindowsAuthentication && string.IsNullOrWhiteSpace(User))
                problems.Add("User is required unless Windows sign-in is used.");
        }
        else if (string.IsNullOrWhiteSpace(AccessFile))
        {
            problems.Add("Access database file is required.");
        }

        // An empty list means the settings are usable; nothing here checks Enabled.
        return problems;
    }

    /// <summary>
    /// The Access database file, required when the engine is not <see cref="HrEngine.SqlServer"/>.
    /// </summary>
    public string AccessFile { get; set; } = string.Empty;
}
