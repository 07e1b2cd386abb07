/*
 * Checks the pure rules for moving credentials and roles between device families. Backup numbers
 * must map a credential to a number and back in each family, and templates from another family are
 * held back. Roles are converted per family, and credentials print with or without their index.
 */
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;

namespace Belsania.Tests.Core;

public class EnrollmentRulesTests
{
    /// <summary>
    /// The same kind sits at different numbers per family: a card is 21 on ST but 11 on FK, and
    /// palm vein index 2 on ST is 25 while index 3 on FK is 16.
    /// </summary>
    [Theory]
    [InlineData(DriverFamily.St, CredentialKind.Fingerprint, 15, 15)]
    [InlineData(DriverFamily.St, CredentialKind.Card, 0, 21)]
    [InlineData(DriverFamily.St, CredentialKind.PalmVein, 2, 25)]
    [InlineData(DriverFamily.St, CredentialKind.Photo, 0, 40)]
    [InlineData(DriverFamily.Fk, CredentialKind.Card, 0, 11)]
    [InlineData(DriverFamily.Fk, CredentialKind.PalmVein, 3, 16)]
    [InlineData(DriverFamily.FkF21, CredentialKind.VisibleFace, 0, 30)]
    [InlineData(DriverFamily.Fk, CredentialKind.Photo, 0, 50)]
    public void Backup_numbers_go_both_ways_per_family(DriverFamily family, CredentialKind kind, int index, int number)
    {
        var credential = new Credential(kind, index);
        Assert.Equal(number, BackupNumbers.ToBackupNumber(family, credential));
        // The round trip must give back an equal Credential, so each listed number maps to exactly
        // one kind and index in its family.
        Assert.Equal(credential, BackupNumbers.FromBackupNumber(family, number));
    }

    [Fact]
    public void Credentials_without_a_slot_in_a_family_have_none()
    {
        // FK has no slot for fingerprint index 12 or for iris, and the numbers 21 on FK and 45 on
        // ST map back to nothing.
        Assert.Null(BackupNumbers.ToBackupNumber(DriverFamily.Fk, new Credential(CredentialKind.Fingerprint, 12)));
        Assert.Null(BackupNumbers.ToBackupNumber(DriverFamily.Fk, new Credential(CredentialKind.Iris)));
        Assert.Null(BackupNumbers.FromBackupNumber(DriverFamily.Fk, 21));
        Assert.Null(BackupNumbers.FromBackupNumber(DriverFamily.St, 45));
    }

    [Fact]
    public void Only_biometrics_from_the_other_template_family_are_held_back()
    {
        // Builds an enrolled credential with one byte of data, taken from the given family.
        EnrolledCredential From(CredentialKind kind, DriverFamily? source) =>
            new() { Credential = new Credential(kind), Data = [1], SourceFamily = source };

        // ST and FK biometrics are held back from each other. FK and FkF21 share fingerprint
        // templates, cards go anywhere, and a credential with no known source family is always
        // sent.
        Assert.False(TemplateFormats.CanSend(From(CredentialKind.Fingerprint, DriverFamily.St), DriverFamily.Fk));
        Assert.False(TemplateFormats.CanSend(From(CredentialKind.Face, DriverFamily.FkF21), DriverFamily.St));
        Assert.True(TemplateFormats.CanSend(From(CredentialKind.Fingerprint, DriverFamily.Fk), DriverFamily.FkF21));
        Assert.True(TemplateFormats.CanSend(From(CredentialKind.Card, DriverFamily.St), DriverFamily.Fk));
        Assert.True(TemplateFormats.CanSend(From(CredentialKind.Fingerprint, null), DriverFamily.St));
    }

    [Fact]
    public void Roles_keep_their_numbers_on_st_and_fold_to_user_or_admin_on_fk()
    {
        // Device role 7 reads as Role2 and 3 as User. Role2 goes back as 7 on ST but folds to 0 on
        // FK, while Admin becomes 1 on FkF21.
        Assert.Equal(UserRole.Role2, UserRoles.FromDevice(7));
        Assert.Equal(UserRole.User, UserRoles.FromDevice(3));
        Assert.Equal(7, UserRoles.ToDevice(UserRole.Role2, DriverFamily.St));
        Assert.Equal(0, UserRoles.ToDevice(UserRole.Role2, DriverFamily.Fk));
        Assert.Equal(1, UserRoles.ToDevice(UserRole.Admin, DriverFamily.FkF21));
    }

    /// <summary>
    /// Fingerprint and card print their index, with a card's index defaulting to 0, while a face
    /// prints only its kind even with index 1.
    /// </summary>
    [Fact]
    public void Card_and_fingerprint_credentials_show_their_index() =>
        Assert.Equal(("Fingerprint 3", "Card 0", "Face"), (new Credential(CredentialKind.Fingerprint, 3).ToString(), new Credential(CredentialKind.Card).ToString(), new Credential(CredentialKind.Face, 1).ToString()));
}
