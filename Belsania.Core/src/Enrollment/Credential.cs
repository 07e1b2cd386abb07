namespace Belsania.Core.Enrollment;

/// <summary>
/// How a subject identifies to the device, with an index.
/// </summary>
public readonly record struct Credential(CredentialKind Kind, int Index = 0)
{
    /// <summary>
    /// Card and fingerprint kinds append Index, e.g. "Card 2"; other kinds omit it.
    /// </summary>
    public override string ToString() => Kind switch
    {
        CredentialKind.Card or CredentialKind.Fingerprint => $"{Kind} {Index}",
        _ => Kind.ToString()
    };
}
