using System.Globalization;
using Belsania.Core.Devices;

namespace Belsania.Data.Import;

/// <summary>
/// The old app's <c>FPConfig.ini</c>: a section a device. A device with an IP is on the network,
/// else one with a COM port is serial, else it is on USB. Values left out, or not numbers, keep
/// <see cref="DeviceConfig"/>'s defaults.
/// </summary>
public static class FpConfigImporter
{
    public static IReadOnlyList<DeviceConfig> Import(string path) =>
        IniFile.Parse(File.ReadAllLines(path)).Sections.Select(s => ToDevice(s.Name, s.Values)).ToList();

    private static DeviceConfig ToDevice(string section, Dictionary<string, string> values)
    {
        var device = new DeviceConfig();
        string Text(string key, string fallback) => values.TryGetValue(key, out var v) && v.Length > 0 ? v : fallback;
        int Number(string key, int fallback) => int.TryParse(Text(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : fallback;

        device.Name = Text("Name", section);
        device.Model = Text("Model", device.Model);
        device.Host = Text("IP", "");
        device.Port = Number("Port", device.Port);
        device.MachineNumber = Number("MachineNo", device.MachineNumber);
        device.Password = Number("Password", device.Password);
        device.ComPort = Number("ComPort", device.ComPort);
        device.BaudRate = Number("BaudRate", device.BaudRate);
        device.InOutLabel = Text("InOut", device.InOutLabel);
        device.Connection = device.Host.Length > 0 ? ConnectionType.Network
            : Text("ComPort", "").Length > 0 ? ConnectionType.Serial
            : ConnectionType.Usb;
        return device;
    }
}
