/*
 * Checks UsbLogParser.Parse on raw text lines. Each test passes the lines, a UsbLogFormat and an
 * in/out label, then inspects the Logs and Issues it returns. Together the tests pin down these
 * behaviours: how the enroll ID is trimmed and padded, the fallback device number, skipping of the
 * header and blank lines, the message for each bad line, and how an explicit DateFormat narrows
 * the dates that are accepted.
 */
using Belsania.Core.Attendance;

namespace Belsania.Tests.Core;

public class UsbLogParserTests
{
    /// <summary>
    /// Only the name and an EnrollIdLength of 6 are set, so every other setting is a UsbLogFormat
    /// default. The tests show that these defaults skip the first line as a header and split
    /// columns on tabs.
    /// </summary>
    private static readonly UsbLogFormat Format = new() { Name = "USB", EnrollIdLength = 6 };

    [Fact]
    public void A_good_file_gives_logs_with_padded_cards_and_the_label()
    {
        // The third line is blank and must give neither a log nor an issue. The fourth line writes
        // its date with dashes and no seconds, so both date styles parse when no DateFormat is
        // set.
        var result = UsbLogParser.Parse(
            ["No\tEnNo\tName\tMNo\tMode\tDateTime", "1\t0042\tAli\t3\t1\t2026/03/01 08:15:30", "", "2\t7\tBo\t\t3\t2026-03-01 17:02"],
            Format, "IN");

        Assert.Empty(result.Issues);
        var first = result.Logs[0];
        // "0042" is stored as EnrollId "42" with its leading zeros dropped, and CardNo pads it
        // back to six digits as "000042". The MNo value 3 also forms the SourceKey "usb:3".
        Assert.Equal(("42", "000042", 3, 1, new DateTime(2026, 3, 1, 8, 15, 30), "IN", "usb:3"),
            (first.EnrollId, first.CardNo, first.SourceDeviceNo, first.VerifyMode, first.Timestamp, first.InOutLabel, first.SourceKey));
        // An empty MNo column gives device number 0 rather than an issue.
        Assert.Equal(0, result.Logs[1].SourceDeviceNo);
    }

    [Fact]
    public void Each_bad_line_is_reported_with_its_line_number_in_the_file()
    {
        var result = UsbLogParser.Parse(
            ["header", "1\t5\tx\t1", "", "1\t5\tx\t1\t1\t01/03/2026 08:00", "1\t \tx\t1\t1\t2026/03/01 08:00", "1\t5\tx\tA\t1\t2026/03/01 08:00"],
            Format, "IN");

        Assert.Empty(result.Logs);
        // Issue lines count from 1 and include the header, so they match positions in the file.
        Assert.Equal([2, 4, 5, 6], result.Issues.Select(i => i.Line));
        Assert.Contains("needs 6", result.Issues[0].Message);
        Assert.Contains("not recognised", result.Issues[1].Message);
        Assert.Contains("No enroll ID", result.Issues[2].Message);
        Assert.Contains("not a number", result.Issues[3].Message);
    }

    [Fact]
    public void An_explicit_date_format_replaces_the_year_first_formats()
    {
        // FirstDataLine = 1 means no header line is skipped, and the comma replaces the default
        // tab delimiter.
        var format = new UsbLogFormat { Name = "DMY", DateFormat = "dd/MM/yyyy HH:mm", Delimiter = ",", FirstDataLine = 1 };

        // The same punch is written day-first and then year-first, and only the day-first form
        // matches the explicit format.
        var result = UsbLogParser.Parse(["1,9,x,1,1,01/03/2026 08:00", "1,9,x,1,1,2026/03/01 08:00"], format, "OUT");

        Assert.Equal(new DateTime(2026, 3, 1, 8, 0, 0), Assert.Single(result.Logs).Timestamp);
        // The year-first line is the second line of the file and becomes the only issue.
        Assert.Equal(2, Assert.Single(result.Issues).Line);
    }
}
