namespace Belsania.App.Services;

/// <summary>
/// Asks the operator a question. A service cannot show a message box itself — it has no window —
/// so the view provides the implementation and a headless build can provide another.
/// </summary>
public interface IDialogService
{
    /// <summary>A yes/no question. Cancel and closing the box both count as no.</summary>
    bool Confirm(string title, string message);

    /// <summary>
    /// Tells the operator something that needs no answer.
    /// </summary>
    void Info(string title, string message);

    /// <summary>
    /// Reports a failure to the operator; like Info, it returns nothing to act on.
    /// </summary>
    void Error(string title, string message);

    /// <summary>Choose a file to open, or <c>null</c> if the operator changed their mind.</summary>
    string? PickFile(string title, string filter);

    /// <summary>Choose a folder, or <c>null</c> if none was chosen.</summary>
    string? PickFolder(string title, string? initialFolder = null);

    /// <summary>Choose a file to save, or <c>null</c> if the operator changed their mind.</summary>
    string? SaveFile(string title, string filter, string defaultFileName);
}
