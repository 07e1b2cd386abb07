/*
 * Keeps each settings class as one named section of a single JSON object in settings.json. A load
 * reads the whole file and deserializes one section. A save reads the whole file, replaces one
 * section and writes it all back, so the other sections survive. The lock orders these reads and
 * writes for this instance only.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;
using Belsania.Core.Scheduling;

namespace Belsania.Data;

/// <summary>
/// The operator's settings, one <c>settings.json</c> in the folder given, a section per settings
/// class. A missing file or section reads as the class defaults.
/// </summary>
public sealed class SettingsRepository(string folder)
{
    private readonly string _file = Path.Combine(folder, "settings.json");
    private readonly Lock _gate = new();

    public HrSettings LoadHr() => Load<HrSettings>("Hr");
    public void SaveHr(HrSettings settings) => Save("Hr", settings);
    public CloudSettings LoadCloud() => Load<CloudSettings>("Cloud");
    public void SaveCloud(CloudSettings settings) => Save("Cloud", settings);
    public HrWebSettings LoadHrWeb() => Load<HrWebSettings>("HrWeb");
    public void SaveHrWeb(HrWebSettings settings) => Save("HrWeb", settings);
    public ScheduleSettings LoadSchedules() => Load<ScheduleSettings>("Schedules");
    public void SaveSchedules(ScheduleSettings settings) => Save("Schedules", settings);
    public List<UsbLogFormat> LoadUsbFormats() => Load<List<UsbLogFormat>>("UsbFormats");
    /// <summary>
    /// ToList stores the formats as a JSON array, which LoadUsbFormats reads back as a List.
    /// </summary>
    public void SaveUsbFormats(IEnumerable<UsbLogFormat> formats) => Save("UsbFormats", formats.ToList());

    private T Load<T>(string section) where T : class, new()
    {
        lock (_gate)
            return ReadAll()[section]?.Deserialize<T>(LocalDatabase.Json) ?? new T();
    }

    private void Save<T>(string section, T value)
    {
        lock (_gate)
        {
            var all = ReadAll();
            all[section] = JsonSerializer.SerializeToNode(value, LocalDatabase.Json);
            Directory.CreateDirectory(folder);
            // The whole file is rewritten on every save.
            File.WriteAllText(_file, all.ToJsonString(LocalDatabase.Json));
        }
    }

    /// <summary>
    /// A file whose content is JSON null reads as an empty object.
    /// </summary>
    private JsonObject ReadAll() => File.Exists(_file) ? JsonNode.Parse(File.ReadAllText(_file))?.AsObject() ?? [] : [];
}
