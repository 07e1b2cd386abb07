using Belsania.Core.Devices;

namespace Belsania.Core.Enrollment;

/// <summary>
/// What the unit knows about someone: an id plus any subset of credentials.
/// One person commonly carries many (two fingerprints, a palm, their pass
/// card) — the model never assumes a single credential per id.
/// </summary>
public sealed class EnrolledUser
{
    public required string EnrollId { get; init; }
    public string Name { get; set; } = "";
    public UserRole Role { get; set; }
    public List<EnrolledCredential> Credentials { get; init; } = [];
}

/// <summary>
/// One credential plus its opaque template, kept byte-exact.
/// </summary>
public sealed class EnrolledCredential
{
    /// <summary>
    /// Paired with Data; the template is only valid for the matcher that produced it, see
    /// TemplateFormats.
    /// </summary>
    public required Credential Credential { get; init; }
    public required byte[] Data { get; init; }
    /// <summary>Numeric key sent with the credential.</summary>
    public int Password { get; init; }
    /// <summary>Which controller family this template was captured on. Null = unknown (assume native in place).</summary>
    public DriverFamily? SourceFamily { get; init; }
}

/// <summary>
/// Template-format compatibility: biometric templates are matcher-specific —
/// an ST-family fingerprint is not the same bytes as an FK one. Sending a
/// sourced credential to a different family would store bytes the target
/// matcher can't read (silently no longer recognizes the user, with
/// "success" everywhere). Passwords and cards are device-neutral and always
/// pass through.
/// </summary>
public static class TemplateFormats
{
    /// <summary>
    /// Photo, Password and Card are left out, so CanSend always lets them through.
    /// </summary>
    public static bool IsBiometric(CredentialKind kind) => kind is
        CredentialKind.Fingerprint or CredentialKind.Face or CredentialKind.PalmVein
        or CredentialKind.Iris or CredentialKind.Vein or CredentialKind.VisibleFace;

    /// <summary>
    /// Every non-ST family counts as one format, so FK models are mutually compatible and only an
    /// ST/non-ST pair is rejected.
    /// </summary>
    public static bool SameFormat(DriverFamily a, DriverFamily b) =>
        (a == DriverFamily.St) == (b == DriverFamily.St);

    /// <summary>
    /// Display name for messages; all non-ST families share one label.
    /// </summary>
    public static string FamilyName(DriverFamily family) => family == DriverFamily.St ? "F20" : "FK (F7–F25)";

    /// <summary>Would this credential be meaningful to a device in <paramref name="target"/>?</summary>
    public static bool CanSend(EnrolledCredential credential, DriverFamily target)
    {
        // Only a biometric with a known source family is checked; an unknown source is allowed on
        // the assumption that it is native to the target.
        if (!IsBiometric(credential.Credential.Kind) || credential.SourceFamily is not { } source)
            return true; // neutral, or provenance unknown (assume native in place)
        return SameFormat(source, target);
    }
}
