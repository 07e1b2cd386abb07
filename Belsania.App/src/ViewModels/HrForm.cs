/*
 * Gives a view a change-notifying edit surface over its own copy of an HrSettings. From and
 * ToSettings both go through FormCopy.Of, so the caller's object and the form's object never share
 * state in either direction. Each property reads and writes straight through to that private copy.
 * ToSettings is how edits leave the form.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Belsania.Core.Hr;

namespace Belsania.App.ViewModels;

/// <summary>The HR database settings' values.</summary>
public sealed class HrForm : ObservableObject
{
    /// <summary>
    /// The only state the form has. The field is readonly, but its members change through the
    /// property setters, and it is never handed out itself.
    /// </summary>
    private readonly HrSettings _value;

    /// <summary>
    /// Starts from a new HrSettings's defaults; no copy is needed because nothing else holds this
    /// instance.
    /// </summary>
    public HrForm() : this(new HrSettings()) { }

    private HrForm(HrSettings value) => _value = value;

    /// <summary>
    /// Copying here means later edits in the form leave the caller's settings as they were;
    /// read-only properties are skipped by the JSON round trip, so only settable state comes
    /// across.
    /// </summary>
    public static HrForm From(HrSettings settings) => new(FormCopy.Of(settings));

    /// <summary>
    /// Returns a fresh copy each call, so edits made in the form afterwards do not reach an object
    /// already returned.
    /// </summary>
    public HrSettings ToSettings() => FormCopy.Of(_value);

    /// <summary>
    /// SetProperty compares old and new with default equality; when they are equal nothing is
    /// written and no PropertyChanged is raised, otherwise the lambda writes into _value and the
    /// event names this property. Every property below follows the same pattern.
    /// </summary>
    public bool Enabled { get => _value.Enabled; set => SetProperty(_value.Enabled, value, _value, (s, v) => s.Enabled = v); }
    public HrEngine Engine { get => _value.Engine; set => SetProperty(_value.Engine, value, _value, (s, v) => s.Engine = v); }
    public string Server { get => _value.Server; set => SetProperty(_value.Server, value, _value, (s, v) => s.Server = v); }
    public string Database { get => _value.Database; set => SetProperty(_value.Database, value, _value, (s, v) => s.Database = v); }
    public string User { get => _value.User; set => SetProperty(_value.User, value, _value, (s, v) => s.User = v); }
    public string Password { get => _value.Password; set => SetProperty(_value.Password, value, _value, (s, v) => s.Password = v); }
    public bool WindowsAuthentication { get => _value.WindowsAuthentication; set => SetProperty(_value.WindowsAuthentication, value, _value, (s, v) => s.WindowsAuthentication = v); }
    public string AccessFile { get => _value.AccessFile; set => SetProperty(_value.AccessFile, value, _value, (s, v) => s.AccessFile = v); }
    public TrTableLayout Layout { get => _value.Layout; set => SetProperty(_value.Layout, value, _value, (s, v) => s.Layout = v); }
    public bool TimeIncludesDate { get => _value.TimeIncludesDate; set => SetProperty(_value.TimeIncludesDate, value, _value, (s, v) => s.TimeIncludesDate = v); }
    public bool EzyMode { get => _value.EzyMode; set => SetProperty(_value.EzyMode, value, _value, (s, v) => s.EzyMode = v); }
    public bool CopyEmployeeInfo { get => _value.CopyEmployeeInfo; set => SetProperty(_value.CopyEmployeeInfo, value, _value, (s, v) => s.CopyEmployeeInfo = v); }
    public bool UsePendingTable { get => _value.UsePendingTable; set => SetProperty(_value.UsePendingTable, value, _value, (s, v) => s.UsePendingTable = v); }
}
