namespace Belsania.App.Services;

/// <summary>
/// The headless build's dialogs: messages are printed, and questions and paths are read from
/// standard input. An empty answer, or none, is no (or no path).
/// </summary>
public sealed class ConsoleDialogService : IDialogService
{
    public bool Confirm(string title, string message) =>
        Ask($"{title}: {message} [y/N]") is { } answer && answer.StartsWith("y", StringComparison.OrdinalIgnoreCase);

    public void Info(string title, string message) => Console.WriteLine($"{title}: {message}");

    public void Error(string title, string message) => Console.Error.WriteLine($"{title}: {message}");

    public string? PickFile(string title, string filter) => Ask($"{title} (path):");

    public string? PickFolder(string title, string? initialFolder = null) => Ask($"{title} (folder):");

    public string? SaveFile(string title, string filter, string defaultFileName) => Ask($"{title} (path, e.g. {defaultFileName}):");

    private static string? Ask(string prompt)
    {
        Console.WriteLine(prompt);
        var answer = Console.ReadLine()?.Trim();
        return string.IsNullOrEmpty(answer) ? null : answer;
    }
}
