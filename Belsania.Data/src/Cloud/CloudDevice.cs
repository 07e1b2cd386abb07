namespace Belsania.Data.Cloud;

/// <summary>A device registered with the cloud.</summary>
public sealed record CloudDevice(string Serial, string Name);
