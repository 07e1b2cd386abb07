/*
 * HR web status codes 0 to 3, with Failed set apart at 9.
 */
namespace Belsania.Core.Hr;

public enum HrWebStatus
{
    NotSent = 0,
    Sent = 1,
    AlreadyInHr = 2,
    Skipped = 3,
    Failed = 9,
}
