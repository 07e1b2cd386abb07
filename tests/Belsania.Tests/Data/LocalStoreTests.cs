/*
 * Tests the local repositories built over a temp folder: AttendanceLogRepository,
 * DeviceRepository, SettingsRepository and EnrollmentRepository. Logs are added without
 * duplicates, given HR and HR Web statuses, and queried with a WebScope. Devices are saved and can
 * only be deleted while no log refers to them. Settings are read back through a second repository,
 * and enrolled users and device holdings are saved and then summarised.
 */
using Belsania.App.Services;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using Belsania.Core.Hr;
using Belsania.Core.Scheduling;
using Belsania.Data;
using Belsania.Data.Hr;

namespace Belsania.Tests.Data;

public class LocalStoreTests
{
    /// <summary>
    /// Each test gets its own folder, so every store starts empty.
    /// </summary>
    private readonly AppPaths _paths = new(TempFolder.Create());
    private static readonly DateTime Day = new(2026, 3, 2, 8, 0, 0);

    /// <summary>
    /// Only Device logs carry a DeviceId. All logs share SourceRef and a base time, so duplicates
    /// are told apart only by source, enroll ID and minutes.
    /// </summary>
    private static AttendanceLog Log(string id, LogSource source = LogSource.Device, int minutes = 0) =>
        new() { Source = source, DeviceId = source == LogSource.Device ? 1 : null, EnrollId = id, Timestamp = Day.AddMinutes(minutes), SourceRef = "SN1", Temperature = 36.5m };

    [Fact]
    public void A_log_stored_twice_is_stored_once()
    {
        var logs = new AttendanceLogRepository(_paths);

        // Add returns how many logs were newly stored.
        Assert.Equal(2, logs.Add([Log("1"), Log("2")]));
        // The Device copies of "1" and "2" are duplicates, and only the UsbFile copy of "1"
        // differs by source, so one log is stored.
        Assert.Equal(1, logs.Add([Log("1"), Log("1", LogSource.UsbFile), Log("2")]));

        var stored = logs.Between(Day, Day.AddDays(1));
        Assert.Equal(3, stored.Count);
        // Temperature is kept, and new logs start as NotSent for both HR and HR Web.
        Assert.Equal((36.5m, HrStatus.NotSent, HrWebStatus.NotSent), (stored[0].Log.Temperature, stored[0].HrStatus, stored[0].HrWebStatus));
    }

    [Fact]
    public void Waiting_logs_are_picked_by_status_source_and_start()
    {
        var logs = new AttendanceLogRepository(_paths);
        // "4" is 60 minutes before Day, so it falls outside the WebScope start used below.
        logs.Add([Log("1"), Log("2", LogSource.UsbFile), Log("3", LogSource.Cloud), Log("4", minutes: -60)]);
        var stored = logs.Between(DateTime.MinValue, DateTime.MaxValue).ToDictionary(s => s.Log.EnrollId, s => s.Id);

        logs.SetHrStatus(stored["1"], HrStatus.SavedToTr);
        logs.SetHrStatus(stored["2"], HrStatus.Failed);
        logs.SetWebStatus(stored["2"], HrWebStatus.Sent);
        // The scope admits only Device and UsbFile logs at or after Day.
        var scope = new WebScope([LogSource.Device, LogSource.UsbFile], Day);

        // "1" is SavedToTr and drops out, while the Failed "2" still waits. "4" comes first
        // because it is an hour earlier than the others.
        Assert.Equal(["4", "2", "3"], logs.WaitingForHr().Select(s => s.Log.EnrollId));
        Assert.Equal(new HrStatusCounts(2, 1), logs.CountByHrStatus());
        // "2" is already Sent, "3" comes from the Cloud source and "4" is before the start, which
        // leaves "1".
        Assert.Equal(["1"], logs.WaitingForWeb(scope).Select(s => s.Log.EnrollId));
        Assert.Equal(1, logs.CountWebWaiting(scope));
        // A scope built from default HrWebSettings matches none of these logs.
        Assert.Empty(logs.WaitingForWeb(WebScope.FromSettings(new HrWebSettings())));
    }

    [Fact]
    public void Devices_are_saved_named_uniquely_and_kept_while_their_logs_are()
    {
        var devices = new DeviceRepository(_paths);
        var id = devices.Save(new DeviceConfig { Name = "Gate", Model = "F21", Host = "10.0.0.5", EnrollIdLength = 6 });
        var other = devices.Save(new DeviceConfig { Name = "Back" });
        new AttendanceLogRepository(_paths).Add([Log("1") with { DeviceId = id }]);

        // NameExists trims and ignores case, and it excludes the device with the given id, so a
        // device keeping its own name is not a clash.
        Assert.True(devices.NameExists(" gATE ", other));
        Assert.False(devices.NameExists("Gate", id));
        // GetAll returns devices ordered by name.
        Assert.Equal(["Back", "Gate"], devices.GetAll().Select(d => d.Name));
        Assert.Equal(("F21", 6), (devices.GetAll()[1].Model, devices.GetAll()[1].EnrollIdLength));
        // A log refers to Gate, so TryDelete refuses it, while Back has no logs and is deleted.
        Assert.False(devices.TryDelete(id));
        Assert.True(devices.TryDelete(other));
        Assert.Single(devices.GetAll());
    }

    [Fact]
    public void Settings_come_back_as_saved_and_as_defaults_when_nothing_was_saved()
    {
        var folder = TempFolder.Create();
        var settings = new SettingsRepository(folder);
        // Before anything is saved, HR is disabled, the cloud pad char is "0" and there are no USB
        // formats.
        Assert.Equal((false, "0"), (settings.LoadHr().Enabled, settings.LoadCloud().EnrollIdPadChar));
        Assert.Empty(settings.LoadUsbFormats());

        settings.SaveHr(new HrSettings { Enabled = true, Engine = HrEngine.Access, AccessFile = "hr.mdb" });
        settings.SaveSchedules(new ScheduleSettings { ClockSync = new() { Enabled = true, Time = new(3, 30, 0), Days = [DayOfWeek.Monday] } });
        settings.SaveUsbFormats([new UsbLogFormat { Name = "A", EnrollIdLength = 8 }]);
        // A second repository on the same folder must read what the first one saved.
        var again = new SettingsRepository(folder);

        Assert.Equal((true, HrEngine.Access, "hr.mdb"), (again.LoadHr().Enabled, again.LoadHr().Engine, again.LoadHr().AccessFile));
        Assert.Equal((new TimeSpan(3, 30, 0), DayOfWeek.Monday), (again.LoadSchedules().ClockSync.Time, again.LoadSchedules().ClockSync.Days.Single()));
        Assert.Equal(8, again.LoadUsbFormats().Single().EnrollIdLength);
        // HR Web was never saved, so it comes back with its defaults.
        Assert.False(again.LoadHrWeb().Enabled);
    }

    [Fact]
    public void Users_come_back_byte_exact_and_summaries_name_only_active_devices()
    {
        var store = new EnrollmentRepository(_paths);
        // The byte cast wraps, so the 1680 bytes run through 0 to 255 repeatedly.
        var template = Enumerable.Range(0, 1680).Select(i => (byte)i).ToArray();
        store.SaveUsers([new EnrolledUser { EnrollId = "42", Name = "Ali", Role = UserRole.Admin, Credentials =
        [
            new() { Credential = new(CredentialKind.Fingerprint, 1), Data = template, SourceFamily = DriverFamily.Fk },
            new() { Credential = new(CredentialKind.Fingerprint, 2), Data = [1] },
            new() { Credential = new(CredentialKind.Card), Data = new byte[40], Password = 99 },
        ] }]);
        // Device 1 holds "42" and "7", and device 2 holds "9".
        store.SetHoldings(1, [new("42", new(CredentialKind.Card), UserRole.Admin, true), new("7", new(CredentialKind.Face), UserRole.Role1, true)]);
        store.SetHoldings(2, [new("9", new(CredentialKind.Card), UserRole.User, true)]);

        // "5" is not stored, so only "42" comes back.
        var user = store.GetUsers(["42", "5"]).Single();
        // Only device 1 is passed, so "9" on device 2 is left out of the summaries.
        var summaries = store.Summaries([new DeviceConfig { Id = 1, Name = "Gate" }]);

        Assert.Equal(template, user.Credentials[0].Data);
        // A credential saved without SourceFamily comes back as null, and the card password 99 is
        // kept.
        Assert.Equal((DriverFamily.Fk, (DriverFamily?)null, 99), (user.Credentials[0].SourceFamily, user.Credentials[1].SourceFamily, user.Credentials[2].Password));
        // "7" sorts before "42" here, and it is known only from a device holding, not from the
        // store.
        Assert.Equal(["7", "42"], summaries.Select(s => s.EnrollId));
        Assert.Equal((false, UserRole.Role1, "Gate"), (summaries[0].InStore, summaries[0].Role, summaries[0].EnrolledOnText));
        // TemplatesText counts the fingerprints and names the other kinds, giving "2 fingerprints,
        // card".
        Assert.Equal((true, "Ali", "2 fingerprints, card"), (summaries[1].InStore, summaries[1].Name, summaries[1].TemplatesText));
    }
}
