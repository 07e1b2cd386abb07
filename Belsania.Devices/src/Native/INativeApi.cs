namespace Belsania.Devices.Native;

/// <summary>
/// Seam over ComMain.dll; StApi is the P/Invoke implementation for the ST protocol.
/// </summary>
internal interface INativeApi
{
    /// <summary>
    /// Every Connect method returns the handle that all later calls take, and Disconnect releases
    /// it.
    /// </summary>
    int ConnectNet(int machineNo, string ip, int port, int timeoutMs, int protocol, int password, int license);
    int ConnectUsb(int machineNo, int license);
    int ConnectComm(int machineNo, int comPort, int baudRate, int license, int timeoutMs);
    void Disconnect(int handle);
    int GetLastError(int handle);

    /// <summary>
    /// The enable flag reaches the SDK as a byte set to 1 or 0.
    /// </summary>
    int EnableDevice(int handle, bool enable);

    int GetDeviceTime(int handle, out DateTime time);
    int SetDeviceTime(int handle, DateTime time);

    /// <summary>ST_LoadGeneralLogData: begins a read; then call ReadNextLog.</summary>
    int LoadGeneralLogData(int handle, bool readMark);

    /// <summary>Checks that the device supports string IDs for logs; throws otherwise.</summary>
    void BeginLogRead(int handle);

    /// <summary>Reads the next log; rc = Success, DataArrayEnd (end), or error.</summary>
    int ReadNextLog(int handle, out RawLog log);
}
