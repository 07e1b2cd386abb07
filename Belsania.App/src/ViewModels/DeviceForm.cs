/*
 * Binds the device editor to a DeviceConfig held in _value. Each property reads that value and
 * writes through SetProperty, which assigns via the callback and raises change notification only
 * when the value differs. From wraps FormCopy.Of of an existing device, while the parameterless
 * constructor starts from a default DeviceConfig. ToConfig turns the edited value into a device
 * with a given id and reports any validation problems. Host and Port, ComPort and BaudRate, and
 * Password and MachineNumber are all kept whatever Connection is set to.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Devices;

namespace Belsania.App.ViewModels;

/// <summary>The device editor's values.</summary>
public sealed class DeviceForm : ObservableObject
{
    private readonly DeviceConfig _value;

    public DeviceForm() : this(new DeviceConfig()) { }

    private DeviceForm(DeviceConfig value) => _value = value;

    public static DeviceForm From(DeviceConfig device) => new(FormCopy.Of(device));

    public string Name { get => _value.Name; set => SetProperty(_value.Name, value, _value, (s, v) => s.Name = v); }
    public string Model { get => _value.Model; set => SetProperty(_value.Model, value, _value, (s, v) => s.Model = v); }
    public ConnectionType Connection { get => _value.Connection; set => SetProperty(_value.Connection, value, _value, (s, v) => s.Connection = v); }
    public string Host { get => _value.Host; set => SetProperty(_value.Host, value, _value, (s, v) => s.Host = v); }
    public int Port { get => _value.Port; set => SetProperty(_value.Port, value, _value, (s, v) => s.Port = v); }
    public int MachineNumber { get => _value.MachineNumber; set => SetProperty(_value.MachineNumber, value, _value, (s, v) => s.MachineNumber = v); }
    public int Password { get => _value.Password; set => SetProperty(_value.Password, value, _value, (s, v) => s.Password = v); }
    /// <summary>
    /// A null LicenseOverride is stored as null, not as zero.
    /// </summary>
    public int? LicenseOverride { get => _value.LicenseOverride; set => SetProperty(_value.LicenseOverride, value, _value, (s, v) => s.LicenseOverride = v); }
    public int ComPort { get => _value.ComPort; set => SetProperty(_value.ComPort, value, _value, (s, v) => s.ComPort = v); }
    public int BaudRate { get => _value.BaudRate; set => SetProperty(_value.BaudRate, value, _value, (s, v) => s.BaudRate = v); }
    public int TimeoutMs { get => _value.TimeoutMs; set => SetProperty(_value.TimeoutMs, value, _value, (s, v) => s.TimeoutMs = v); }
    public string EnrollIdPadChar { get => _value.EnrollIdPadChar; set => SetProperty(_value.EnrollIdPadChar, value, _value, (s, v) => s.EnrollIdPadChar = v); }
    /// <summary>
    /// EnrollIdLength may be null, as the nullable type allows; the pad character is kept as a
    /// string.
    /// </summary>
    public int? EnrollIdLength { get => _value.EnrollIdLength; set => SetProperty(_value.EnrollIdLength, value, _value, (s, v) => s.EnrollIdLength = v); }
    public string InOutLabel { get => _value.InOutLabel; set => SetProperty(_value.InOutLabel, value, _value, (s, v) => s.InOutLabel = v); }
    public bool IsActive { get => _value.IsActive; set => SetProperty(_value.IsActive, value, _value, (s, v) => s.IsActive = v); }

    /// <summary>The device under <paramref name="id"/>, or null with what <see cref="DeviceConfig.Validate"/> found.</summary>
    public (DeviceConfig? Config, IReadOnlyList<string> Problems) ToConfig(long id)
    {
        // The id is set on the FormCopy.Of result, not on _value, so the form's own value keeps
        // whatever id it had.
        var config = FormCopy.Of(_value);
        config.Id = id;
        var problems = config.Validate();
        // Problems come back in both cases: an empty list with the config, or the found problems
        // with null, for example (null, two messages) when two fields fail DeviceConfig.Validate.
        return (problems.Count == 0 ? config : null, problems);
    }
}
