namespace Belsania.Devices.Native;

// Return codes shared by the vendor DLLs' exports, and a few fixed arguments.
internal static class SdkResult
{
    public const int Success = 1;
    /// <summary>
    /// Loops that read records treat this as the normal end, not a failure.
    /// </summary>
    public const int DataArrayEnd = -7; // End of a record stream - not a failure
    public const int DataArrayNone = -8; // No record at the requested index

    /// <summary>
    /// FkEnrollment.InvalidId answers with this value.
    /// </summary>
    public const int InvalidParameter = -5;

    // ConnectComm's wait-for-dial time (ms).
    public const int SerialWaitDialMs = 3000;

    // ConnectNet's protocol argument for TCP.
    public const int ProtocolTcp = 0;

    /// <summary>
    /// Characters in the buffer a string enroll number is written into.
    /// </summary>
    public const int UserIdLength = 32;

    /// <summary>
    /// Turns a code into text for messages; any code not listed becomes "Error n", for example
    /// "Error -13".
    /// </summary>
    public static string Describe(int code) => code switch
    {
        Success => "Success",
        0 => "Not supported by this device",
        -1 => "Unknown error",
        -2 => "Not connected",
        -3 => "Write to device failed",
        -4 => "Read from device failed",
        InvalidParameter => "Invalid parameter",
        -6 => "Command not carried out",
        DataArrayEnd => "End of data",
        DataArrayNone => "No data",
        -9 => "Out of memory",
        -10 => "Wrong device password or license",
        -11 => "Device memory full",
        -12 => "Duplicate data",
        -14 => "Too many administrators",
        -15 => "Fingerprint data version mismatch",
        _ => $"Error {code}",
    };
}
