/*
 * Contract for talking to one configured device, disposable when done. It covers connecting and
 * disconnecting, taking a lock that is released by disposing the returned object, reading and
 * setting the device clock, and reading attendance logs. It also lists, reads, writes and deletes
 * enrollments, with optional progress messages and an optional string filter on reads.
 */
using Belsania.Core.Attendance;
using Belsania.Core.Enrollment;

namespace Belsania.Core.Devices;

public interface IDeviceClient : IDisposable
{
    DeviceConfig Config { get; }

    bool IsConnected { get; }

    void Connect();

    void Disconnect();

    IDisposable Lock();

    DateTime GetTime();

    void SetTime(DateTime time);

    IReadOnlyList<AttendanceLog> ReadLogs(bool newOnly);

    IReadOnlyList<DeviceEnrollmentEntry> ListEnrollments();

    EnrollmentReadResult ReadEnrollments(
        Func<string, bool>? include = null,
        IProgress<string>? progress = null
    );

    EnrollmentWriteResult WriteEnrollments(
        IReadOnlyList<EnrolledUser> users,
        IProgress<string>? progress = null
    );

    EnrollmentWriteResult DeleteUsers(
        IReadOnlyCollection<string> enrollIds,
        IProgress<string>? progress = null
    );
}
