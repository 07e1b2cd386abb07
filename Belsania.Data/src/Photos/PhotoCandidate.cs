using System.Globalization;
using Belsania.Core.Enrollment;

namespace Belsania.Data.Photos;

/// <summary>
/// A photo file named after the enroll id it belongs to (<c>42.jpg</c>), checked before it is
/// offered for upload.
/// </summary>
public sealed record PhotoCandidate(string Path, string FileName, string? EnrollId, string? UserName, long Size, PhotoCheck Check)
{
    public string SizeText => Size < 1024 * 1024
        ? $"{Math.Ceiling(Size / 1024.0).ToString(CultureInfo.InvariantCulture)} KB"
        : $"{(Size / (1024.0 * 1024)).ToString("0.0", CultureInfo.InvariantCulture)} MB";

    public string CheckText => Check switch
    {
        PhotoCheck.Ready => "Ready",
        PhotoCheck.NameNotEnrollId => "The file name is not an enroll ID",
        PhotoCheck.NotJpeg => "Not a JPEG image",
        _ => $"Larger than the device's {TemplateSizes.FkBuffer:N0}-byte photo buffer",
    };

    public bool CanUpload => Check == PhotoCheck.Ready;

    /// <summary>The folder's <c>*.jpg</c> files by name, with the stored user's name where there is one.</summary>
    public static IReadOnlyList<PhotoCandidate> ReadFolder(string folder, EnrollmentRepository store)
    {
        var files = Directory.EnumerateFiles(folder, "*.jpg").Order(StringComparer.OrdinalIgnoreCase)
            .Select(path => (Path: path, Name: System.IO.Path.GetFileNameWithoutExtension(path)))
            .Select(f => (f.Path, EnrollId: f.Name.Length > 0 && f.Name.All(char.IsAsciiDigit) ? f.Name : null, Size: new FileInfo(f.Path).Length))
            .ToList();
        // The store is asked once for every named user, not once a file.
        var names = store.GetUsers(files.Where(f => f.EnrollId is not null).Select(f => f.EnrollId!)).ToDictionary(u => u.EnrollId, u => u.Name);
        return files.Select(f => new PhotoCandidate(f.Path, System.IO.Path.GetFileName(f.Path), f.EnrollId,
            f.EnrollId is null ? null : names.GetValueOrDefault(f.EnrollId), f.Size,
            f.EnrollId is null ? PhotoCheck.NameNotEnrollId
                : !IsJpeg(f.Path) ? PhotoCheck.NotJpeg
                : f.Size > TemplateSizes.FkBuffer ? PhotoCheck.TooLarge
                : PhotoCheck.Ready)).ToList();
    }

    /// <summary>A JPEG starts with the SOI marker FF D8 FF.</summary>
    private static bool IsJpeg(string path)
    {
        Span<byte> head = stackalloc byte[3];
        using var file = File.OpenRead(path);
        return file.ReadAtLeast(head, 3, throwOnEndOfStream: false) == 3 && head is [0xFF, 0xD8, 0xFF];
    }
}
