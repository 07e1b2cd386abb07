/*
 * Job outcome values; Running is 0, so an unset value reads as Running.
 */
namespace Belsania.Core.Jobs;

public enum JobResult
{
    Running = 0,
    Succeeded = 1,
    Partial = 2,
    Failed = 3,
}
