/*
 * Keeps the app's pages in a fixed list and tracks which one is selected. Selecting a page starts
 * that page's ActivateAsync without waiting for it to finish. The dashboard's ActivityRequested
 * event switches the selection to the activity page. OpenHelp adds a section anchor to the manual
 * address, chosen by the selected page's type, and opens it through the shell. If no browser can
 * be started, it shows an error dialog instead.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Belsania.App.Services;

namespace Belsania.App.ViewModels;

/// <summary>Root view-model: navigation pages + status bar info.</summary>
public partial class MainViewModel : ObservableObject
{
    /// <summary>The user manual; page sections are appended to it.</summary>
    public const string ManualUrl = "https://www.devicemanual.example/manual/device-manager/";

    /// <summary>The app version, read from the assembly's informational version.</summary>
    public string Version { get; } = "Version " + (typeof(MainViewModel).Assembly
        .GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), false)
        .OfType<System.Reflection.AssemblyInformationalVersionAttribute>().FirstOrDefault()?.InformationalVersion ?? "?");
    private readonly IDialogService _dialogs;

    public MainViewModel(
        DashboardViewModel dashboard,
        DevicesViewModel devices,
        LogsViewModel logs,
        EnrollmentViewModel enrollment,
        PhotosViewModel photos,
        EmployeesViewModel employees,
        ReportsViewModel reports,
        ActivityViewModel activity,
        SettingsViewModel settings,
        AppPaths paths,
        IDialogService dialogs)
    {
        _dialogs = dialogs;
        // The pages keep this insertion order, with the dashboard first and settings last.
        Pages = new ObservableCollection<PageViewModel>
        {
            dashboard,
            devices,
            logs,
            enrollment,
            photos,
            employees,
            reports,
            activity,
            settings,
        };
        DataDirectory = paths.DataDirectory;

        // An activity request from the dashboard jumps to the Activity page.
        dashboard.ActivityRequested += (_, _) => SelectedPage = activity;

        // This assignment goes through the generated property, so OnSelectedPageChanged fires and
        // activates the dashboard. It is set last so the page list and the event hook already
        // exist when that happens.
        SelectedPage = dashboard;
    }

    public ObservableCollection<PageViewModel> Pages { get; }

    public string DataDirectory { get; }

    [ObservableProperty]
    private PageViewModel? _selectedPage;

    /// <summary>
    /// Runs after every change to SelectedPage. The returned task is discarded, so the page switch
    /// does not wait for loading, and a null selection does nothing.
    /// </summary>
    partial void OnSelectedPageChanged(PageViewModel? value)
    {
        // Fire-and-forget view load.
        _ = value?.ActivateAsync();
    }

    [RelayCommand]
    private void OpenHelp()
    {
        // With Devices selected, this gives ManualUrl + "#devices". A page type with no case in
        // HelpSection gives the bare ManualUrl.
        var url = ManualUrl + HelpSection(SelectedPage);
        try
        {
            // UseShellExecute hands the address to the operating system, which opens it in the
            // default browser.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception)
        {
            // The dialog shows the base manual address, without the page's section anchor.
            _dialogs.Error("Help", "Couldn't open a web browser. The user manual is at:\n\n" + ManualUrl);
        }
    }

    /// <summary>The manual section for the page on screen — falls back to the manual's home page.</summary>
    private static string HelpSection(PageViewModel? page) => page switch
    {
        DashboardViewModel => "#dashboard",
        DevicesViewModel => "#devices",
        LogsViewModel => "#logs",
        EnrollmentViewModel => "#enrollment",
        PhotosViewModel => "#photos",
        EmployeesViewModel => "#employees",
        ReportsViewModel => "#reports",
        ActivityViewModel => "#activity",
        SettingsViewModel => "#settings",
        _ => "",
    };
}
