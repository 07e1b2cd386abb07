using Belsania.Core.Attendance;
using Belsania.Core.Hr;

namespace Belsania.Data;

/// <summary>A log as the store holds it: its store id and how far it got to HR.</summary>
public sealed record StoredLog(long Id, AttendanceLog Log, HrStatus HrStatus, HrWebStatus HrWebStatus);

/// <summary>How many stored logs wait for the HR database.</summary>
public sealed record HrStatusCounts(int NotSent, int Failed);
