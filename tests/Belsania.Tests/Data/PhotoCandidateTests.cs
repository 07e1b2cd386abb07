/*
 * Checks PhotoCandidate.ReadFolder, which inspects each file in a folder and matches its name to
 * an enroll ID in the store. The folder holds a good photo, a photo named by a user's name instead
 * of an ID, a file that is not a JPEG, an oversize JPEG and a .png. The result gives each file its
 * check and whether it can be uploaded.
 */
using Belsania.App.Services;
using Belsania.Core.Enrollment;
using Belsania.Data;
using Belsania.Data.Photos;

namespace Belsania.Tests.Data;

public class PhotoCandidateTests
{
    [Fact]
    public void Each_file_in_a_folder_is_checked()
    {
        var folder = TempFolder.Create();
        var store = new EnrollmentRepository(new AppPaths(TempFolder.Create()));
        store.SaveUsers([new EnrolledUser { EnrollId = "42", Name = "Ali" }]);
        // The data starts with the JPEG start-of-image marker FF D8 FF.
        byte[] jpeg = [0xFF, 0xD8, 0xFF, 0xE0, 1, 2];
        File.WriteAllBytes(Path.Combine(folder, "42.jpg"), jpeg);
        File.WriteAllBytes(Path.Combine(folder, "Ali.jpg"), jpeg);
        // These bytes start a PNG signature, so the .jpg extension alone does not pass the check.
        File.WriteAllBytes(Path.Combine(folder, "43.jpg"), [0x89, 0x50, 0x4E, 0x47]);
        // A JPEG header followed by TemplateSizes.FkBuffer zero bytes, which gives the TooLarge
        // check.
        File.WriteAllBytes(Path.Combine(folder, "44.jpg"), [.. jpeg, .. new byte[TemplateSizes.FkBuffer]]);
        File.WriteAllText(Path.Combine(folder, "45.png"), "");

        var found = PhotoCandidate.ReadFolder(folder, store);

        // Results come in file-name order, and 45.png does not appear. "43" and "44" have no
        // stored user, so UserName is null, and "Ali.jpg" does not name an ID.
        Assert.Equal(
            [("42.jpg", "42", "Ali", PhotoCheck.Ready, true), ("43.jpg", "43", null, PhotoCheck.NotJpeg, false), ("44.jpg", "44", null, PhotoCheck.TooLarge, false), ("Ali.jpg", null, null, PhotoCheck.NameNotEnrollId, false)],
            found.Select(c => (c.FileName, c.EnrollId, c.UserName, c.Check, c.CanUpload)));
    }
}
