using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;

namespace Belsania.Core.Hr;

/// <summary>
/// Turns a <see cref="AttendanceLog"/> from any of the three places XSync reads one — a device
/// on the network, a USB folder, or the cloud channel — into the shape
/// <c>POST /api/attendance/webhook/{tenantCode}</c> takes.
///
/// A log does not say which device it came from — <see cref="AttendanceLog.Source"/> says
/// *how* it was read. A device log's direction is the device's own setting; a USB or cloud
/// log carries the direction word itself in its own record.
/// </summary>
public static class HrWebMapping
{
    /// <summary>
    /// Malaysia, UTC+8, year round — no daylight saving, so one constant is the whole
    /// conversion table.
    /// </summary>
    public static readonly TimeSpan MalaysiaOffset = TimeSpan.FromHours(8);

    /// <summary>
    /// The wire codes are text, not numbers.
    /// </summary>
    public const string In = "0";

    public const string Out = "1";

    /// <summary>
    /// Neither In nor Out — the direction could not be decoded.
    /// </summary>
    public const string Unknown = "U";

    // Field sizes count characters, not bytes.
    private const int DeviceIdMax = 100;
    private const int NameMax = 200;
    private const int VerifyTextMax = 50;

    /// <summary>
    /// Build the wire shape for one log.
    ///
    /// For a device log, the device id is the device's name, cut to fit the 100-character limit.
    /// </summary>
    /// <remarks>
    /// The same record can arrive, and be uploaded, more than once. That is why
    /// <see cref="HrWebPunch.Id"/> is not a counter or a database identity, and why the
    /// server is expected to be idempotent on it.
    /// </remarks>
    public static HrWebMapResult From(AttendanceLog log, DeviceConfig? device, string? userName)
    {
        var enrollId = log.EnrollId.Trim();
        // The id is trimmed first, so a blank or whitespace-only enroll ID is rejected here.
        if (enrollId.Length == 0) return new(null, "No enroll ID");
        // Only plain digits pass: no sign, spaces or separators, so "-5" or "1,234" are rejected,
        // as is a value beyond int range.
        if (!int.TryParse(enrollId, NumberStyles.None, CultureInfo.InvariantCulture, out var userId))
            return new(null, $"Enroll ID {enrollId} is not a number HR Web can match");

        string deviceId, deviceName;
        switch (log.Source)
        {
            // A USB log is named after its own device number, not a device set up in this app.
            case LogSource.UsbFile:
                // With no device number the id becomes "USB-1" with a minus sign, i.e. "USB--1".
                deviceId = $"USB-{log.SourceDeviceNo ?? -1}";
                deviceName = $"USB file, device {log.SourceDeviceNo ?? -1}";
                break;

            case LogSource.Cloud:
                deviceId = $"CLOUD-{log.SourceRef}";
                // A blank cloud name falls back to the id, so the name is never empty.
                deviceName = string.IsNullOrWhiteSpace(log.SourceName) ? deviceId : log.SourceName.Trim();
                break;

            default:
                // Any source other than USB or cloud needs a device set up in this app; without
                // one the log is not mapped.
                if (device is null) return new(null, "The device is no longer set up in this app");

                deviceId = device.Name.Trim();
                deviceName = $"{device.Name.Trim()} ({device.Model})";
                break;
        }

        // The id is truncated before it is hashed, so the punch id always matches the id that is
        // sent.
        deviceId = Truncate(deviceId, DeviceIdMax);

        var inOut = InOutCode(log, device);
        // A cloud log gets no verify mode text; device and USB logs are named by the device scheme.
        var verifyText = log.Source == LogSource.Cloud ? null : LogDecoding.VerifyModeName(log.VerifyMode);

        return new HrWebMapResult(new HrWebPunch
        {
            Id = PunchId(deviceId, userId, log),
            DeviceId = deviceId,
            DeviceName = Truncate(deviceName, NameMax),
            UserId = userId,
            UserName = string.IsNullOrWhiteSpace(userName) ? null : Truncate(userName.Trim(), NameMax),
            LocalTime = log.Timestamp,
            VerifyMode = log.VerifyMode.ToString(CultureInfo.InvariantCulture),
            VerifyModeText = verifyText is null ? null : Truncate(verifyText, VerifyTextMax),
            InOut = inOut,
            InOutText = inOut switch { In => "In", Out => "Out", _ => "Unknown" },
            Temperature = Temperature(log, device)
        }, null);
    }

    /// <summary>
    /// Decide In, Out or Unknown once, the same way for device, USB and cloud logs.
    ///
    /// A device log takes the device's own label; a USB or cloud log carries the word itself.
    /// Anything other than "IN" or "OUT" is Unknown.
    /// </summary>
    public static string InOutCode(AttendanceLog log, DeviceConfig? device)
    {
        // A device log reads the device's label and ignores the log's own; with no device it is
        // Unknown.
        var raw = log.Source == LogSource.Device ? device?.InOutLabel : log.InOutLabel;
        return raw?.Trim().ToUpperInvariant() switch
        {
            "IN" => In,
            "OUT" => Out,
            _ => Unknown
        };
    }

    /// <summary>
    /// Null where the hardware reported none.
    /// </summary>
    static decimal? Temperature(AttendanceLog log, DeviceConfig? device)
    {
        // Missing, zero, negative and readings of 1000 or more are all dropped as no reading at
        // all.
        if (log.Temperature is not { } value || value is <= 0 or >= 1000) return null;

        // A device's reading only counts if its model is known to emit one.
        if (log.Source == LogSource.Device
            && (device is null
                || DeviceModels.TryGet(device.Model) is not { } model
                || !model.TemperatureInInOutMode && !model.TemperatureLog))
            return null;

        // Two decimal places, so 36.456 is sent as 36.46.
        return Math.Round(value, 2);
    }

    /// <summary>
    /// SHA-256 truncated to 64 bits, kept non-negative so it fits the wire's signed
    /// 64-bit integer honestly rather than relying on overflow.
    /// </summary>
    public static long PunchId(string deviceId, int userId, AttendanceLog log)
    {
        // The same record can come back more than once, and two distinct punches at the same
        // second by the same user on the same device do exist, so the id carries the
        // verification and the raw in/out mode too.
        var punchText = string.Join('|', deviceId, userId.ToString(CultureInfo.InvariantCulture),
            log.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
            log.VerifyMode.ToString(CultureInfo.InvariantCulture),
            // The raw byte, not what it decoded to.
            log.InOutModeRaw.ToString(CultureInfo.InvariantCulture));

        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(punchText));
        // Only the first 8 bytes of the hash are used, read in machine byte order; masking off the
        // sign bit keeps the id non-negative.
        var value = BitConverter.ToInt64(hash, 0) & long.MaxValue;
        // Zero is never returned, so an id of 0 is never sent; the one input that hashes to 0 maps
        // to 1 instead.
        return value == 0 ? 1 : value;
    }

    /// <summary>
    /// Cuts by UTF-16 code units, which is how the limits are counted.
    /// </summary>
    static string Truncate(string text, int max) => text.Length <= max ? text : text[..max];
}
