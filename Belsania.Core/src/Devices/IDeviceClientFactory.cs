/*
 * Builds one device client from a given device configuration.
 */
namespace Belsania.Core.Devices;

public interface IDeviceClientFactory
{
    IDeviceClient Create(DeviceConfig config);
}
