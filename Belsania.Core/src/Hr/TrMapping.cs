using System.Globalization;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;

namespace Belsania.Core.Hr;

/// <summary>
/// Turns any attendance event into a Belsania <c>TR</c> row.
/// </summary>
public static class TrMapping
{
    /// <summary>
    /// <paramref name="device"/> may be null for non-device sources (USB file,
    /// cloud). A device-sourced log without a device yields no row.
    /// </summary>
    public static TrRecord? From(AttendanceLog log, DeviceConfig? device)
    {
        // Only USB and cloud sources are named here; every other source counts as device-sourced
        // and needs a device config, otherwise the log yields no row.
        switch (log.Source)
        {
            case LogSource.UsbFile:
                return FromUsbFile(log);
            case LogSource.Cloud:
                return FromCloud(log);
            default:
                return device is null ? null : FromDevice(log, device);
        }
    }

    private static TrRecord? FromDevice(AttendanceLog log, DeviceConfig device)
    {
        // A blank or whitespace-only enroll id gives no row rather than a row with an empty card
        // number.
        var enroll = log.EnrollId.Trim();
        if (enroll.Length == 0) return null;
        // Padding runs after the trim, so the padded key never carries surrounding spaces; an id
        // longer than the configured length passes through unpadded.
        var card = PadEnrollId(enroll, device.EnrollIdLength, device.EnrollIdPadChar);
        // Null for an unknown model, which makes the temperature column "0".
        var info = DeviceModels.TryGet(device.Model);
        var machine = device.MachineNumber.ToString(CultureInfo.InvariantCulture);

        return new TrRecord
        {
            // The device reports when a mark happened but not <i>for which
            // day</i> on its own; the attendance day boundary (past midnight,
            // an evening shift) lives in shift policy, not here.
            Date = log.Timestamp.Date,
            Time = ToMinute(log.Timestamp),
            CardNo = card,
            Status = device.Connection == ConnectionType.Network ? device.Host : "",
            UnitNo = machine,
            ReaderNo = machine,
            ContName = device.Model,
            DrName = device.Name,
            TransCode = "AT",
            TransDesc = device.InOutLabel,
            BusNo = VerifyText(log),
            // The mode the device reported; an unset mode (0) becomes 1.
            Job = log.InOutModeRaw is 0 ? "1" : log.InOutModeRaw.ToString(CultureInfo.InvariantCulture),
            Temperature = FormatTemperature(log, info),
            DeviceId = device.MachineNumber,
        };
    }

    private static TrRecord? FromUsbFile(AttendanceLog log)
    {
        // The card number wins over the enroll id; a log with neither yields no row.
        var card = (log.CardNo ?? log.EnrollId).Trim();
        if (card.Length == 0) return null;
        // A file without a device number lands on unit and reader "0", matching DeviceId 0 below.
        var unit = (log.SourceDeviceNo ?? 0).ToString(CultureInfo.InvariantCulture);
        // No driver to consult; keep the event readable and the in/out column
        // meaningful. Unknown mode → AUTO (TR's neutral marker).
        var (code, descr) = (log.InOutLabel ?? "AUTO").ToUpperInvariant() switch
        {
            "IN" => ("AT", "IN"),
            "OUT" => ("LV", "OUT"),
            _ => ("AT", "AUTO"),
        };
        // Only OUT maps to LV; IN, AUTO and anything unrecognised record as AT, so a typo in the
        // label never drops the event.
        return new TrRecord
        {
            Date = log.Timestamp.Date,
            Time = ToMinute(log.Timestamp),
            CardNo = card,
            Status = "",
            UnitNo = unit,
            ReaderNo = unit,
            ContName = "",
            DrName = "",
            TransCode = code,
            TransDesc = descr,
            BusNo = VerifyText(log),
            Job = "1",
            Temperature = "0",
            DeviceId = log.SourceDeviceNo ?? 0,
        };
    }

    /// <summary>
    /// A vendor cloud event — keep the source label so the audit trail stays
    /// distinguishable from raw device events. CONTNAME/DRNAME are repurposed
    /// to identify the cloud and its source, since TR has no first-class
    /// "source" field.
    /// </summary>
    private static TrRecord? FromCloud(AttendanceLog log)
    {
        // Same card rule as USB files: card first, then enroll id, and blank gives no row.
        var card = (log.CardNo ?? log.EnrollId).Trim();
        if (card.Length == 0) return null;
        // Any label other than OUT, including null, is treated as IN, so Job is "2" only for OUT.
        var isOut = string.Equals(log.InOutLabel, "OUT", StringComparison.OrdinalIgnoreCase);
        return new TrRecord
        {
            Date = log.Timestamp.Date,
            Time = ToMinute(log.Timestamp),
            CardNo = card,
            Status = log.SourceRef ?? "",
            UnitNo = "1",
            ReaderNo = "1",
            ContName = "CLOUD",
            DrName = log.SourceName ?? "",
            TransCode = "AT",
            TransDesc = isOut ? "OUT" : "IN",
            BusNo = "",
            Job = isOut ? "2" : "1",
            Temperature = log.Temperature?.ToString("0.###", CultureInfo.InvariantCulture) ?? "0",
            DeviceId = log.SourceDeviceNo ?? 1,
            ImportFrom = "CLOUD",
        };
    }

    /// <summary>
    /// Pads an enroll id the way the unit displays it so TR and the device
    /// agree on the user key. No-op without configured settings.
    /// </summary>
    public static string PadEnrollId(string enrollId, int? length, string padChar) =>
        length is > 0 && enrollId.Length <= length.Value
            && !string.IsNullOrEmpty(padChar)
                ? new string(padChar[0], length.Value - enrollId.Length) + enrollId
                : enrollId;

    /// <summary>
    /// Seconds and sub-second ticks are dropped, e.g. 08:59:59.9 becomes 08:59:00; two marks in one
    /// minute yield equal times.
    /// </summary>
    private static DateTime ToMinute(DateTime t) => new(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);

    /// <summary>
    /// The verify mode is fitted to exactly 10 characters: padded with spaces when shorter, cut
    /// when longer, e.g. "15" becomes "15" plus 8 spaces.
    /// </summary>
    private static string VerifyText(AttendanceLog log) =>
        log.VerifyMode.ToString(CultureInfo.InvariantCulture).PadRight(10)[..10];

    /// <summary>
    /// Thermal reading for the TR row. Only temperature-capable models report
    /// it; everything else, and a missing reading, maps to 0.
    /// </summary>
    private static string FormatTemperature(AttendanceLog log, DeviceModelInfo? model) =>
        model?.TemperatureInInOutMode == true || model?.TemperatureLog == true
            ? log.Temperature.GetValueOrDefault().ToString("0.###", CultureInfo.InvariantCulture)
            : "0";
}
