/*
 * Checks how a stored attendance log becomes a row for the HR database's TR table for device, USB
 * and cloud logs, when no row is made at all, and how enroll ids are padded to a card number.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Hr;

namespace Belsania.Tests.Core;

public class TrMappingTests
{
    private static readonly DateTime At = new(2026, 3, 1, 8, 15, 42);

    [Fact]
    public void A_device_log_takes_the_device_settings()
    {
        var device = new DeviceConfig { Name = "Gate", Model = "F24", Host = "10.0.0.5", MachineNumber = 3, EnrollIdLength = 5, InOutLabel = "IN" };
        var log = new AttendanceLog { EnrollId = " 42 ", Timestamp = At, VerifyMode = 1, InOutModeRaw = 0, Temperature = 36.5m };

        // From returns null when no row can be made, hence the null-forgiving operator.
        var row = TrMapping.From(log, device)!;

        // The card is the trimmed id padded to 5 digits. Status takes the host, UnitNo and
        // DeviceId the machine number, ContName the model and DrName the name; the IN label gives
        // Job "1".
        Assert.Equal(("00042", "10.0.0.5", "3", "F24", "Gate", "IN", "1", "36.5", 3), (row.CardNo, row.Status, row.UnitNo, row.ContName, row.DrName, row.TransDesc, row.Job, row.Temperature, row.DeviceId));
        // Seconds are dropped: 8:15:42 becomes 8:15.
        Assert.Equal(new DateTime(2026, 3, 1, 8, 15, 0), row.Time);
        // BusNo is the verify mode padded with spaces to 10 characters.
        Assert.Equal("1         ", row.BusNo);
        // A USB-connected device leaves Status empty, and model F23 writes temperature "0".
        Assert.Equal("", TrMapping.From(log, new DeviceConfig { Name = "Usb", Model = "F23", Connection = ConnectionType.Usb })!.Status);
        Assert.Equal("0", TrMapping.From(log, new DeviceConfig { Name = "Old", Model = "F23" })!.Temperature);
    }

    [Fact]
    public void A_usb_log_uses_its_card_and_label()
    {
        var log = new AttendanceLog { Source = LogSource.UsbFile, EnrollId = "42", CardNo = "000042", Timestamp = At, SourceDeviceNo = 4, InOutLabel = "out" };

        var row = TrMapping.From(log, null)!;

        // A USB log keeps its card number unpadded and uses its device number for UnitNo and
        // DeviceId. Its "out" label becomes OUT with code LV.
        Assert.Equal(("000042", "4", "LV", "OUT", 4), (row.CardNo, row.UnitNo, row.TransCode, row.TransDesc, row.DeviceId));
        var unknown = TrMapping.From(log with { InOutLabel = "sideways" }, null)!;
        // An unknown label falls back to code AT and description AUTO.
        Assert.Equal(("AT", "AUTO"), (unknown.TransCode, unknown.TransDesc));
    }

    [Fact]
    public void A_cloud_log_names_the_cloud_and_its_device()
    {
        var log = new AttendanceLog { Source = LogSource.Cloud, EnrollId = "7", Timestamp = At, SourceRef = "SN1", SourceName = "Lobby", InOutLabel = "OUT", Temperature = 36.75m };

        var row = TrMapping.From(log, null)!;

        // Status holds the serial, ContName and ImportFrom are CLOUD, and the OUT label gives Job
        // "2".
        Assert.Equal(("7", "SN1", "CLOUD", "Lobby", "OUT", "2", "36.75", "CLOUD"), (row.CardNo, row.Status, row.ContName, row.DrName, row.TransDesc, row.Job, row.Temperature, row.ImportFrom));
        var unlabelled = TrMapping.From(log with { InOutLabel = null }, null)!;
        // A cloud log with no label counts as IN with Job "1".
        Assert.Equal(("IN", "1", "CLOUD"), (unlabelled.TransDesc, unlabelled.Job, unlabelled.ImportFrom));
    }

    [Fact]
    public void Logs_without_a_card_or_a_device_give_no_row()
    {
        // No row is made for a device log without its device, for a blank enroll id, or for a USB
        // log with neither id nor card.
        Assert.Null(TrMapping.From(new AttendanceLog { EnrollId = "5", Timestamp = At }, null));
        Assert.Null(TrMapping.From(new AttendanceLog { EnrollId = "  ", Timestamp = At }, new DeviceConfig { Name = "A" }));
        Assert.Null(TrMapping.From(new AttendanceLog { Source = LogSource.UsbFile, EnrollId = " ", Timestamp = At }, null));
    }

    /// <summary>
    /// Padding only lengthens: "42" to 5 gives "00042", a longer id is left as it is, and a null
    /// length or an empty pad string leaves "42" unchanged.
    /// </summary>
    [Theory]
    [InlineData("42", 5, "0", "00042")]
    [InlineData("123456", 5, "0", "123456")]
    [InlineData("42", null, "0", "42")]
    [InlineData("42", 4, "", "42")]
    public void Padding_fills_to_the_length_and_leaves_longer_ids(string id, int? length, string pad, string expected) =>
        Assert.Equal(expected, TrMapping.PadEnrollId(id, length, pad));
}
