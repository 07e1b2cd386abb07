namespace Belsania.Core.Devices;

/// <summary>
/// A failure reported by a device, with the numeric error code it gave, if any.
/// </summary>
public sealed class DeviceException : Exception
{
    /// <summary>
    /// ErrorCode stays null when the device gave no code, so callers must not treat null as zero.
    /// </summary>
    public DeviceException(string message, int? errorCode = null, Exception? inner = null)
        : base(message, inner) => ErrorCode = errorCode;

    public int? ErrorCode { get; }
}
