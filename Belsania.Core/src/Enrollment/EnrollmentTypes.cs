namespace Belsania.Core.Enrollment;

/// <summary>Everything an enrollment read found.</summary>
public sealed class EnrollmentReadResult
{
    /// <summary>
    /// Each user is added at most once here; anything that could not be read goes into Issues
    /// rather than failing the whole read.
    /// </summary>
    public List<EnrolledUser> Users { get; } = new();
    public List<EnrollmentIssue> Issues { get; } = new();
}

/// <summary>Outcome of writing a restore archive to a device.</summary>
public sealed class EnrollmentWriteResult
{
    /// <summary>
    /// Users counts people written and Credentials counts individual templates, so Credentials can
    /// exceed Users.
    /// </summary>
    public int Users { get; set; }
    public int Credentials { get; set; }
    public List<EnrollmentIssue> Issues { get; } = new();
}

/// <summary>
/// Maximum template sizes the driver reads into, per credential kind, and the buffer sizes
/// used for a whole user.
/// </summary>
public static class TemplateSizes
{
    public const int Fingerprint = 1680, Face = 20080, PasswordOrCard = 40, PalmVein = 2008 * 10, VisibleFace = 40080, FkBuffer = 1004000, StBuffer = 40080;

    /// <summary>
    /// Kinds without a listed size give null, so callers must handle a missing buffer size rather
    /// than assume one.
    /// </summary>
    public static int? For(CredentialKind kind) => kind switch
    {
        CredentialKind.Fingerprint => Fingerprint,
        CredentialKind.Face => Face,
        CredentialKind.Password or CredentialKind.Card => PasswordOrCard,
        CredentialKind.PalmVein => PalmVein,
        CredentialKind.VisibleFace => VisibleFace,
        _ => null,
    };
}
