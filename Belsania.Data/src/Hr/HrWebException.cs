namespace Belsania.Data.Hr;

/// <summary>HR Web could not be used; the message is a sentence for the operator.</summary>
public sealed class HrWebException(string message, Exception? inner = null) : Exception(message, inner);
