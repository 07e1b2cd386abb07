namespace Belsania.App.Services;

/// <summary>The outcome of a download or an import.</summary>
public sealed record AttendanceResult(bool Succeeded, string Message);

/// <summary>How many waiting logs went where in the HR database.</summary>
public sealed record HrSendSummary(int SavedToTr, int SavedToPending, int Failed);

/// <summary>A summary, or the reason the HR database could not be used at all.</summary>
public sealed record HrSendResult(HrSendSummary? Summary, string? Error);

/// <summary>The outcome of an HR Web send.</summary>
public sealed record HrWebSendResult(string Message, bool HasProblems);
