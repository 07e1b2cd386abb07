using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Belsania.App.ViewModels;

public abstract class PageViewModel : ObservableObject
{
    public abstract string Title { get; }

    /// <summary>
    /// Controls that show the page without a template display its title.
    /// </summary>
    public override string ToString() => Title;

    /// <summary>Called when the page becomes the selected one — load data / start polling here.</summary>
    public virtual Task ActivateAsync() => Task.CompletedTask;
}
