/*
 * Adapts the FKAttend.dll exports to INativeApi. Each public method forwards to one P/Invoke
 * declaration and converts only where the managed and native types differ: bool becomes a byte or
 * int flag, DateTime goes to and from an OLE-automation double, and the native integer enroll
 * number becomes an invariant-culture string in RawLog. No state is held; the handle is passed
 * through as an int. Log records are read one per ReadNextLog call, so BeginLogRead has nothing to
 * do.
 */
using System.Runtime.InteropServices;
using Belsania.Devices;

namespace Belsania.Devices.Native;

// The older FKAttend.dll. Reads the log-buffer time as an OLE date packed
// inside a double; log records carry no temperature.
internal sealed class FkApi : INativeApi
{
    /// <summary>
    /// Every import below uses this name. The library is resolved on the first call into it, so a
    /// missing DLL surfaces then as DllNotFoundException, not when the class is created.
    /// </summary>
    private const string Dll = "FKAttend.dll";

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_ConnectNet(int machineNo, string ip, int port, int timeout, int protocol, int password, int license);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_ConnectUSB(int machineNo, int license);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_ConnectComm(int machineNo, int comPort, int baudRate, string telNumber, int waitDialTime, int license, int comTimeout);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern void FK_DisConnect(int handle);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetLastError(int handle);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_EnableDevice(int handle, byte enableFlag);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetDeviceTime(int handle, ref double dateTime);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_SetDeviceTime(int handle, double dateTime);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_LoadGeneralLogData(int handle, int readMark);
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetGeneralLogData(
        int handle, ref int enrollNumber, ref int verifyMode, ref int inOutMode, ref double dateTime);

    public int ConnectNet(int machineNo, string ip, int port, int timeoutMs, int protocol, int password, int license)
        => FK_ConnectNet(machineNo, ip, port, timeoutMs, protocol, password, license);

    public int ConnectUsb(int machineNo, int license) => FK_ConnectUSB(machineNo, license);

    /// <summary>
    /// The native call also takes a telephone number and a dial wait, so it gets an empty number
    /// and SdkResult.SerialWaitDialMs (3000). The interface's license and timeout arguments are
    /// then placed in the native order.
    /// </summary>
    public int ConnectComm(int machineNo, int comPort, int baudRate, int license, int timeoutMs)
        => FK_ConnectComm(machineNo, comPort, baudRate, "", SdkResult.SerialWaitDialMs, license, timeoutMs);

    public void Disconnect(int handle) => FK_DisConnect(handle);
    public int GetLastError(int handle) => FK_GetLastError(handle);
    public int EnableDevice(int handle, bool enable) => FK_EnableDevice(handle, enable ? (byte)1 : (byte)0);

    public int GetDeviceTime(int handle, out DateTime time)
    {
        double raw = 0;
        var result = FK_GetDeviceTime(handle, ref raw);
        // A failed read yields default(DateTime) instead of converting whatever is left in raw.
        // The double counts days in its integer part and time of day in its fraction, so a
        // fraction of .25 reads as 06:00.
        time = result == SdkResult.Success ? DateTime.FromOADate(raw) : default;
        return result;
    }

    public int SetDeviceTime(int handle, DateTime time) => FK_SetDeviceTime(handle, time.ToOADate());

    public int LoadGeneralLogData(int handle, bool readMark)
        => FK_LoadGeneralLogData(handle, readMark ? 1 : 0);

    public void BeginLogRead(int handle) { /* single-record reads; nothing to prepare */ }

    public int ReadNextLog(int handle, out RawLog log)
    {
        int enroll = 0, verifyMode = 0, inOutMode = 0;
        double raw = 0;
        int result = FK_GetGeneralLogData(
            handle, ref enroll, ref verifyMode, ref inOutMode, ref raw);

        // The record is built even when the read fails, from the zero-initialised locals. raw
        // stays an undecoded OLE double, the last argument is null because this export returns no
        // temperature, and the result code goes back unchanged.
        log = new RawLog(enroll.ToString(System.Globalization.CultureInfo.InvariantCulture),
            verifyMode, inOutMode, raw, null);
        return result;
    }
}
