namespace Belsania.Core.Jobs;

/// <summary>One recorded run of a job: a scheduled run or an operator's action.</summary>
public sealed class Job
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public DateTime Started { get; set; }

    /// <summary>Null while the job runs.</summary>
    public DateTime? Finished { get; set; }

    public JobResult Result { get; set; }
    public string Summary { get; set; } = string.Empty;
}
