namespace Belsania.Core.Devices;

/// <summary>What a specific device model can / cannot do — purely static data.</summary>
public sealed record DeviceModelInfo(
    string Code, DriverFamily Family, int? License,
    bool TemperatureInInOutMode = false, bool TemperatureLog = false, bool SupportsPhoto = false);
