/*
 * Holds one device's connection and matching settings, and checks them before use. Only the fields
 * for the chosen connection type are shown and checked: host and port for network, COM port and
 * baud rate for serial, nothing extra for USB. The user license comes from the override when set,
 * otherwise from the model table.
 */
namespace Belsania.Core.Devices;

/// <summary>One configured device.</summary>
public sealed class DeviceConfig
{
    public long Id { get; set; }
    public string Name { get; set; } = "";
    public string Model { get; set; } = "F24";
    public ConnectionType Connection { get; set; } = ConnectionType.Network;

    public string Host { get; set; } = "";
    public int Port { get; set; } = 5005;
    public int MachineNumber { get; set; } = 1;
    public int Password { get; set; }

    /// <summary>User capacity override. null means "use the model's figure".</summary>
    public int? LicenseOverride { get; set; }

    public int ComPort { get; set; } = 1;
    public int BaudRate { get; set; } = 38400;

    public int TimeoutMs { get; set; } = 5000;

    /// <summary>Padding used when matching device records to cloud users by enroll id.</summary>
    public string EnrollIdPadChar { get; set; } = "0";
    /// <summary>null leaves Enroll ID padding alone. Otherwise pad every Enroll ID on this device to this many characters.</summary>
    public int? EnrollIdLength { get; set; }
    public string InOutLabel { get; set; } = "AUTO";
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// DeviceModels.Get throws ArgumentException for an unknown model, so read this only after
    /// Validate reports no issues.
    /// </summary>
    public DeviceModelInfo ModelInfo => DeviceModels.Get(Model);
    /// <summary>
    /// Example: F25 has no license in the model table, so this is null unless LicenseOverride is
    /// set; an override of 0 still counts as set.
    /// </summary>
    public int? EffectiveLicense => LicenseOverride ?? DeviceModels.TryGet(Model)?.License;

    public string DisplayAddress => Connection switch
    {
        ConnectionType.Network => $"{Host}:{Port}",
        ConnectionType.Usb => "USB",
        ConnectionType.Serial => $"COM{ComPort} @ {BaudRate}",
        _ => "",
    };

    public IReadOnlyList<string> Validate()
    {
        var issues = new List<string>();
        if (string.IsNullOrWhiteSpace(Name))
            issues.Add("Name is required.");

        var modelInfo = DeviceModels.TryGet(Model);
        // The license check runs only for a known model, so an unknown model gets a single
        // message.
        if (modelInfo is null)
            issues.Add($"Unknown model '{Model}'.");
        else if (EffectiveLicense is null)
            issues.Add($"Model {modelInfo.Code} needs a license number.");

        if (Connection == ConnectionType.Network && string.IsNullOrWhiteSpace(Host))
            issues.Add("IP address or host name is required.");
        // The port is checked only for network devices, so 0 is rejected there but ignored on USB
        // or serial.
        if (Connection == ConnectionType.Network && (Port is < 1 or > 65535))
            issues.Add("Port must be between 1 and 65535.");
        if (Connection == ConnectionType.Serial && ComPort < 1)
            issues.Add("COM port must be 1 or higher.");
        if (MachineNumber < 0)
            issues.Add("Machine number cannot be negative.");

        // An empty list means the settings passed every check.
        return issues;
    }
}
