using Microsoft.Extensions.Logging;
using Belsania.Core.Devices;
using Belsania.Devices.Native;

namespace Belsania.Devices;

/// <summary>
/// Production <see cref="IDeviceClientFactory"/>: per-family native bindings.
/// </summary>
public sealed class DeviceClientFactory : IDeviceClientFactory
{
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// One pair per family, built once and shared by every client this factory creates.
    /// </summary>
    private readonly (INativeApi Api, IEnrollmentNative Enrollment) _st =
        (new StApi(), new StEnrollment());
    private readonly (INativeApi Api, IEnrollmentNative Enrollment) _fk =
        (new FkApi(), new FkEnrollment(new FkEnrollmentImports()));
    /// <summary>
    /// FkF21 reuses the FK enrollment logic but with its own import set.
    /// </summary>
    private readonly (INativeApi Api, IEnrollmentNative Enrollment) _fkF21 =
        (new FkF21Api(), new FkEnrollment(new FkF21EnrollmentImports()));

    public DeviceClientFactory(ILoggerFactory loggerFactory) => _loggerFactory = loggerFactory;

    /// <summary>
    /// Throws DeviceException in a 64-bit Windows process or for an unmapped family, and the bitness
    /// check runs first.
    /// </summary>
    public IDeviceClient Create(DeviceConfig config)
    {
        // The Windows drivers are 32-bit. A 64-bit Windows host can't load them, so fail up-front
        // with a message that names the fix, not a late crash.
        if (OperatingSystem.IsWindows() && Environment.Is64BitProcess)
            throw new DeviceException(
                "The device drivers are 32-bit. Run the x86 build of the app.");

        // Driver and enrollment backend always travel together — never mix families.
        var (api, enrollment) = config.ModelInfo.Family switch
        {
            DriverFamily.St => _st,
            DriverFamily.Fk => _fk,
            DriverFamily.FkF21 => _fkF21,
            _ => throw new DeviceException($"No driver for {config.ModelInfo.Family}.")
        };
        return new NativeDeviceClient(
            config,
            api,
            enrollment,
            _loggerFactory.CreateLogger<NativeDeviceClient>());
    }
}
