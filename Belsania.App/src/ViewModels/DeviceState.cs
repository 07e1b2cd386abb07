using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>
/// How a device card presents itself.
/// </summary>
public enum DeviceState
{
    /// <summary>Nobody has checked it yet.</summary>
    Unknown,

    /// <summary>A request is on its way.</summary>
    Checking,

    /// <summary>It answered.</summary>
    Online,

    /// <summary>A check or a job against it failed.</summary>
    Offline,
}
