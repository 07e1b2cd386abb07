namespace Belsania.Core.Devices;

/// <summary>
/// The device models known to the program, with the driver family each one speaks and its
/// user license. A model without a documented license has none here; the license may be
/// overridden per device.
/// </summary>
public static class DeviceModels
{
    public static DeviceModelInfo Get(string code) =>
        TryGet(code) ?? throw new ArgumentException($"Unknown device model '{code}'.", nameof(code));

    /// <summary>
    /// A null code becomes null after trimming and matches no model, so the result is null rather
    /// than an exception.
    /// </summary>
    public static DeviceModelInfo? TryGet(string code) =>
        All.FirstOrDefault(m => string.Equals(m.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Order matters only for display; codes must stay unique because lookups take the first match.
    /// </summary>
    public static IReadOnlyList<DeviceModelInfo> All { get; } =
    [
        new("F20",  DriverFamily.St, 7881, false, false, false),
        new("F21",  DriverFamily.FkF21, 5912, false, true, false),
        new("F22",  DriverFamily.Fk, 5867, true, false, false),
        new("F23",  DriverFamily.Fk, 5912, false, false, false),
        new("F24",  DriverFamily.Fk, 5867, true, false, true),
        new("F25",  DriverFamily.Fk, null, false, false, true),

        new("F1",   DriverFamily.Fk, 5912, false, false, false),
        new("F10",  DriverFamily.Fk, 1261, false, false, false),
        new("F11",  DriverFamily.Fk, 1261, false, false, false),
        new("F12W", DriverFamily.Fk, 1261, false, false, false),

        new("F7",   DriverFamily.Fk, 1369, false, false, false),
        new("F9",   DriverFamily.Fk, 1369, false, false, false),
        new("F12",  DriverFamily.Fk, 1369, false, false, false),
    ];
}
