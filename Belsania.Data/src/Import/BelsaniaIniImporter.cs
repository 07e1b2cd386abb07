using Belsania.Core.Attendance;
using Belsania.Core.Hr;

namespace Belsania.Data.Import;

/// <summary>The HR database and cloud sections of the old app's <c>Belsania.ini</c>.</summary>
public static class BelsaniaIniImporter
{
    /// <summary><c>[DATABASE-DEFAULT]</c>; an Access file named there means the Access engine. Null without the section.</summary>
    public static HrSettings? Parse(IEnumerable<string> lines)
    {
        if (IniFile.Parse(lines).Section("DATABASE-DEFAULT") is not { } values) return null;
        string Text(string key) => values.TryGetValue(key, out var v) ? v : "";
        var accessFile = Text("AccessFile");
        return new HrSettings
        {
            Server = Text("Server"),
            Database = Text("Database"),
            User = Text("User"),
            Password = Text("Password"),
            WindowsAuthentication = Text("WindowsAuth") == "1",
            AccessFile = accessFile,
            Engine = accessFile.Length > 0 ? HrEngine.Access : HrEngine.SqlServer,
        };
    }

    /// <summary><c>[CLOUD-API]</c>, switched on because the old app used it. Null without the section.</summary>
    public static CloudSettings? ParseCloud(IEnumerable<string> lines)
    {
        if (IniFile.Parse(lines).Section("CLOUD-API") is not { } values) return null;
        var cloud = new CloudSettings { Enabled = true };
        if (values.TryGetValue("URL", out var url) && url.Length > 0) cloud.BaseUrl = url;
        if (values.TryGetValue("APIKey", out var key)) cloud.ApiKey = key;
        return cloud;
    }
}
