/*
 * Drives the enrollment and photos pages end to end. The first test seeds two users on Gate,
 * scans, downloads one into the store and uploads it to Back. It then deletes that user from Back
 * and checks that Back's own list is empty. The second test reads a folder with one photo named
 * after an enroll id and one not, uploads the ticked row, and checks that the device got the bytes
 * unchanged.
 */
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;

namespace Belsania.Tests.App;

public class EnrollmentPagesTests : IDisposable
{
    private readonly TestApp _app = new();
    private Belsania.App.ViewModels.EnrollmentViewModel Page => _app.Composition.EnrollmentPage;

    public void Dispose() => _app.Dispose();

    /// <summary>
    /// A user with one fingerprint whose bytes all equal seed, so the two seeded users differ.
    /// </summary>
    private static EnrolledUser User(string id, string name, byte seed) => new()
    {
        EnrollId = id, Name = name,
        Credentials = [new() { Credential = new(CredentialKind.Fingerprint), Data = Enumerable.Repeat(seed, TemplateSizes.Fingerprint).ToArray(), SourceFamily = DriverFamily.Fk }],
    };

    [Fact]
    public async Task Users_are_scanned_downloaded_uploaded_to_another_device_and_deleted()
    {
        var gate = _app.AddDevice("F24", 6501);
        var back = _app.AddDevice("F21", 6502, "Back");
        await _app.Composition.DeviceJobs.RunAsync("Seed", gate.Config, c => c.WriteEnrollments([User("42", "Ali", 1), User("43", "Bo", 2)]), _ => "");
        await Page.ActivateAsync();

        await Page.ScanCommand.ExecuteAsync(null);
        // Scanning finds both users on one of the two devices, and neither is in the store yet.
        Assert.Equal([("42", "(not downloaded)", "1 / 2"), ("43", "(not downloaded)", "1 / 2")], Page.Rows.Select(r => (r.EnrollId, r.Name, r.OnDevices)));

        Page.Rows[0].IsChecked = true;
        Page.SelectedDevice = Page.Devices.Single(d => d.Name == "Gate");
        await Page.DownloadCommand.ExecuteAsync(null);
        Assert.Equal(("Ali", "1 fingerprint"), (Page.Rows[0].Name, Page.Rows[0].Templates));
        Assert.False(Page.Rows[1].InStore);

        Page.Rows[0].IsChecked = true;
        Page.SelectedDevice = Page.Devices.Single(d => d.Name == "Back");
        await Page.UploadCommand.ExecuteAsync(null);
        Page.SelectedRow = Page.Rows[0];
        Assert.Equal(("Back: 1 user(s) uploaded with 1 credential(s)", "Back, Gate", "2 / 2"), (Page.Results.Last().Text, Page.Rows[0].EnrolledOn, Page.Rows[0].OnDevices));
        // Holdings list both devices by name, with one fingerprint each.
        Assert.Equal([("Back", "1"), ("Gate", "1")], Page.Holdings.Select(h => (h.Device, h.Fingerprints)));

        Page.Rows[0].IsChecked = true;
        _app.Dialogs.Answers.Enqueue("yes");
        // SelectedDevice is still Back, so the delete removes user 42 from Back only and Gate
        // keeps it.
        await Page.DeleteCommand.ExecuteAsync(null);
        Assert.Equal(("Back: 1 user(s) deleted", "Gate"), (Page.Results.Last().Text, Page.Rows[0].EnrolledOn));
        Assert.Empty((await _app.Composition.DeviceJobs.RunAsync("List", back.Config, c => c.ListEnrollments(), _ => "")).Value!);
    }

    [Fact]
    public async Task A_folder_of_photos_is_read_and_the_ticked_ones_uploaded()
    {
        var gate = _app.AddDevice("F24", 6503);
        File.WriteAllText(Path.Combine(gate.Folder, "names.txt"), "42\tAli Aziz\n");
        _app.Composition.Enrollments.SaveUsers([new EnrolledUser { EnrollId = "42", Name = "Ali" }]);
        var folder = TempFolder.Create();
        // The first three bytes are the JPEG start marker the photo check looks for.
        byte[] jpeg = [0xFF, 0xD8, 0xFF, 0xE0, 7, 7, 7];
        File.WriteAllBytes(Path.Combine(folder, "42.jpg"), jpeg);
        File.WriteAllBytes(Path.Combine(folder, "Bo.jpg"), jpeg);
        var page = _app.Composition.PhotosPage;
        await page.ActivateAsync();
        _app.Dialogs.Answers.Enqueue(folder);

        page.PickFolderCommand.Execute(null);
        await page.UploadCommand.ExecuteAsync(null);

        // Bo.jpg is not named after an enroll id, so its row shows no user and is not ticked.
        Assert.Equal([("42 · Ali", true), ("—", false)], page.Rows.Select(r => (r.User, r.IsChecked)));
        Assert.Equal("Gate: 1 photo(s) uploaded", page.Results.Single().Text);
        Assert.Equal(jpeg, File.ReadAllBytes(Path.Combine(gate.Folder, "photo-42.jpg")));
        // The device's own name for user 42, Ali Aziz, stays as it was, even though the store
        // calls him Ali.
        Assert.Equal("42\tAli Aziz\n", File.ReadAllText(Path.Combine(gate.Folder, "names.txt")));
    }
}
