namespace Belsania.App.ViewModels;

/// <summary>
/// A stand-in page that shows a title and a description.
/// </summary>
public sealed class PlaceholderViewModel : PageViewModel
{
    /// <summary>
    /// HelpSection has no case for this type, so help opens the manual's home page.
    /// </summary>
    public PlaceholderViewModel(string title, string description)
    {
        Title = title;
        Description = description;
    }

    public override string Title { get; }
    public string Description { get; }
}
