using Belsania.Core.Devices;

namespace Belsania.Core.Enrollment;

/// <summary>
/// The per-finger backup-number map for user-data downloads. The two
/// controller families number the same credentials differently —
/// silently corrupting cross-machine enrollment without it.
///
/// ST: a credential's backup number is <i>position</i>,
///   not identity — fingerprints 0–19, password 20, card 21, face 22,
///   palm veins 23–26, iris 27–29, finger veins 30–39, photo 40,
///   visible-light face 50.
/// FK family (F7–F25):
///   per-finger 0–9, password 10, card 11, face 12, palm veins
///   13–16, finger vein 20, visible-light face 30, photo 50.
/// </summary>
public static class BackupNumbers
{
    /// <summary>Null = the credential has no slot in this family.</summary>
    public static int? ToBackupNumber(DriverFamily family, Credential c) =>
        family == DriverFamily.St ? ToSt(c) : ToFk(c);

    /// <summary>
    /// Decoding is the inverse of ToBackupNumber for the same family; decoding with the other
    /// family's table misreads the slot, e.g. 21 is a card in ST but null in FK.
    /// </summary>
    public static Credential? FromBackupNumber(DriverFamily family, int backupNumber) =>
        family == DriverFamily.St ? FromSt(backupNumber) : FromFk(backupNumber);

    public static int? ToSt(Credential c) => c.Kind switch
    {
        CredentialKind.Fingerprint when c.Index is >= 0 and <= 19 => c.Index,
        CredentialKind.Password => 20,
        CredentialKind.Card => 21,
        CredentialKind.Face => 22,
        CredentialKind.PalmVein when c.Index is >= 0 and <= 3 => 23 + c.Index,
        CredentialKind.Iris when c.Index is >= 0 and <= 2 => 27 + c.Index,
        CredentialKind.Vein when c.Index is >= 0 and <= 9 => 30 + c.Index,
        CredentialKind.Photo => 40,
        CredentialKind.VisibleFace => 50,
        _ => null,
    };

    /// <summary>
    /// Arm order matters: the range arms (&lt;= 26, &lt;= 29, &lt;= 39) rely on the exact values
    /// 20–22 being matched first, so 23 reaches PalmVein index 0.
    /// </summary>
    public static Credential? FromSt(int n) => n switch
    {
        < 0 => null,
        <= 19 when n >= 0 => new Credential(CredentialKind.Fingerprint, n),
        20 => new Credential(CredentialKind.Password, 0),
        21 => new Credential(CredentialKind.Card, 0),
        22 => new Credential(CredentialKind.Face, 0),
        <= 26 => new Credential(CredentialKind.PalmVein, n - 23),
        <= 29 => new Credential(CredentialKind.Iris, n - 27),
        <= 39 => new Credential(CredentialKind.Vein, n - 30),
        40 => new Credential(CredentialKind.Photo, 0),
        50 => new Credential(CredentialKind.VisibleFace, 0),
        _ => null,
    };

    /// <summary>
    /// FK has a single finger-vein slot, so only vein index 0 maps; any other index and iris have
    /// no FK slot and return null.
    /// </summary>
    public static int? ToFk(Credential c) => c.Kind switch
    {
        CredentialKind.Fingerprint when c.Index is >= 0 and <= 9 => c.Index,
        CredentialKind.Password => 10,
        CredentialKind.Card => 11,
        CredentialKind.Face => 12,
        CredentialKind.PalmVein when c.Index is >= 0 and <= 3 => 13 + c.Index,
        CredentialKind.Vein when c.Index == 0 => 20,
        CredentialKind.VisibleFace => 30,
        CredentialKind.Photo => 50,
        _ => null,
    };

    /// <summary>
    /// Numbers 17–19, 21–29, 31–49 and above 50 hit no arm and give null; 13–16 decode to palm-vein
    /// indices 0–3.
    /// </summary>
    public static Credential? FromFk(int n) => n switch
    {
        < 0 => null,
        <= 9 when n >= 0 => new Credential(CredentialKind.Fingerprint, n),
        10 => new Credential(CredentialKind.Password, 0),
        11 => new Credential(CredentialKind.Card, 0),
        12 => new Credential(CredentialKind.Face, 0),
        <= 16 => new Credential(CredentialKind.PalmVein, n - 13),
        20 => new Credential(CredentialKind.Vein, 0),
        30 => new Credential(CredentialKind.VisibleFace, 0),
        50 => new Credential(CredentialKind.Photo, 0),
        _ => null,
    };
}
