/*
 * Runs device jobs through DeviceRunner and its client factory against device folders created by
 * StandInDevice, whose Punch method adds log lines. Each job is a function of IDeviceClient, and
 * Run blocks until the runner returns the job's result. The tests cover connection errors, the
 * clock, reading all or only new logs with temperatures, and writing, listing, reading and
 * deleting users across models and connection types. Each network device uses its own port, so
 * tests never share a folder.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using Belsania.Devices;
using Microsoft.Extensions.Logging.Abstractions;

namespace Belsania.Tests.Devices;

/// <summary>The device jobs through the program's own driver code, against the device stand-in.</summary>
public class DeviceJobTests
{
    /// <summary>
    /// NullLoggerFactory discards the clients' log output.
    /// </summary>
    private readonly DeviceRunner _runner = new(new DeviceClientFactory(NullLoggerFactory.Instance));
    private static readonly DateTime Morning = new(2026, 3, 2, 8, 1, 5);

    /// <summary>
    /// GetAwaiter().GetResult() lets synchronous tests run jobs and rethrows errors without
    /// wrapping them in an AggregateException.
    /// </summary>
    private T Run<T>(StandInDevice device, Func<IDeviceClient, T> job) => _runner.RunAsync(device.Config, job).GetAwaiter().GetResult();

    /// <summary>
    /// Each byte is i * 7 + seed wrapped to 8 bits, so seed 1 gives 1, 8, 15 and so on, and each
    /// seed gives a distinct pattern.
    /// </summary>
    private static byte[] Bytes(int length, int seed) => Enumerable.Range(0, length).Select(i => (byte)(i * 7 + seed)).ToArray();

    [Fact]
    public async Task A_device_that_does_not_answer_is_named_in_the_error()
    {
        // Nothing listens on local port 9, so the connection fails.
        var config = new DeviceConfig { Name = "Back door", Model = "F24", Host = "127.0.0.1", Port = 9 };

        var error = await Assert.ThrowsAsync<DeviceException>(() => _runner.RunAsync(config, c => c.GetTime()));

        // The error message names both the device and its endpoint.
        Assert.Contains("Could not connect to Back door (127.0.0.1:9)", error.Message);
    }

    [Fact]
    public void The_clock_is_read_and_set()
    {
        var device = StandInDevice.Network("F24", 6001);

        // The clock reading is allowed five seconds either side of the wall clock.
        Assert.InRange(Run(device, c => c.GetTime()), DateTime.Now.AddSeconds(-5), DateTime.Now.AddSeconds(5));
        // Setting and reading the clock in one job makes the read see the change.
        var set = Run(device, c => { c.SetTime(DateTime.Now.AddHours(-2)); return c.GetTime(); });
        Assert.InRange(set, DateTime.Now.AddHours(-2).AddSeconds(-5), DateTime.Now.AddHours(-2).AddSeconds(5));
    }

    [Fact]
    public void Logs_are_read_all_or_new_only_with_the_temperature_packed_in_the_in_out_mode()
    {
        var device = StandInDevice.Network("F24", 6002);
        device.Config.Id = 12;
        // An inOutMode of 0x0105 carries a temperature packed beside the in/out mode, which
        // TemplatureFromInOutMode is expected to unpack below.
        device.Punch("42", Morning, verifyMode: 3, inOutMode: 0x0105);
        device.Punch("43", Morning.AddMinutes(1));

        // The first new-only read returns both punches and the second returns none, so the device
        // must track what has already been read.
        var first = Run(device, c => c.ReadLogs(newOnly: true));
        Assert.Empty(Run(device, c => c.ReadLogs(newOnly: true)));
        device.Punch("44", Morning.AddMinutes(2));

        // The SourceKey "device:12" comes from Config.Id set above.
        Assert.Equal(("42", Morning, 3, 0x0105, "device:12"), (first[0].EnrollId, first[0].Timestamp, first[0].VerifyMode, first[0].InOutModeRaw, first[0].SourceKey));
        Assert.Equal(LogDecoding.TemperatureFromInOutMode(0x0105), first[0].Temperature);
        Assert.Equal(["44"], Run(device, c => c.ReadLogs(newOnly: true)).Select(l => l.EnrollId));
        // A full read returns all three punches regardless of earlier new-only reads.
        Assert.Equal(3, Run(device, c => c.ReadLogs(newOnly: false)).Count);
    }

    [Fact]
    public void An_f21_reads_its_own_temperature_over_usb()
    {
        // A USB device's folder is named after its machine number, here 7.
        var device = new StandInDevice(new DeviceConfig { Name = "Lobby", Model = "F21", Connection = ConnectionType.Usb, MachineNumber = 7 });
        device.Punch("5", Morning, temperature: 37);

        var log = Assert.Single(Run(device, c => c.ReadLogs(newOnly: false)));

        // On an F21 the temperature comes from the punch itself, so 37 is read back as 37m.
        Assert.Equal(37m, log.Temperature);
    }

    [Fact]
    public void An_f20_over_serial_reads_string_enroll_ids()
    {
        var device = new StandInDevice(new DeviceConfig { Name = "Yard", Model = "F20", Connection = ConnectionType.Serial, ComPort = 3 });
        device.Punch("A-17", Morning, verifyMode: 20);

        var log = Assert.Single(Run(device, c => c.ReadLogs(newOnly: false)));

        // The string ID is kept, verify mode 20 is named "Face", and a punch without a temperature
        // gives null.
        Assert.Equal(("A-17", "Face", null), (log.EnrollId, log.VerifyModeName, log.Temperature));
    }

    [Fact]
    public void Users_written_to_an_fk_device_are_listed_and_read_back_byte_exact()
    {
        var device = StandInDevice.Network("F24", 6003);
        var finger = Bytes(TemplateSizes.Fingerprint, 1);
        var photo = Bytes(5000, 2);
        var user = new EnrolledUser
        {
            EnrollId = "42", Name = "Ali Bin Abu", Role = UserRole.Role2,
            Credentials =
            [
                new() { Credential = new(CredentialKind.Fingerprint, 3), Data = finger, SourceFamily = DriverFamily.Fk },
                new() { Credential = new(CredentialKind.Card), Data = new byte[40], Password = 123456 },
                new() { Credential = new(CredentialKind.Face), Data = Bytes(100, 3), SourceFamily = DriverFamily.St },
                new() { Credential = new(CredentialKind.Photo), Data = photo },
            ],
        };

        // Write, list and read run as separate jobs, so each uses its own connection.
        var written = Run(device, c => c.WriteEnrollments([user]));
        var listed = Run(device, c => c.ListEnrollments());
        var read = Assert.Single(Run(device, c => c.ReadEnrollments()).Users);

        // One user is written with three of its four credentials, because the face template from
        // the St family is not uploaded.
        Assert.Equal((1, 3), (written.Users, written.Credentials));
        Assert.Equal(2, written.Issues.Count);
        Assert.Contains("different template format", written.Issues[0].Message);
        // An F24 has no Role2, so the user is downgraded to User and the change is reported.
        Assert.Contains("Role2 does not exist on F24; uploaded as User", written.Issues[1].Message);
        // The listing shows fingerprint slot 3, the card and the photo, with no face.
        Assert.Equal([new Credential(CredentialKind.Fingerprint, 3), new Credential(CredentialKind.Card), new Credential(CredentialKind.Photo)], listed.Select(e => e.Credential));
        Assert.Equal(("Ali Bin Abu", UserRole.User), (read.Name, read.Role));
        Assert.Equal(finger, read.Credentials.Single(c => c.Credential.Kind == CredentialKind.Fingerprint).Data);
        // The card's password survives the write and read.
        Assert.Equal(123456, read.Credentials.Single(c => c.Credential.Kind == CredentialKind.Card).Password);
        Assert.Equal(photo, read.Credentials.Single(c => c.Credential.Kind == CredentialKind.Photo).Data);
    }

    [Fact]
    public void A_photo_is_not_sent_to_a_model_without_photos()
    {
        var device = StandInDevice.Network("F23", 6004);
        var user = new EnrolledUser { EnrollId = "8", Credentials = [new() { Credential = new(CredentialKind.Photo), Data = [1, 2] }] };

        var written = Run(device, c => c.WriteEnrollments([user]));

        // The user's only credential is the photo, so no user counts as written.
        Assert.Equal(0, written.Users);
        Assert.Equal("Photo skipped: F23 does not store photos.", Assert.Single(written.Issues).Message);
    }

    [Fact]
    public void An_f20_keeps_string_ids_roles_names_and_a_photo_of_its_own()
    {
        var device = StandInDevice.Network("F20", 6005, "Yard");
        var finger = Bytes(TemplateSizes.Fingerprint, 4);
        var photo = Bytes(3000, 5);
        var user = new EnrolledUser
        {
            EnrollId = "A-17", Name = "Zoë Tan", Role = UserRole.Role2,
            Credentials =
            [
                new() { Credential = new(CredentialKind.Fingerprint, 15), Data = finger, SourceFamily = DriverFamily.St },
                new() { Credential = new(CredentialKind.Photo), Data = photo },
            ],
        };

        var written = Run(device, c => c.WriteEnrollments([user]));
        var read = Assert.Single(Run(device, c => c.ReadEnrollments()).Users);

        // An F20 accepts the St fingerprint, Role2 and the photo, so nothing is reported.
        Assert.Empty(written.Issues);
        Assert.Equal(("A-17", "Zoë Tan", UserRole.Role2), (read.EnrollId, read.Name, read.Role));
        // The fingerprint keeps its slot number 15.
        Assert.Equal(finger, read.Credentials.Single(c => c.Credential == new Credential(CredentialKind.Fingerprint, 15)).Data);
        Assert.Equal(photo, read.Credentials.Single(c => c.Credential.Kind == CredentialKind.Photo).Data);
    }

    [Fact]
    public void Deleting_removes_the_users_slots_and_reports_ids_the_device_does_not_hold()
    {
        var fk = StandInDevice.Network("F24", 6006);
        var st = StandInDevice.Network("F20", 6007);
        // The user has a fingerprint at the default slot and a photo, and is written to both an
        // F24 and an F20.
        var user = new EnrolledUser { EnrollId = "42", Credentials = [new() { Credential = new(CredentialKind.Fingerprint), Data = Bytes(10, 6) }, new() { Credential = new(CredentialKind.Photo), Data = [9] }] };
        Run(fk, c => c.WriteEnrollments([user]));
        Run(st, c => c.WriteEnrollments([user]));

        var fkResult = Run(fk, c => c.DeleteUsers(["42", "77"]));
        var stResult = Run(st, c => c.DeleteUsers(["42"]));

        // On the F24, one user and both of its credentials are removed. "77" was never written, so
        // it is reported.
        Assert.Equal((1, 2), (fkResult.Users, fkResult.Credentials));
        Assert.Equal(("77", "Not on this device."), (Assert.Single(fkResult.Issues).EnrollId, fkResult.Issues[0].Message));
        Assert.Equal(1, stResult.Users);
        Assert.Empty(Run(fk, c => c.ListEnrollments()));
        // Neither device holds anything after the delete.
        Assert.Empty(Run(st, c => c.ReadEnrollments()).Users);
    }
}
