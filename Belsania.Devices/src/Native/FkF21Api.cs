/*
 * Adapts FKAttendF21.dll to INativeApi the same way FkApi adapts FKAttend.dll: one private import
 * per export, thin public wrappers, and conversions only for flags, OLE-date doubles and the
 * integer enroll number. The only difference in behaviour is the log read. It calls the
 * temperature log export and passes its integer reading into RawLog instead of null. EntryPoint
 * binds the FK_ export names to private Native-suffixed methods.
 */
using System.Runtime.InteropServices;
using Belsania.Devices;

namespace Belsania.Devices.Native;

// FKAttendF21.dll. Log records are read together with a temperature reading.
internal sealed class FkF21Api : INativeApi
{
    /// <summary>
    /// Both DLLs export the same FK_ names, so this library name alone decides which one the
    /// imports bind to. It is loaded on the first call, not when the class is created.
    /// </summary>
    private const string Dll = "FKAttendF21.dll";

    [DllImport(Dll, EntryPoint = "FK_ConnectNet", CharSet = CharSet.Ansi)]
    private static extern int ConnectNetNative(int machineNo, string ip, int port, int timeout, int protocol, int password, int license);
    [DllImport(Dll, EntryPoint = "FK_ConnectUSB", CharSet = CharSet.Ansi)]
    private static extern int ConnectUsbNative(int machineNo, int license);
    [DllImport(Dll, EntryPoint = "FK_ConnectComm", CharSet = CharSet.Ansi)]
    private static extern int ConnectCommNative(int machineNo, int comPort, int baudRate, string telNumber, int waitDialTime, int license, int comTimeout);
    [DllImport(Dll, EntryPoint = "FK_DisConnect", CharSet = CharSet.Ansi)]
    private static extern void DisconnectNative(int handle);
    [DllImport(Dll, EntryPoint = "FK_GetLastError", CharSet = CharSet.Ansi)]
    private static extern int GetLastErrorNative(int handle);
    [DllImport(Dll, EntryPoint = "FK_EnableDevice", CharSet = CharSet.Ansi)]
    private static extern int EnableDeviceNative(int handle, byte enableFlag);
    [DllImport(Dll, EntryPoint = "FK_GetDeviceTime", CharSet = CharSet.Ansi)]
    private static extern int GetDeviceTimeNative(int handle, ref double dateTime);
    [DllImport(Dll, EntryPoint = "FK_SetDeviceTime", CharSet = CharSet.Ansi)]
    private static extern int SetDeviceTimeNative(int handle, double dateTime);
    [DllImport(Dll, EntryPoint = "FK_LoadGeneralLogData", CharSet = CharSet.Ansi)]
    private static extern int LoadGeneralLogDataNative(int handle, int readMark);
    [DllImport(Dll, EntryPoint = "FK_GetTemperatureLogData", CharSet = CharSet.Ansi)]
    private static extern int GetTemperatureLogDataNative(
        int handle, ref int enrollNumber, ref int verifyMode, ref int inOutMode,
        ref double dateTime, ref int temperature);

    public int ConnectNet(int machineNo, string ip, int port, int timeoutMs, int protocol, int password, int license)
        => ConnectNetNative(machineNo, ip, port, timeoutMs, protocol, password, license);

    public int ConnectUsb(int machineNo, int license) => ConnectUsbNative(machineNo, license);

    /// <summary>
    /// An empty telephone number and the fixed SdkResult.SerialWaitDialMs fill the native-only
    /// arguments. The license and timeout are then reordered to the native signature.
    /// </summary>
    public int ConnectComm(int machineNo, int comPort, int baudRate, int license, int timeoutMs)
        => ConnectCommNative(machineNo, comPort, baudRate, "", SdkResult.SerialWaitDialMs, license, timeoutMs);

    public void Disconnect(int handle) => DisconnectNative(handle);
    public int GetLastError(int handle) => GetLastErrorNative(handle);
    public int EnableDevice(int handle, bool enable) => EnableDeviceNative(handle, enable ? (byte)1 : (byte)0);

    public int GetDeviceTime(int handle, out DateTime time)
    {
        double raw = 0;
        var result = GetDeviceTimeNative(handle, ref raw);
        // On failure time is default(DateTime); on success the integer part of raw gives the days
        // and the fraction gives the time of day.
        time = result == SdkResult.Success ? DateTime.FromOADate(raw) : default;
        return result;
    }

    public int SetDeviceTime(int handle, DateTime time) => SetDeviceTimeNative(handle, time.ToOADate());

    public int LoadGeneralLogData(int handle, bool readMark)
        => LoadGeneralLogDataNative(handle, readMark ? 1 : 0);

    public void BeginLogRead(int handle) { /* single-record reads; nothing to prepare */ }

    public int ReadNextLog(int handle, out RawLog log)
    {
        // temperature starts at 0, so a failed read still yields a record with reading 0, not
        // null. The reading goes into RawLog unscaled.
        int enroll = 0, verifyMode = 0, inOutMode = 0, temperature = 0;
        double raw = 0;
        int result = GetTemperatureLogDataNative(
            handle, ref enroll, ref verifyMode, ref inOutMode, ref raw, ref temperature);

        log = new RawLog(enroll.ToString(System.Globalization.CultureInfo.InvariantCulture),
            verifyMode, inOutMode, raw, temperature);
        return result;
    }
}
