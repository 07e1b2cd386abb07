using System.Text.Json;
using Belsania.App.Services;
using Belsania.Core.Devices;
using static Belsania.Data.LocalDatabase;

namespace Belsania.Data;

/// <summary>The devices set up in this app.</summary>
public sealed class DeviceRepository(AppPaths paths)
{
    public IReadOnlyList<DeviceConfig> GetAll()
    {
        using var db = Open(paths);
        using var reader = Command(db, "SELECT id, config FROM devices ORDER BY name COLLATE NOCASE, id").ExecuteReader();
        var devices = new List<DeviceConfig>();
        while (reader.Read())
        {
            var device = JsonSerializer.Deserialize<DeviceConfig>(reader.GetString(1), Json)!;
            device.Id = reader.GetInt64(0);
            devices.Add(device);
        }
        return devices;
    }

    /// <summary>Names compare trimmed and ignoring case; <paramref name="exceptId"/> is left out.</summary>
    public bool NameExists(string name, long exceptId) =>
        GetAll().Any(d => d.Id != exceptId && string.Equals(d.Name.Trim(), name.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>Inserts a device whose Id is 0, else updates it; returns its id.</summary>
    public long Save(DeviceConfig device)
    {
        using var db = Open(paths);
        var config = JsonSerializer.Serialize(device, Json);
        if (device.Id == 0)
            return (long)Command(db, "INSERT INTO devices (name, config) VALUES (@name, @config); SELECT last_insert_rowid();",
                ("@name", device.Name.Trim()), ("@config", config)).ExecuteScalar()!;
        Command(db, "UPDATE devices SET name = @name, config = @config WHERE id = @id",
            ("@name", device.Name.Trim()), ("@config", config), ("@id", device.Id)).ExecuteNonQuery();
        return device.Id;
    }

    /// <summary>False while logs of the device are stored: they would lose their device.</summary>
    public bool TryDelete(long id)
    {
        using var db = Open(paths);
        var logs = (long)Command(db, "SELECT COUNT(*) FROM logs WHERE source = 0 AND device_id = @id", ("@id", id)).ExecuteScalar()!;
        if (logs > 0) return false;
        Command(db, "DELETE FROM holdings WHERE device_id = @id; DELETE FROM devices WHERE id = @id", ("@id", id)).ExecuteNonQuery();
        return true;
    }
}
