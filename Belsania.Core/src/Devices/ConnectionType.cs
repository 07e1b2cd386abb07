/*
 * Connection kinds with fixed values; an unset value reads as Network.
 */
namespace Belsania.Core.Devices;

public enum ConnectionType
{
    Network = 0,
    Usb = 1,
    Serial = 2,
}
