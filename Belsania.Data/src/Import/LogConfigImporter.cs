/*
 * Turns an old LogConfig.ini into USB log formats, one UsbLogFormat per section in file order,
 * named after the section. Text keys are copied first. Then every numeric key in Numbers is
 * checked before any is set, so a section with a bad number is skipped whole, with one sentence
 * naming each bad key. A section that parses is kept only if its own Validate finds no problems;
 * otherwise those problems become its skip sentence.
 */
using System.Globalization;
using Belsania.Core.Attendance;

namespace Belsania.Data.Import;

/// <summary>The formats read from a <c>LogConfig.ini</c>, and a sentence for each section left out.</summary>
public sealed record LogConfigImport(IReadOnlyList<UsbLogFormat> Formats, IReadOnlyList<string> Skipped);

/// <summary>The old app's <c>LogConfig.ini</c>: a section a USB log format, named after the section.</summary>
public static class LogConfigImporter
{
    /// <summary>
    /// Each numeric INI key with the setter it feeds. The same table drives both the check and the
    /// assignment, and its order is the order in which bad keys are named.
    /// </summary>
    private static readonly (string Key, Action<UsbLogFormat, int> Set)[] Numbers =
    [
        ("FirstLine", (f, n) => f.FirstDataLine = n),
        ("DateTimeCol", (f, n) => f.DateTimeColumn = n),
        ("EnrollIdCol", (f, n) => f.EnrollIdColumn = n),
        ("VerifyModeCol", (f, n) => f.VerifyModeColumn = n),
        ("DeviceNoCol", (f, n) => f.DeviceNoColumn = n),
        ("Length", (f, n) => f.EnrollIdLength = n),
    ];

    public static LogConfigImport Import(string path)
    {
        var formats = new List<UsbLogFormat>();
        var skipped = new List<string>();
        foreach (var (name, values) in IniFile.Parse(File.ReadAllLines(path)).Sections)
        {
            var format = new UsbLogFormat { Name = name };
            if (values.TryGetValue("Delimiter", out var delimiter) && delimiter.Length > 0) format.Delimiter = delimiter;
            if (values.TryGetValue("PadChar", out var pad) && pad.Length > 0) format.EnrollIdPadChar = pad;
            // Unlike Delimiter and PadChar, an empty DateFormat is still copied.
            if (values.TryGetValue("DateFormat", out var dateFormat)) format.DateFormat = dateFormat;

            // An empty value counts as absent and leaves the format's default. Example:
            // FirstLine=abc and Length=x in section Gate give "Gate: FirstLine, Length is not a
            // number."
            var bad = Numbers.Where(n => values.TryGetValue(n.Key, out var v) && v.Length > 0
                && !int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)).Select(n => n.Key).ToList();
            if (bad.Count > 0)
            {
                skipped.Add($"{name}: {string.Join(", ", bad)} is not a number.");
                continue;
            }
            foreach (var (key, set) in Numbers)
                if (values.TryGetValue(key, out var v) && v.Length > 0) set(format, int.Parse(v, CultureInfo.InvariantCulture));

            var problems = format.Validate();
            if (problems.Count > 0)
                skipped.Add($"{name}: {string.Join(" ", problems)}");
            else
                formats.Add(format);
        }
        return new LogConfigImport(formats, skipped);
    }
}
