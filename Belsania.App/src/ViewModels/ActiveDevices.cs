using System.Collections.ObjectModel;
using Belsania.Core.Devices;
using Belsania.Data;

namespace Belsania.App.ViewModels;

/// <summary>The device choice the pages that work on one device offer.</summary>
internal static class ActiveDevices
{
    /// <summary>Refills the list with the active devices; returns the one to select, the same device if it is still there.</summary>
    public static DeviceConfig? Reload(ObservableCollection<DeviceConfig> list, DeviceRepository devices, DeviceConfig? selected)
    {
        list.Clear();
        foreach (var device in devices.GetAll().Where(d => d.IsActive)) list.Add(device);
        return list.FirstOrDefault(d => d.Id == selected?.Id) ?? list.FirstOrDefault();
    }
}
