/*
 * Checks how a stored attendance log becomes an HR web punch: the device id and name for each
 * source, and which logs are skipped and why. It also covers the in/out direction, temperature
 * filtering, and a punch id that repeats for the same log.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Hr;

namespace Belsania.Tests.Core;

public class HrWebMappingTests
{
    /// <summary>
    /// The spaces around the name are trimmed by the mapping. The lowercase "out" label overrides
    /// the log's own direction for device logs.
    /// </summary>
    private static readonly DeviceConfig Gate = new() { Name = " Gate ", Model = "F24", InOutLabel = "out" };
    /// <summary>
    /// No Source is set, so this log is treated as a device log and needs Gate to be mapped.
    /// </summary>
    private static readonly AttendanceLog Log = new() { EnrollId = "42", Timestamp = new DateTime(2026, 3, 1, 8, 0, 0), VerifyMode = 1, InOutLabel = "IN" };

    [Fact]
    public void Each_source_names_its_device()
    {
        var device = HrWebMapping.From(Log, Gate, " Ali ").Punch!;
        var usb = HrWebMapping.From(Log with { Source = LogSource.UsbFile, SourceDeviceNo = 3 }, null, null).Punch!;
        var cloud = HrWebMapping.From(Log with { Source = LogSource.Cloud, SourceRef = "SN1", SourceName = " " }, null, null).Punch!;

        // A device log uses the trimmed device name as its id, the name with the model in brackets
        // as its display name, the enroll id parsed to 42, and verify mode 1 named Fingerprint.
        Assert.Equal(("Gate", "Gate (F24)", 42, "Ali", "Fingerprint"), (device.DeviceId, device.DeviceName, device.UserId, device.UserName, device.VerifyModeText));
        Assert.Equal(("USB-3", "USB file, device 3"), (usb.DeviceId, usb.DeviceName));
        // A blank source name falls back to CLOUD- plus the serial, and a cloud log gets no verify
        // mode text.
        Assert.Equal(("CLOUD-SN1", "CLOUD-SN1", null), (cloud.DeviceId, cloud.DeviceName, cloud.VerifyModeText));
        // A USB log with no device number gives "USB--1", so the missing number shows as -1.
        Assert.Equal("USB--1", HrWebMapping.From(Log with { Source = LogSource.UsbFile }, null, null).Punch!.DeviceId);
    }

    /// <summary>
    /// A blank enroll id and a negative number are both skipped, each with a reason instead of a
    /// punch.
    /// </summary>
    [Theory]
    [InlineData(" ", "No enroll ID")]
    [InlineData("-5", "not a number")]
    public void Ids_hr_web_cannot_match_are_skipped(string enrollId, string reason)
    {
        var result = HrWebMapping.From(Log with { EnrollId = enrollId }, Gate, null);
        Assert.Null(result.Punch);
        Assert.Contains(reason, result.SkipReason);
    }

    /// <summary>
    /// A device log whose device is passed as null is skipped.
    /// </summary>
    [Fact]
    public void A_device_log_without_its_device_is_skipped() =>
        Assert.Contains("no longer set up", HrWebMapping.From(Log, null, null).SkipReason);

    [Fact]
    public void Direction_comes_from_the_device_for_device_logs_and_from_the_log_otherwise()
    {
        // The device's lowercase "out" wins over the log's IN and prints as "Out".
        Assert.Equal((HrWebMapping.Out, "Out"), (HrWebMapping.From(Log, Gate, null).Punch!.InOut, HrWebMapping.From(Log, Gate, null).Punch!.InOutText));
        // A USB log takes its own IN label even when a device is passed. A cloud log labelled AUTO
        // gives Unknown, and so does a device log with no device.
        Assert.Equal(HrWebMapping.In, HrWebMapping.InOutCode(Log with { Source = LogSource.UsbFile }, Gate));
        Assert.Equal(HrWebMapping.Unknown, HrWebMapping.InOutCode(Log with { Source = LogSource.Cloud, InOutLabel = "AUTO" }, null));
        Assert.Equal(HrWebMapping.Unknown, HrWebMapping.InOutCode(Log, null));
    }

    [Fact]
    public void Temperatures_count_only_in_range_and_from_models_that_report_them()
    {
        // 36.456 is rounded to 36.46. Model F23 reports no temperature, 0 and 1000 fall outside
        // the accepted range, and a USB log keeps its reading without any device.
        Assert.Equal(36.46m, HrWebMapping.From(Log with { Temperature = 36.456m }, Gate, null).Punch!.Temperature);
        Assert.Null(HrWebMapping.From(Log with { Temperature = 36.4m }, new DeviceConfig { Name = "Old", Model = "F23" }, null).Punch!.Temperature);
        Assert.Null(HrWebMapping.From(Log with { Temperature = 0m }, Gate, null).Punch!.Temperature);
        Assert.Null(HrWebMapping.From(Log with { Temperature = 1000m }, Gate, null).Punch!.Temperature);
        Assert.Equal(36.4m, HrWebMapping.From(Log with { Source = LogSource.UsbFile, Temperature = 36.4m }, null, null).Punch!.Temperature);
    }

    [Fact]
    public void The_punch_id_is_stable_and_tells_modes_apart()
    {
        var id = HrWebMapping.From(Log, Gate, "Ali").Punch!.Id;

        // The user name does not change the id, but a different raw in/out mode does.
        Assert.Equal(id, HrWebMapping.From(Log, Gate, "Someone else").Punch!.Id);
        Assert.NotEqual(id, HrWebMapping.From(Log with { InOutModeRaw = 1 }, Gate, null).Punch!.Id);
        Assert.True(id > 0);
    }
}
