using System.Globalization;
using Belsania.Core.Hr;

namespace Belsania.Core.Attendance;

/// <summary>
/// One kind of USB attendance file. Different fingerprint-machine makes write
/// different layouts, so this says where each value sits, by column number
/// (1 = first column).
/// </summary>
public sealed class UsbLogFormat
{
    public string Name { get; set; } = "";

    /// <summary>TAB or a single character.</summary>
    public string Delimiter { get; set; } = "TAB";

    /// <summary>Line number (1 = first line) of the first data line; earlier lines are skipped.</summary>
    public int FirstDataLine { get; set; } = 2;

    public int DateTimeColumn { get; set; } = 6;
    public int EnrollIdColumn { get; set; } = 2;
    public int VerifyModeColumn { get; set; } = 5;
    public int DeviceNoColumn { get; set; } = 4;

    /// <summary>Character the card number is padded with.</summary>
    public string EnrollIdPadChar { get; set; } = "0";

    /// <summary>Exact .NET format, or empty for the built-in year-first formats.</summary>
    public string DateFormat { get; set; } = "";

    /// <summary>Width the card number is padded to, if any.</summary>
    public int? EnrollIdLength { get; set; }

    /// <summary>
    /// An empty or whitespace-only Delimiter yields a tab; "&lt;TAB&gt;" and "tab" also count.
    /// Otherwise only the first character inside any spaces and angle brackets is used, so ";;"
    /// splits on ';' and "&lt;,&gt;" on ','.
    /// </summary>
    public char DelimiterChar =>
        Delimiter.Trim().Trim('<', '>').Equals("TAB", StringComparison.OrdinalIgnoreCase)
        || Delimiter.Trim().Trim('<', '>').Length == 0
            ? '\t'
            : Delimiter.Trim().Trim('<', '>')[0];

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Problems with the format itself, shown where it is configured rather
    /// than discovered mid-read.
    /// </summary>
    public IReadOnlyList<string> Validate()
    {
        List<string> problems = [];
        if (string.IsNullOrWhiteSpace(Name))
        {
            problems.Add("Name is required.");
        }

        if (FirstDataLine < 1)
        {
            problems.Add("First data line must be 1 or more.");
        }

        if (DateTimeColumn < 1 || EnrollIdColumn < 1 || VerifyModeColumn < 1 || DeviceNoColumn < 1)
        {
            problems.Add("Column numbers start at 1.");
        }

        // Mirrors DelimiterChar: a longer value would otherwise be silently cut to its first
        // character.
        if (
            Delimiter.Trim().Trim('<', '>').Length > 1
            && !Delimiter.Trim().Trim('<', '>').Equals("TAB", StringComparison.OrdinalIgnoreCase)
        )
        {
            problems.Add("Delimiter must be TAB or a single character.");
        }

        return problems;
    }
}

public sealed class UsbLogParseResult
{
    public List<AttendanceLog> Logs { get; } = [];

    public List<UsbLogIssue> Issues { get; } = [];
}

/// <summary>
/// Reads attendance lines under a <see cref="UsbLogFormat"/>. Lines that
/// cannot be read become issues rather than exceptions.
/// </summary>
public static class UsbLogParser
{
    public static UsbLogParseResult Parse(
        IEnumerable<string> lines,
        UsbLogFormat format,
        string inOutLabel
    )
    {
        UsbLogParseResult result = new();
        int number = 0;
        // Widest column any field reads; a line shorter than this is reported instead of indexing
        // past the end. With the defaults, need is 6.
        int need = Math.Max(
            format.DateTimeColumn,
            Math.Max(
                format.EnrollIdColumn,
                Math.Max(format.VerifyModeColumn, format.DeviceNoColumn)
            )
        );
        foreach (string line in lines)
        {
            // Counted before the skip checks, so issue line numbers match the file's own line
            // numbers, blanks and header included.
            number++;
            // Blank lines after the header are skipped silently, not reported.
            if (number < format.FirstDataLine || string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            string[] columns = line.Split(format.DelimiterChar);

            // Trim: fixed-width formats pad every value.
            string Column(int position) => columns[position - 1].Trim();
            if (columns.Length < need)
            {
                result.Issues.Add(new UsbLogIssue(number, $"Has {columns.Length} columns; this format needs {need}."));
                continue;
            }

            if (!TryParseTime(Column(format.DateTimeColumn), format.DateFormat, out DateTime timestamp))
            {
                result.Issues.Add(new UsbLogIssue(number, "Date/time '" + Column(format.DateTimeColumn) + "' not recognised."));
                continue;
            }

            string enrollId = NormaliseId(Column(format.EnrollIdColumn));
            if (enrollId.Length == 0)
            {
                result.Issues.Add(new UsbLogIssue(number, "No enroll ID."));
                continue;
            }

            string deviceNoText = Column(format.DeviceNoColumn);
            // An empty device column is accepted and recorded as device 0.
            int sourceDevice = 0;
            if (deviceNoText.Length > 0 && !int.TryParse(deviceNoText, NumberStyles.Integer, CultureInfo.InvariantCulture, out sourceDevice))
            {
                result.Issues.Add(new UsbLogIssue(number, "Device number '" + deviceNoText + "' is not a number."));
                continue;
            }

            // Verify mode never rejects a line; unreadable text becomes 0.
            _ = int.TryParse(Column(format.VerifyModeColumn), NumberStyles.Integer, CultureInfo.InvariantCulture, out int verify);
            result.Logs.Add(
                new AttendanceLog
                {
                    Source = LogSource.UsbFile,
                    EnrollId = enrollId,
                    CardNo = TrMapping.PadEnrollId(
                        enrollId,
                        format.EnrollIdLength,
                        format.EnrollIdPadChar
                    ),
                    Timestamp = timestamp,
                    VerifyMode = verify,
                    SourceDeviceNo = sourceDevice,
                    SourceName = format.Name,
                    InOutLabel = inOutLabel,
                }
            );
        }

        return result;
    }

    /// <summary>
    /// Year-first formats. An explicit format wins when one is given.
    /// </summary>
    public static bool TryParseTime(string text, string exactFormat, out DateTime value)
    {
        text = text.Trim();
        // An explicit format skips the built-in list entirely, so a mismatch fails rather than
        // falling back.
        if (exactFormat.Trim().Length > 0)
        {
            return DateTime.TryParseExact(
                text,
                exactFormat.Trim(),
                CultureInfo.InvariantCulture,
                DateTimeStyles.AllowWhiteSpaces,
                out value
            );
        }

        // Runs of spaces between date and time collapse to one.
        text = string.Join(' ', text.Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // Only year-first patterns are tried, so day-first or month-first text is always reported
        // as unrecognised rather than guessed.
        return DateTime.TryParseExact(
            text,
            YearFirstFormats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out value
        );
    }

    // Digits-only IDs lose their leading zeros; anything else is kept as written.
    private static string NormaliseId(string text)
    {
        // NumberStyles.None rejects signs and spaces, so "-5" or "1 2" stay as written. Over
        // long.MaxValue the text is also kept, zeros included.
        return long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out long value)
            ? value.ToString(CultureInfo.InvariantCulture)
            : text;
    }

    /// <summary>
    /// Both "yyyy/MM/dd" and "yyyy/M/d" are listed because exact parsing with MM needs two digits.
    /// </summary>
    private static readonly string[] YearFirstFormats =
    [
        "yyyy/MM/dd HH:mm:ss", "yyyy/M/d H:mm:ss", "yyyy/MM/dd HH:mm", "yyyy/M/d H:mm",
        "yyyy-MM-dd HH:mm:ss", "yyyy-M-d H:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-M-d H:mm",
        "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm",
        "yyyyMMddHHmmss", "yyyyMMdd HHmmss",
    ];
}
