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
        var candidates = new List<PhotoCandidate>();
        foreach (var path in Directory.EnumerateFiles(folder, "*.jpg").Order(StringComparer.OrdinalIgnoreCase))
        {
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            var enrollId = name.Length > 0 && name.All(char.IsAsciiDigit) ? name : null;
            var size = new FileInfo(path).Length;
            var check = enrollId is null ? PhotoCheck.NameNotEnrollId
                : !IsJpeg(path) ? PhotoCheck.NotJpeg
                : size > TemplateSizes.FkBuffer ? PhotoCheck.TooLarge
                : PhotoCheck.Ready;
            var userName = enrollId is null ? null : store.GetUsers([enrollId]).FirstOrDefault()?.Name;
            candidates.Add(new PhotoCandidate(path, System.IO.Path.GetFileName(path), enrollId, userName, size, check));
        }
        return candidates;
    }

    /// <summary>A JPEG starts with the SOI marker FF D8 FF.</summary>
    private static bool IsJpeg(string path)
    {
        Span<byte> head = stackalloc byte[3];
        using var file = File.OpenRead(path);
        return file.ReadAtLeast(head, 3, throwOnEndOfStream: false) == 3 && head is [0xFF, 0xD8, 0xFF];
    }
}
