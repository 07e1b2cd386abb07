using System.Text.Json;

namespace Belsania.App.ViewModels;

/// <summary>
/// Forms edit a copy of the settings they were made from and hand out another copy, so what a
/// command does to the settings it gets never reaches the form.
/// </summary>
internal static class FormCopy
{
    private static readonly JsonSerializerOptions Json = new() { IgnoreReadOnlyProperties = true };

    public static T Of<T>(T value) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(value, Json), Json)!;
}
