using Belsania.Core.Devices;
using Belsania.Devices;
using Microsoft.Extensions.Logging;

namespace Belsania.App.Services;

/// <summary>The outcome of one device operation, as a sentence for the operator.</summary>
public sealed record DeviceJobResult<T>(bool Succeeded, string Message, T? Value);

/// <summary>
/// Runs one operation on a device through the <see cref="DeviceRunner"/> and turns a device
/// failure into a result, so pages and the timetable never see a <see cref="DeviceException"/>.
/// </summary>
public sealed class DeviceJobs(DeviceRunner runner, ILogger<DeviceJobs> logger)
{
    public async Task<DeviceJobResult<T>> RunAsync<T>(
        string operationName,
        DeviceConfig config,
        Func<IDeviceClient, T> operation,
        Func<T, string> describe)
    {
        try
        {
            var value = await runner.RunAsync(config, operation);
            return new DeviceJobResult<T>(true, describe(value), value);
        }
        catch (DeviceException ex)
        {
            logger.LogWarning("{Operation} on {Device} failed: {Message}", operationName, config.Name, ex.Message);
            return new DeviceJobResult<T>(false, $"{operationName} failed: {ex.Message}", default);
        }
    }
}
