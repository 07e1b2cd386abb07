/*
 * HR status codes 0 to 3, with Failed at 9 rather than 4.
 */
namespace Belsania.Core.Hr;

public enum HrStatus
{
    NotSent = 0,
    SavedToTr = 1,
    SavedToPending = 2,
    Skipped = 3,
    Failed = 9,
}
