using System.Globalization;
using Belsania.Core.Devices;

namespace Belsania.Tests.Devices;

/// <summary>A fresh device folder of the device stand-in, and the config that reaches it.</summary>
public sealed class StandInDevice
{
    public static string Root => Environment.GetEnvironmentVariable("BELSANIA_DEVICES")
        ?? throw new InvalidOperationException("BELSANIA_DEVICES is set by test.runsettings.");

    public StandInDevice(DeviceConfig config)
    {
        Config = config;
        Folder = Path.Combine(Root, config.Connection switch
        {
            ConnectionType.Network => $"{config.Host}-{config.Port}",
            ConnectionType.Usb => $"usb-{config.MachineNumber}",
            _ => $"com{config.ComPort}",
        });
        if (Directory.Exists(Folder)) Directory.Delete(Folder, recursive: true);
        Directory.CreateDirectory(Folder);
    }

    /// <summary>A device on the network at 127.0.0.1 with a port no other test uses.</summary>
    public static StandInDevice Network(string model, int port, string name = "Gate") =>
        new(new DeviceConfig { Name = name, Model = model, Host = "127.0.0.1", Port = port });

    public DeviceConfig Config { get; }

    public string Folder { get; }

    /// <summary>Someone punches on the device.</summary>
    public void Punch(string enrollId, DateTime at, int verifyMode = 1, int inOutMode = 0, int? temperature = null) =>
        File.AppendAllText(Path.Combine(Folder, "logs.txt"),
            $"{enrollId} {verifyMode} {inOutMode} {at.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)} {temperature}\n");
}
