using System.Runtime.InteropServices;
using System.Text;
using Belsania.Core.Devices;

namespace Belsania.Devices.Native;

/// <summary>
/// ST-protocol devices (e.g. F20) via ComMain.dll.
///
/// Signatures taken from the vendor SDK header (ComMain/ComMain.h):
///
///   long ST_ConnectNet(int MachineNo, unsigned char *IPStr, int IPPort,
///                      int TimeOut, int Protocol, int Password, int License);
///   long ST_ConnectUSB(int MachineNo, int License);
///   long ST_ConnectComm(int MachineNo, int ComPort, int baudrate,
///                       char *TelNumber, int WaitDialTime, int License, int ComTimeOut);
///   void ST_DisConnect(long Handle);
///   long ST_LoadGeneralLogData(long Handle, int ReadMark);
///   long ST_GetLogDataIsSupportStringID(long Handle);
///   long ST_GetGeneralLogData_SID(long Handle, char *EnrollNumber, int *VerifyMode,
///                                 int *InOutMode, double *DateTime);
///   long ST_GetLastError(long Handle);
///
/// The enrolment API (string-ID *_SID versions) is declared in StEnrollment.
/// </summary>
internal sealed class StApi : INativeApi
{
    private const string Dll = "ComMain.dll";

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_ConnectNet(int machineNo, string ip, int port, int timeout, int protocol, int password, int license);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_ConnectUSB(int machineNo, int license);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_ConnectComm(int machineNo, int comPort, int baudRate, string telNumber, int waitDialTime, int license, int comTimeout);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern void ST_DisConnect(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetLastError(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_EnableDevice(int handle, byte enableFlag);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetDeviceTime(int handle, ref double dateTime);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_SetDeviceTime(int handle, double dateTime);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_LoadGeneralLogData(int handle, int readMark);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetLogDataIsSupportStringID(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetGeneralLogData_SID(
        int handle,
        StringBuilder enrollNumber,
        ref int verifyMode,
        ref int inOutMode,
        ref double dateTime);

    public int ConnectNet(int machineNo, string ip, int port, int timeoutMs, int protocol, int password, int license)
        => ST_ConnectNet(machineNo, ip, port, timeoutMs, protocol, password, license);

    public int ConnectUsb(int machineNo, int license)
        => ST_ConnectUSB(machineNo, license);

    /// <summary>
    /// The SDK's phone-number and dial-wait arguments are fixed to an empty string and 3000 here;
    /// only the serial port, baud rate, license and timeout reach the device.
    /// </summary>
    public int ConnectComm(int machineNo, int comPort, int baudRate, int license, int timeoutMs)
        => ST_ConnectComm(machineNo, comPort, baudRate, "", SdkResult.SerialWaitDialMs, license, timeoutMs);

    public void Disconnect(int handle)
        => ST_DisConnect(handle);

    public int GetLastError(int handle)
        => ST_GetLastError(handle);

    public int EnableDevice(int handle, bool enable)
        => ST_EnableDevice(handle, enable ? (byte)1 : (byte)0);

    public int GetDeviceTime(int handle, out DateTime time)
    {
        // The SDK writes the clock through this pointer as an OLE Automation date (days since
        // 1899-12-30 as a double), so FromOADate turns it back into a DateTime.
        double raw = 0;
        int rc = ST_GetDeviceTime(handle, ref raw);
        // Only Success counts here; on any other code the caller gets default(DateTime)
        // rather than a date built from an unwritten zero.
        time = rc == SdkResult.Success ? DateTime.FromOADate(raw) : default;
        return rc;
    }

    /// <summary>
    /// The device takes the same OLE Automation double, so 12:00 on a given day goes over as a
    /// whole day count plus 0.5.
    /// </summary>
    public int SetDeviceTime(int handle, DateTime time)
        => ST_SetDeviceTime(handle, time.ToOADate());

    public int LoadGeneralLogData(int handle, bool readMark)
        => ST_LoadGeneralLogData(handle, readMark ? 1 : 0);

    // -- sequencer ---------------------------------------------------------

    public void BeginLogRead(int handle)
    {
        // This check runs before reading logs because ReadNextLog only uses the *_SID call, which
        // needs string enroll numbers.
        int rc = ST_GetLogDataIsSupportStringID(handle);
        if (rc != SdkResult.Success)
            throw new DeviceException(
                $"This F20 firmware does not support string IDs for logs ({SdkResult.Describe(rc)}).", rc);
    }

    public int ReadNextLog(int handle, out RawLog log)
    {
        // The SDK writes the enroll number into this caller-owned buffer of 32 characters; any
        // padding is trimmed off once the call returns.
        var buf = new StringBuilder(SdkResult.UserIdLength);
        int verifyMode = 0, inOut = 0;
        double dateTime = 0;

        // The log is built even when rc is not Success, so callers must check rc before using the
        // returned record.
        int rc = ST_GetGeneralLogData_SID(handle, buf, ref verifyMode, ref inOut, ref dateTime);
        // MillSec isn't delivered by this SDK.
        log = new RawLog(buf.ToString().Trim(), verifyMode, inOut, dateTime, null);
        return rc;
    }
}
