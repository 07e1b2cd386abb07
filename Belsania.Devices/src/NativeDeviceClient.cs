/*
 * Wraps one attendance device reached through a native driver: it connects by network, USB or
 * serial port, reads and sets the clock, reads attendance logs, and reads, writes and deletes
 * enrolled users and their credentials. Every device operation first requires a positive driver
 * handle from Connect and turns any non-success driver result into a DeviceException through
 * Check. Operations that touch data take a counted lock that disables the device while they run
 * and enables it again when the outermost lock is released. Enrollment reads and deletes start
 * from ListRaw, which returns one row per stored slot, and ReadEnrollments groups those rows by
 * user id.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Belsania.Core.Attendance;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;
using Belsania.Devices.Native;

namespace Belsania.Devices;

/// <summary>
/// Connection to one device over the vendor driver.
/// </summary>
internal sealed class NativeDeviceClient : IDeviceClient
{
    private readonly INativeApi _api;
    private readonly IEnrollmentNative _enrollment;
    private readonly ILogger _logger;

    /// <summary>
    /// Driver handle for the open connection; 0 means disconnected, and any positive value is what
    /// a successful connect call returned.
    /// </summary>
    private int _handle;
    /// <summary>
    /// Number of Lock calls not yet released; Disconnect resets it to 0, so Unlocker instances
    /// disposed afterwards do nothing.
    /// </summary>
    private int _lockDepth;

    public NativeDeviceClient(
        DeviceConfig config,
        INativeApi api,
        IEnrollmentNative enrollment,
        ILogger logger)
    {
        _api = api;
        _enrollment = enrollment;
        _logger = logger;
        Config = config;
    }

    public DeviceConfig Config { get; }

    public bool IsConnected => _handle > 0;

    public void Connect()
    {
        // Connecting twice is a no-op, so a caller can call Connect before each use without
        // opening a second driver session.
        if (IsConnected)
        {
            return;
        }

        // Validation runs before any driver call, so a bad configuration fails with all of its
        // messages joined into one exception and the driver is never touched.
        var problems = Config.Validate();
        if (problems.Count > 0)
        {
            throw new DeviceException(string.Join(" ", problems));
        }

        // The validator above guarantees a licence for licensed drivers.
        var licenseCode = Config.EffectiveLicense!.Value;

        int result;
        try
        {
            // Each transport has its own driver entry point; all of them return a handle on
            // success and a value of 0 or less on failure, which the check below relies on.
            result = Config.Connection switch
            {
                ConnectionType.Network => _api.ConnectNet(
                    Config.MachineNumber,
                    ResolveIPv4(Config.Host),
                    Config.Port,
                    Config.TimeoutMs,
                    protocol: SdkResult.ProtocolTcp,
                    password: Config.Password,
                    license: licenseCode),
                ConnectionType.Usb => _api.ConnectUsb(Config.MachineNumber, licenseCode),
                ConnectionType.Serial => _api.ConnectComm(
                    Config.MachineNumber,
                    Config.ComPort,
                    Config.BaudRate,
                    licenseCode,
                    Config.TimeoutMs),
                _ => throw new DeviceException($"Unsupported connection type {Config.Connection}."),
            };
        }
        catch (DllNotFoundException ex)
        {
            // A missing driver library surfaces only when the first native call is made, so it is
            // reported here as a device error rather than escaping as a loader exception.
            throw new DeviceException($"Device driver DLL not found: {ex.Message}", inner: ex);
        }

        // Values of 0 and below are error codes, not handles; they are passed to the exception so
        // callers can see the driver's own code.
        if (result <= 0)
        {
            throw new DeviceException(
                $"Could not connect to {Config.Name} ({Config.DisplayAddress}): {SdkResult.Describe(result)}.",
                result);
        }

        _handle = result;
        _logger.LogInformation(
            "Connected to {Device} ({Address})",
            Config.Name,
            Config.DisplayAddress);
    }

    public void Disconnect()
    {
        if (!IsConnected)
        {
            return;
        }

        // A connection closed while locks are still held would leave the device disabled, so the
        // lock count is dropped and the device is enabled before the handle is released.
        if (_lockDepth > 0)
        {
            _lockDepth = 0;
            TryUnlock();
        }

        // The handle is cleared after the driver call so IsConnected turns false and any later
        // operation fails in EnsureConnected instead of using a stale handle.
        _api.Disconnect(_handle);
        _handle = 0;
        _logger.LogInformation("Disconnected from {Device}", Config.Name);
    }

    public IDisposable Lock()
    {
        // Example of nesting: ReadLogs inside a caller's own Lock gives depth 2; only the outer
        // call disabled the device, and only the outer dispose enables it again.
        EnsureConnected();

        // Only the first Lock disables the device; nested locks are counted
        // and the last Dispose re-enables it.
        if (_lockDepth == 0)
        {
            Check(_api.EnableDevice(_handle, enable: false), "lock the device");
        }

        // The depth is raised only after a successful disable, so a failed Check leaves the count
        // unchanged and nothing to release.
        _lockDepth++;
        return new Unlocker(this);
    }

    public DateTime GetTime()
    {
        EnsureConnected();
        Check(_api.GetDeviceTime(_handle, out var time), "read the device clock");
        return time;
    }

    public void SetTime(DateTime time)
    {
        EnsureConnected();
        Check(_api.SetDeviceTime(_handle, time), "set the device clock");
    }

    public IReadOnlyList<AttendanceLog> ReadLogs(bool newOnly)
    {
        EnsureConnected();
        using (Lock())
        {
            // Loading the log set is a separate step from reading it; the end and none codes both
            // mean the device has no matching logs, which is returned as an empty list rather than
            // an error.
            var loadResult = _api.LoadGeneralLogData(_handle, newOnly);
            if (loadResult is SdkResult.DataArrayEnd or SdkResult.DataArrayNone)
            {
                return [];
            }

            Check(loadResult, "load logs");
            // Reading starts after a successful load; ReadNextLog then returns one record per call
            // until an end or none code.
            _api.BeginLogRead(_handle);

            var model = Config.ModelInfo;
            var logs = new List<AttendanceLog>();
            while (true)
            {
                var result = _api.ReadNextLog(_handle, out var raw);
                if (result is SdkResult.DataArrayNone or SdkResult.DataArrayEnd)
                {
                    break;
                }

                // Any other non-success result aborts the whole read, and the message carries the
                // one-based number of the record that failed.
                Check(result, $"read log record {logs.Count + 1}");

                // FromOADate converts an OLE Automation date, a count of days since 30 December
                // 1899, so a raw value of 1.5 becomes noon on 31 December 1899.
                logs.Add(new AttendanceLog
                {
                    DeviceId = Config.Id,
                    EnrollId = raw.EnrollId,
                    Timestamp = DateTime.FromOADate(raw.OaDate),
                    VerifyMode = raw.VerifyMode,
                    InOutModeRaw = raw.InOutMode,

                    // Temperature is often packed into mode_in_out rather than
                    // the log statement's own field, depending on firmware.
                    Temperature = model.TemperatureInInOutMode
                        ? LogDecoding.TemperatureFromInOutMode(raw.InOutMode)
                        : model.TemperatureLog ? raw.Temperature : null,
                });
            }

            _logger.LogInformation(
                "Read {Count} logs from {Device} (newOnly={NewOnly})",
                logs.Count,
                Config.Name,
                newOnly);

            return logs;
        }
    }

    /// <summary>
    /// Disposing a client disconnects it, which also re-enables a device left disabled by
    /// unreleased locks.
    /// </summary>
    public void Dispose() => Disconnect();

    private void EnsureConnected()
    {
        if (!IsConnected)
        {
            throw new DeviceException($"{Config.Name} is not connected.");
        }
    }

    /// <summary>
    /// Only the success code passes; end and none codes throw here too, so callers that expect them
    /// must test for them before calling Check.
    /// </summary>
    private void Check(int result, string action)
    {
        if (result != SdkResult.Success)
        {
            throw new DeviceException(
                $"Could not {action} on {Config.Name}: {SdkResult.Describe(result)}.",
                result);
        }
    }

    private void Release()
    {
        // A guard for releases after Disconnect has already cleared the count, so the depth never
        // goes negative.
        if (_lockDepth == 0)
        {
            return;
        }

        _lockDepth--;
        // The device is enabled again only when the last lock goes away and a handle still exists,
        // since there is nothing to enable once disconnected.
        if (_lockDepth == 0 && IsConnected)
        {
            TryUnlock();
        }
    }

    private void TryUnlock()
    {
        // Failure to re-enable is logged, not thrown, because this runs from Dispose and
        // Disconnect, where an exception would hide the original error or stop the disconnect.
        var result = _api.EnableDevice(_handle, enable: true);
        if (result != SdkResult.Success)
        {
            _logger.LogWarning(
                "Could not unlock {Device}: {Error}",
                Config.Name,
                SdkResult.Describe(result));
        }
    }

    /// <summary>
    /// Resolves a host name to an IPv4 address.
    /// </summary>
    private static string ResolveIPv4(string host)
    {
        host = host.Trim();
        // A literal address of either family is returned in its normal text form without a lookup;
        // only host names go through the IPv4 filter below.
        if (IPAddress.TryParse(host, out var address))
        {
            return address.ToString();
        }

        try
        {
            var addresses = Dns.GetHostAddresses(host);
            // The first IPv4 result wins, and IPv6-only answers fail with a message rather than a
            // null address.
            var ipv4 = addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            return ipv4?.ToString()
                ?? throw new DeviceException($"Host name '{host}' has no IPv4 address.");
        }
        catch (SocketException ex)
        {
            // Resolution failures are rethrown as device errors so Connect reports every problem
            // through one exception type.
            throw new DeviceException($"Could not resolve host name '{host}': {ex.Message}", inner: ex);
        }
    }

    // --- Enrollments ---

    public IReadOnlyList<DeviceEnrollmentEntry> ListEnrollments()
    {
        EnsureConnected();
        using (Lock())
        {
            var family = Config.ModelInfo.Family;
            var result = new List<DeviceEnrollmentEntry>();
            // Each raw row is one stored slot, so a user holding two fingerprints and a card
            // yields three entries in the list.
            foreach (var raw in ListRaw())
            {
                // Rows whose slot number has no mapping for this driver family are logged and left
                // out rather than failing the whole listing.
                if (ToCredential(raw.BackupNumber, family) is not { } credential)
                {
                    _logger.LogWarning(
                        "{Device}: unknown backup number {Backup} for {Id}",
                        Config.Name, raw.BackupNumber, raw.EnrollId
                    );
                    continue;
                }

                result.Add(new DeviceEnrollmentEntry(raw.EnrollId, credential, UserRoles.FromDevice(raw.Privilege), raw.Enabled));
            }

            return result;
        }
    }

    public EnrollmentReadResult ReadEnrollments(Func<string, bool>? include = null, IProgress<string>? progress = null)
    {
        EnsureConnected();
        using (Lock())
        {
            var family = Config.ModelInfo.Family;
            var result = new EnrollmentReadResult();
            var buffer = new byte[_enrollment.TemplateBufferSize];

            // Grouping by id merges a user's slot rows into one EnrolledUser; the role starts from
            // the first row's privilege and is replaced by the privilege of each template read
            // afterwards.
            foreach (var group in ListRaw().GroupBy(e => e.EnrollId))
            {
                var enrollId = group.Key;
                // The filter runs before any template, name or photo call, so excluded users cost
                // nothing beyond the listing.
                if (include != null && !include(enrollId))
                {
                    continue;
                }

                progress?.Report($"Reading user {enrollId}");
                var user = new EnrolledUser { EnrollId = enrollId, Role = UserRoles.FromDevice(group.First().Privilege) };

                // One buffer is shared by every read and cleared before each one, so data from the
                // previous slot cannot leak into a shorter template.
                foreach (var entry in group)
                {
                    ReadCredential(user, entry, family, buffer, result.Issues);
                }

                // Names live in a separate store, not in the template.
                if (_enrollment.GetUserName(_handle, enrollId, out var name) == SdkResult.Success)
                {
                    user.Name = name;
                }

                // On TETRA devices the photo is not always listed with the
                // user's slots, so ask for it directly when none was read.
                if (family == DriverFamily.St &&
                    !user.Credentials.Any(c => c.Credential.Kind == CredentialKind.Photo) &&
                    _enrollment.GetPhoto(_handle, enrollId, out var photo) == SdkResult.Success &&
                    photo.Length > 0)
                {
                    user.Credentials.Add(new EnrolledCredential
                    {
                        Credential = new Credential(CredentialKind.Photo),
                        Data = photo,
                    });
                }

                result.Users.Add(user);
            }

            _logger.LogInformation(
                "Read {Users} users from {Device} ({Issues} issues)",
                result.Users.Count,
                Config.Name,
                result.Issues.Count);

            return result;
        }
    }

    public EnrollmentWriteResult WriteEnrollments(
        IReadOnlyList<EnrolledUser> users,
        IProgress<string>? progress = null)
    {
        EnsureConnected();
        // The using declaration keeps the device locked to the end of the method, including the
        // final save.
        using var disposable = Lock();

        var model = Config.ModelInfo;
        var family = model.Family;
        var result = new EnrollmentWriteResult();
        var buffer = new byte[_enrollment.TemplateBufferSize];

        foreach (var user in users)
        {
            progress?.Report($"Writing user {user.EnrollId}");

            var sent = 0;
            // The privilege is computed once per user and sent with every template slot written
            // for that user.
            var privilege = UserRoles.ToDevice(user.Role, family);
            foreach (var credential in user.Credentials)
            {
                // Templates from another SDK family cannot be reused here.
                if (!TemplateFormats.CanSend(credential, family))
                {
                    result.Issues.Add(new EnrollmentIssue(
                        user.EnrollId,
                        $"{credential.Credential} skipped: it was enrolled on an " +
                        $"{TemplateFormats.FamilyName(credential.SourceFamily!.Value)} device " +
                        $"and {model.Code} uses a different template format. Enroll it on this device instead."));
                    continue;
                }

                if (credential.Credential.Kind == CredentialKind.Photo)
                {
                    // TETRA devices always take photos; other models only when they support them.
                    if (family != DriverFamily.St && !model.SupportsPhoto)
                    {
                        result.Issues.Add(new EnrollmentIssue(
                            user.EnrollId,
                            "Photo skipped: " + model.Code + " does not store photos."));
                        continue;
                    }

                    // Photos go through their own call and never reach the template buffer or the
                    // slot mapping below.
                    var photoResult = _enrollment.SetPhoto(_handle, user.EnrollId, credential.Data);
                    if (photoResult == SdkResult.Success)
                    {
                        sent++;
                    }
                    else
                    {
                        result.Issues.Add(new EnrollmentIssue(
                            user.EnrollId,
                            "Photo not written: " + SdkResult.Describe(photoResult) + "."));
                    }

                    continue;
                }

                // Credentials with no slot on this family are reported and skipped; they do not
                // stop the other credentials of the same user.
                if (BackupNumbers.ToBackupNumber(family, credential.Credential) is not { } backupNumber)
                {
                    result.Issues.Add(new EnrollmentIssue(
                        user.EnrollId,
                        $"{credential.Credential} skipped: no matching slot on {model.Code}."));
                    continue;
                }

                // The device itself is asked whether it supports the slot, so a model lacking,
                // say, face templates reports an issue instead of a driver error.
                if (!_enrollment.IsSupported(_handle, backupNumber))
                {
                    result.Issues.Add(new EnrollmentIssue(
                        user.EnrollId,
                        $"{credential.Credential} skipped: not supported by this device."));
                    continue;
                }

                Array.Clear(buffer);
                // The template is copied into a zeroed buffer of the driver's fixed size: a
                // 400-byte template in a 1,000-byte buffer leaves 600 zero bytes, and longer data
                // is cut to the buffer length.
                credential.Data.AsSpan(0, Math.Min(credential.Data.Length, buffer.Length)).CopyTo(buffer);

                var writeResult = _enrollment.PutEnrollData(
                    _handle, user.EnrollId, backupNumber, privilege, buffer, credential.Password);

                if (writeResult == SdkResult.Success)
                {
                    sent++;
                }
                else
                {
                    result.Issues.Add(new EnrollmentIssue(
                        user.EnrollId,
                        $"{credential.Credential} not written: {SdkResult.Describe(writeResult)}."));
                }
            }

            // A user counts as written only when at least one credential reached the device; the
            // name and the role notice are skipped for users with nothing sent.
            if (sent > 0)
            {
                // Roles beyond User and Admin exist only on TETRA devices;
                // elsewhere the user is uploaded as an ordinary user.
                if (family != DriverFamily.St && user.Role is not (UserRole.User or UserRole.Admin))
                {
                    result.Issues.Add(new EnrollmentIssue(
                        user.EnrollId,
                        $"{user.Role} does not exist on {model.Code}; uploaded as User."));
                }

                if (!string.IsNullOrWhiteSpace(user.Name))
                {
                    var nameResult = _enrollment.SetUserName(_handle, user.EnrollId, user.Name);
                    if (nameResult != SdkResult.Success)
                    {
                        result.Issues.Add(new EnrollmentIssue(
                            user.EnrollId,
                            "Name not set: " + SdkResult.Describe(nameResult) + "."));
                    }
                }

                // Users and credentials are tallied separately, so three users with two accepted
                // credentials each give Users 3 and Credentials 6.
                result.Users++;
                result.Credentials += sent;
            }
        }

        progress?.Report("Saving on device");
        // Saving happens once after all users are sent; if it fails the method throws and the
        // collected issues are not returned.
        var saveResult = _enrollment.SaveEnrollData(_handle);
        if (saveResult != SdkResult.Success)
        {
            throw new DeviceException($"{Config.Name} did not save the uploaded users: {SdkResult.Describe(saveResult)}.", saveResult);
        }

        _logger.LogInformation(
            "Wrote {Users} users ({Credentials} credentials) to {Device}",
            result.Users,
            result.Credentials,
            Config.Name);

        return result;
    }

    public EnrollmentWriteResult DeleteUsers(
        IReadOnlyCollection<string> enrollIds,
        IProgress<string>? progress = null)
    {
        EnsureConnected();
        using (Lock())
        {
            var result = new EnrollmentWriteResult();
            // The slot lookup is built only when the device has a photo slot; without one the
            // driver is called with an empty slot list for each id.
            var installed = _enrollment.PhotoBackupNumber is null
                ? null
                : ListRaw().ToLookup(e => e.EnrollId, e => e.BackupNumber);

            foreach (var enrollId in enrollIds)
            {
                progress?.Report($"Deleting user {enrollId}");

                // When the device has a photo slot, delete only the slots the
                // user actually holds.
                var backups = installed?[enrollId].ToList() ?? [];
                // A lookup returns an empty sequence for unknown ids, which is how a user missing
                // from the device is detected here.
                if (installed is not null && backups.Count == 0)
                {
                    result.Issues.Add(new EnrollmentIssue(enrollId, "Not on this device."));
                    continue;
                }

                var deleteResult = _enrollment.DeleteUser(_handle, enrollId, backups);
                if (deleteResult == SdkResult.Success)
                {
                    result.Users++;
                    // Credentials counts the slots removed, which is 0 for every deleted user when
                    // no slot lookup was built.
                    result.Credentials += backups.Count;
                }
                else
                {
                    result.Issues.Add(new EnrollmentIssue(enrollId, "Not deleted: " + SdkResult.Describe(deleteResult) + "."));
                }
            }

            _logger.LogInformation("Deleted {Users} users from {Device}", result.Users, Config.Name);
            return result;
        }
    }

    /// <summary>
    /// Reads one credential. Slots at or above the photo slot are read as a
    /// photo. On TETRA devices a fingerprint in slots 0-9 that cannot be read
    /// is retried at the same slot plus 10.
    /// </summary>
    private void ReadCredential(
        EnrolledUser user,
        RawEntry entry,
        DriverFamily family,
        byte[] buffer,
        List<EnrollmentIssue> issues)
    {
        var enrollId = entry.EnrollId;

        // Any slot number at or above the photo slot is read as the photo, whatever the slot
        // mapping would say, and the method ends there.
        if (_enrollment.PhotoBackupNumber is { } photoSlot && entry.BackupNumber >= photoSlot)
        {
            var photoResult = _enrollment.GetPhoto(_handle, enrollId, out var photo);
            if (photoResult == SdkResult.Success && photo.Length > 0)
            {
                user.Credentials.Add(new EnrolledCredential
                {
                    Credential = new Credential(CredentialKind.Photo),
                    Data = photo,
                });
            }
            else
            {
                issues.Add(new EnrollmentIssue(enrollId, "Photo not read: " + SdkResult.Describe(photoResult) + "."));
            }

            return;
        }

        if (ToCredential(entry.BackupNumber, family) is not { } credential)
        {
            issues.Add(new EnrollmentIssue(enrollId, $"Unknown slot {entry.BackupNumber} skipped."));
            return;
        }

        // Photos are only read through the device's photo slot.
        if (credential.Kind == CredentialKind.Photo)
        {
            return;
        }

        // The expected length decides how many bytes of the driver buffer become the stored
        // template; kinds without a known length are reported instead of read.
        if (TemplateSizes.For(credential.Kind) is not { } length)
        {
            issues.Add(new EnrollmentIssue(enrollId, $"{credential} skipped: this app does not handle that template type yet."));
            return;
        }

        var backupNumber = entry.BackupNumber;
        Array.Clear(buffer);
        var result = _enrollment.GetEnrollData(_handle, enrollId, backupNumber, out var privilege, buffer, out var password);

        // Example: fingerprint slot 3 fails on a TETRA device, so slot 13 is tried; on success the
        // credential is recorded as slot 13, and on failure the original error is reported.
        if (result != SdkResult.Success && family == DriverFamily.St && credential.Kind == CredentialKind.Fingerprint && backupNumber < 10)
        {
            Array.Clear(buffer);
            var retryResult = _enrollment.GetEnrollData(_handle, enrollId, backupNumber + 10, out privilege, buffer, out password);
            if (retryResult == SdkResult.Success)
            {
                result = retryResult;
                credential = new Credential(CredentialKind.Fingerprint, backupNumber + 10);
            }
        }

        if (result != SdkResult.Success)
        {
            issues.Add(new EnrollmentIssue(enrollId, $"{credential} not read: {SdkResult.Describe(result)}."));
            return;
        }

        // Each successful read overwrites the user's role, so with several templates the privilege
        // of the last one read is kept.
        user.Role = UserRoles.FromDevice(privilege);
        // Only the first length bytes are copied out of the shared buffer, giving each credential
        // its own array that later reads cannot change.
        user.Credentials.Add(new EnrolledCredential
        {
            Credential = credential,
            Data = buffer.AsSpan(0, length).ToArray(),
            Password = password,
            SourceFamily = family,
        });
    }

    private List<RawEntry> ListRaw()
    {
        var entries = new List<RawEntry>();
        // Listing runs as a cursor on the driver side: BeginUserList starts it and NextUser
        // returns one slot row per call until an end or none code.
        var begin = _enrollment.BeginUserList(_handle);

        // No users enrolled is a normal, empty answer.
        if (begin is SdkResult.DataArrayEnd or SdkResult.DataArrayNone)
        {
            return entries;
        }

        Check(begin, "list enrolled users");
        while (true)
        {
            var result = _enrollment.NextUser(_handle, out var enrollId, out var backup, out var privilege, out var enabled);
            if (result is SdkResult.DataArrayEnd or SdkResult.DataArrayNone)
            {
                break;
            }

            // The one-based row number in the message counts only rows kept so far, since rows
            // without an id are not added.
            Check(result, $"list enrolled user {entries.Count + 1}");

            // A row with no user id carries no credential.
            if (enrollId.Length > 0)
            {
                entries.Add(new RawEntry(enrollId, backup, privilege, enabled));
            }
        }

        return entries;
    }

    /// <summary>
    /// Slot numbers mean different credentials on different driver families, so the family is
    /// always passed with the number.
    /// </summary>
    private static Credential? ToCredential(int backupNumber, DriverFamily family) => BackupNumbers.FromBackupNumber(family, backupNumber);

    /// <summary>
    /// One slot row from the device listing; a user appears once for each slot they hold.
    /// </summary>
    private readonly record struct RawEntry(string EnrollId, int BackupNumber, int Privilege, bool Enabled);

    /// <summary>
    /// Returned by <see cref="Lock"/>. Disposing the outermost one re-enables
    /// the device.
    /// </summary>
    private sealed class Unlocker(NativeDeviceClient client) : IDisposable
    {
        /// <summary>
        /// Guards against double disposal, so one Unlocker lowers the lock depth at most once.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            client.Release();
        }
    }
}
