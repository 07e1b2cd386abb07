namespace Belsania.Data.Import;

/// <summary>
/// The old app's INI files: <c>[section]</c> headers and <c>key=value</c> lines, names in any
/// case, <c>;</c> starting a comment line. Sections keep their file order.
/// </summary>
internal sealed class IniFile
{
    public List<(string Name, Dictionary<string, string> Values)> Sections { get; } = [];

    public static IniFile Parse(IEnumerable<string> lines)
    {
        var ini = new IniFile();
        Dictionary<string, string>? current = null;
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith(';')) continue;
            if (line.StartsWith('[') && line.EndsWith(']'))
            {
                current = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                ini.Sections.Add((line[1..^1].Trim(), current));
                continue;
            }
            var equals = line.IndexOf('=');
            if (current is not null && equals > 0)
                current[line[..equals].Trim()] = line[(equals + 1)..].Trim();
        }
        return ini;
    }

    public Dictionary<string, string>? Section(string name) =>
        Sections.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).Values;
}
