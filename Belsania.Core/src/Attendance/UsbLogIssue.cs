namespace Belsania.Core.Attendance;

/// <summary>A line of a USB file that could not be read, by its line number in the file.</summary>
public sealed record UsbLogIssue(int Line, string Message);
