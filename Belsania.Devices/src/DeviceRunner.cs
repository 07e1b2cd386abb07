using Belsania.Core.Devices;

namespace Belsania.Devices;

/// <summary>
/// Owns an <see cref="IDeviceClient"/> lifecycle: construct → connect → use → dispose.
///
/// Runs are serialized behind a semaphore, so only one client exists at a time.
/// </summary>
public sealed class DeviceRunner
{
    private readonly IDeviceClientFactory _factory;
    private readonly SemaphoreSlim _gate = new(1, 1);

    public DeviceRunner(IDeviceClientFactory factory) => _factory = factory;

    public async Task<T> RunAsync<T>(
        DeviceConfig config,
        Func<IDeviceClient, T> operation,
        CancellationToken ct = default)
    {
        // The wait stays outside try because a cancelled wait never took the gate and so must not
        // release it.
        await _gate.WaitAsync(ct);
        try
        {
            // The token only prevents a start and does not interrupt an operation already running.
            return await Task.Run(() =>
            {
                // Disposed even if Connect or the operation throws, before the gate is released.
                using var client = _factory.Create(config);
                client.Connect();
                return operation(client);
            }, ct);
        }
        finally
        {
            _gate.Release();
        }
    }

    public Task RunAsync(
        DeviceConfig config,
        Action<IDeviceClient> operation,
        CancellationToken ct = default) =>
        RunAsync(config, c => { operation(c); return true; }, ct);
}
