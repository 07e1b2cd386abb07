/*
 * Nine credential kinds with fixed values 0 to 8; Fingerprint is the default.
 */
namespace Belsania.Core.Enrollment;

public enum CredentialKind
{
    Fingerprint = 0,
    Password = 1,
    Card = 2,
    Face = 3,
    PalmVein = 4,
    Iris = 5,
    Vein = 6,
    Photo = 7,
    VisibleFace = 8,
}
