/*
 * Kinds of scheduled task; an unset value reads as LogDownload.
 */
namespace Belsania.Core.Scheduling;

public enum ScheduleKind
{
    LogDownload = 0,
    ClockSync = 1,
    CloudDownload = 2,
}
