/*
 * Builds the program's whole object graph once from a data folder, a settings folder, a dialog
 * service and a logger factory. It makes the storage objects first, then the device-job wrapper
 * and the services over them, then the scheduler, then the page view models, and the main view
 * model last. Objects are shared rather than duplicated: the same repositories, DeviceJobs and
 * ScheduleStatus instances are passed to every consumer, so all pages and the scheduler see one
 * store and one device path. Each object is exposed as a property for the start code and for
 * tests.
 */
using Belsania.App.Services;
using Belsania.App.ViewModels;
using Belsania.Data;
using Belsania.Devices;
using Microsoft.Extensions.Logging;

namespace Belsania.App;

/// <summary>
/// Every repository, service and page of the program, each made once and joined the way the
/// program runs them. The start uses it, and so can a test.
/// </summary>
public sealed class AppComposition : IDisposable
{
    public AppComposition(string dataFolder, string settingsFolder, IDialogService dialogs, ILoggerFactory loggerFactory)
    {
        // Only the four data repositories take Paths; settings are kept apart under
        // settingsFolder.
        Paths = new AppPaths(dataFolder);
        Settings = new SettingsRepository(settingsFolder);
        Devices = new DeviceRepository(Paths);
        Logs = new AttendanceLogRepository(Paths);
        Jobs = new JobRepository(Paths);
        Enrollments = new EnrollmentRepository(Paths);

        // This one DeviceJobs instance carries every device operation for the attendance service,
        // the scheduler and the device pages. The logger factory feeds both the client factory and
        // the DeviceJobs logger.
        DeviceJobs = new DeviceJobs(new DeviceRunner(new DeviceClientFactory(loggerFactory)), loggerFactory.CreateLogger<DeviceJobs>());
        Attendance = new AttendanceService(DeviceJobs, Logs, Devices, Enrollments, Settings);
        Employees = new EmployeeService(Settings, Enrollments, Devices);
        // The same ScheduleStatus instance goes to the scheduler and to the dashboard, so whatever
        // the scheduler object sets on it is what the dashboard binds to.
        ScheduleStatus = new ScheduleStatus();
        Scheduler = new Scheduler(Settings, Devices, Logs, Attendance, DeviceJobs, Jobs, ScheduleStatus, loggerFactory.CreateLogger<Scheduler>());

        Dashboard = new DashboardViewModel(Devices, DeviceJobs, ScheduleStatus);
        DevicesPage = new DevicesViewModel(Devices, DeviceJobs, dialogs);
        LogsPage = new LogsViewModel(Logs, Devices, Settings, Attendance, dialogs);
        EnrollmentPage = new EnrollmentViewModel(Enrollments, Devices, DeviceJobs, dialogs);
        PhotosPage = new PhotosViewModel(Enrollments, Devices, DeviceJobs, dialogs);
        EmployeesPage = new EmployeesViewModel(Employees, dialogs);
        ReportsPage = new ReportsViewModel(Logs, Devices, Enrollments, dialogs);
        ActivityPage = new ActivityViewModel(Jobs);
        SettingsPage = new SettingsViewModel(Settings, dialogs);
        // Made last: selecting its first page activates the dashboard.
        Main = new MainViewModel(Dashboard, DevicesPage, LogsPage, EnrollmentPage, PhotosPage, EmployeesPage, ReportsPage, ActivityPage, SettingsPage, Paths, dialogs);
    }

    public AppPaths Paths { get; }
    public SettingsRepository Settings { get; }
    public DeviceRepository Devices { get; }
    public AttendanceLogRepository Logs { get; }
    public JobRepository Jobs { get; }
    public EnrollmentRepository Enrollments { get; }
    public DeviceJobs DeviceJobs { get; }
    public AttendanceService Attendance { get; }
    public EmployeeService Employees { get; }
    public ScheduleStatus ScheduleStatus { get; }
    public Scheduler Scheduler { get; }
    public DashboardViewModel Dashboard { get; }
    public DevicesViewModel DevicesPage { get; }
    public LogsViewModel LogsPage { get; }
    public EnrollmentViewModel EnrollmentPage { get; }
    public PhotosViewModel PhotosPage { get; }
    public EmployeesViewModel EmployeesPage { get; }
    public ReportsViewModel ReportsPage { get; }
    public ActivityViewModel ActivityPage { get; }
    public SettingsViewModel SettingsPage { get; }
    public MainViewModel Main { get; }

    /// <summary>
    /// Only the scheduler is disposed here; the logger factory and dialog service stay with the
    /// caller that passed them in.
    /// </summary>
    public void Dispose() => Scheduler.Dispose();
}
