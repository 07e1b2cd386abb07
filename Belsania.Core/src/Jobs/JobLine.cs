namespace Belsania.Core.Jobs;

/// <summary>One line of a job's log.</summary>
public sealed class JobLine
{
    /// <summary>
    /// When the line was written; it is not tied to any punch time.
    /// </summary>
    public DateTime At { get; set; }

    public bool IsError { get; set; }

    public string Message { get; set; } = string.Empty;
}
