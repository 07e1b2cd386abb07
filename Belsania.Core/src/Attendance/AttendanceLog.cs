namespace Belsania.Core.Attendance;

/// <summary>One attendance record. Identity by <see cref="SourceKey"/>, built from the source and its
/// device reference. Persons are referenced by id only.</summary>
public sealed record AttendanceLog
{
    /// <summary>Where this record arrived from.</summary>
    public LogSource Source { get; init; }

    /// <summary>
    /// Used in SourceKey for terminal and any other non-USB, non-cloud source; null keys as
    /// device:0.
    /// </summary>
    public long? DeviceId { get; init; }

    public required string EnrollId { get; init; }
    /// <summary>UTC.</summary>
    public DateTime Timestamp { get; init; }
    public int VerifyMode { get; init; }
    /// <summary>Raw <c>io_mode</c>; decoded into <see cref="DoorMode"/> and <see cref="InOutMode"/>
    /// by <see cref="LogDecoding"/>.</summary>
    public int InOutModeRaw { get; init; }
    /// <summary>Temperature, or <c>null</c> if the device did not report one.</summary>
    public decimal? Temperature { get; init; }

    /// <summary>
    /// Used in SourceKey only for USB-file records; null keys as usb:0, the same as device number
    /// 0.
    /// </summary>
    public int? SourceDeviceNo { get; init; }
    /// <summary>
    /// Used in SourceKey only for cloud records, where the key is cloud: followed by this value.
    /// </summary>
    public string? SourceRef { get; init; }

    /// <summary>The device-reported display fields, filled only for sources that carry them.</summary>
    public string? SourceName { get; init; }
    public string? InOutLabel { get; init; }
    public string? CardNo { get; init; }

    public int InOutMode => LogDecoding.InOutMode(InOutModeRaw);

    public int DoorMode => LogDecoding.DoorMode(InOutModeRaw);

    public string VerifyModeName => LogDecoding.VerifyModeName(VerifyMode);

    /// <summary>The identity of the source this record came from.</summary>
    public string SourceKey => Source switch
    {
        LogSource.UsbFile => $"usb:{SourceDeviceNo ?? 0}",
        LogSource.Cloud => "cloud:" + SourceRef,
        _ => $"device:{DeviceId ?? 0}",
    };
}
