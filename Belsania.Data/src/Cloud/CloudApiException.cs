namespace Belsania.Data.Cloud;

/// <summary>The cloud API could not be used; the message is a sentence for the operator.</summary>
public sealed class CloudApiException(string message, Exception? inner = null) : Exception(message, inner);
