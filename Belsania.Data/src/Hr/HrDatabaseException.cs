namespace Belsania.Data.Hr;

/// <summary>The HR database answered, but not as an HR database should (e.g. it has no TR table).</summary>
public sealed class HrDatabaseException(string message, Exception? inner = null) : Exception(message, inner);
