/*
 * Binds the cloud settings editor to a CloudSettings value held in _value. Each property reads
 * that value and writes through SetProperty, which raises the change notification. From wraps
 * FormCopy.Of of the given settings, and ToSettings returns FormCopy.Of of the value being edited.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Attendance;

namespace Belsania.App.ViewModels;

/// <summary>The cloud API settings' values; how far the cloud is downloaded is carried through unseen.</summary>
public sealed class CloudForm : ObservableObject
{
    private readonly CloudSettings _value;

    /// <summary>
    /// A new form starts from a default CloudSettings.
    /// </summary>
    public CloudForm() : this(new CloudSettings()) { }

    private CloudForm(CloudSettings value) => _value = value;

    public static CloudForm From(CloudSettings settings) => new(FormCopy.Of(settings));

    public CloudSettings ToSettings() => FormCopy.Of(_value);

    /// <summary>
    /// SetProperty assigns through the callback and raises the change only when the new value
    /// differs from the current one.
    /// </summary>
    public bool Enabled { get => _value.Enabled; set => SetProperty(_value.Enabled, value, _value, (s, v) => s.Enabled = v); }
    public string BaseUrl { get => _value.BaseUrl; set => SetProperty(_value.BaseUrl, value, _value, (s, v) => s.BaseUrl = v); }
    public string ApiKey { get => _value.ApiKey; set => SetProperty(_value.ApiKey, value, _value, (s, v) => s.ApiKey = v); }
    public string EnrollIdPadChar { get => _value.EnrollIdPadChar; set => SetProperty(_value.EnrollIdPadChar, value, _value, (s, v) => s.EnrollIdPadChar = v); }
    public int? EnrollIdLength { get => _value.EnrollIdLength; set => SetProperty(_value.EnrollIdLength, value, _value, (s, v) => s.EnrollIdLength = v); }
}
