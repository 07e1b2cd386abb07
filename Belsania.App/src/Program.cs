using System.Data.Common;
using System.Runtime.InteropServices;
using Belsania.App.Services;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;

namespace Belsania.App;

/// <summary>The headless start: no window, the timetable runs and its status is printed.</summary>
public static class Program
{
    public static Task Main(string[] args)
    {
        // The HR database providers the HR settings choose between by name. OLE DB, and so an
        // Access file, exists on Windows only.
        DbProviderFactories.RegisterFactory("Microsoft.Data.SqlClient", SqlClientFactory.Instance);
        if (OperatingSystem.IsWindows())
            DbProviderFactories.RegisterFactory("System.Data.OleDb", System.Data.OleDb.OleDbFactory.Instance);
        return RunAsync(args);
    }

    /// <summary>
    /// Runs until Ctrl+C or <paramref name="stop"/>. The data folder is <c>args[0]</c>, by default
    /// <c>LocalApplicationData/Belsania</c>; the settings live in <c>ApplicationData/Belsania</c>.
    /// </summary>
    public static async Task RunAsync(string[] args, CancellationToken stop = default)
    {
        var dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belsania");
        var settingsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Belsania");
        using var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true));
        using var app = new AppComposition(dataFolder, settingsFolder, new ConsoleDialogService(), loggerFactory);
        var logger = loggerFactory.CreateLogger("Belsania");
        logger.LogInformation("Belsania started. Data in {Data}, settings in {Settings}. Ctrl+C stops.", dataFolder, settingsFolder);

        app.ScheduleStatus.PropertyChanged += (_, _) =>
            logger.LogInformation("Schedule: {Status}", app.ScheduleStatus.Running ?? app.ScheduleStatus.Summary);
        app.Scheduler.Start();

        // Ctrl+C, or a service manager's stop, ends the run cleanly.
        using var stopped = CancellationTokenSource.CreateLinkedTokenSource(stop);
        using var interrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; stopped.Cancel(); });
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stopped.Cancel(); });
        try
        {
            await Task.Delay(Timeout.Infinite, stopped.Token);
        }
        catch (OperationCanceledException)
        {
        }
        logger.LogInformation("Belsania stopped.");
    }
}
