/*
 * Gives a view a change-notifying edit surface over a private copy of HrWebSettings. The copy
 * comes in through From and leaves through ToSettings, each time via a FormCopy.Of round trip.
 * Properties write straight through to it and raise PropertyChanged only when a value actually
 * changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Hr;

namespace Belsania.App.ViewModels;

/// <summary>The HR Web settings' values.</summary>
public sealed class HrWebForm : ObservableObject
{
    /// <summary>
    /// Never handed out directly; ToSettings returns a copy of it.
    /// </summary>
    private readonly HrWebSettings _value;

    public HrWebForm() : this(new HrWebSettings()) { }

    private HrWebForm(HrWebSettings value) => _value = value;

    public static HrWebForm From(HrWebSettings settings) => new(FormCopy.Of(settings));

    public HrWebSettings ToSettings() => FormCopy.Of(_value);

    public bool Enabled { get => _value.Enabled; set => SetProperty(_value.Enabled, value, _value, (s, v) => s.Enabled = v); }
    public string BaseUrl { get => _value.BaseUrl; set => SetProperty(_value.BaseUrl, value, _value, (s, v) => s.BaseUrl = v); }
    public string TenantCode { get => _value.TenantCode; set => SetProperty(_value.TenantCode, value, _value, (s, v) => s.TenantCode = v); }
    public string Secret { get => _value.Secret; set => SetProperty(_value.Secret, value, _value, (s, v) => s.Secret = v); }
    /// <summary>
    /// A nullable DateTime: two nulls count as equal, so clearing an already empty value raises no
    /// change.
    /// </summary>
    public DateTime? SendFrom { get => _value.SendFrom; set => SetProperty(_value.SendFrom, value, _value, (s, v) => s.SendFrom = v); }
    public bool SendDevicePunches { get => _value.SendDevicePunches; set => SetProperty(_value.SendDevicePunches, value, _value, (s, v) => s.SendDevicePunches = v); }
    public bool SendUsbPunches { get => _value.SendUsbPunches; set => SetProperty(_value.SendUsbPunches, value, _value, (s, v) => s.SendUsbPunches = v); }
    public bool SendCloudPunches { get => _value.SendCloudPunches; set => SetProperty(_value.SendCloudPunches, value, _value, (s, v) => s.SendCloudPunches = v); }
}
