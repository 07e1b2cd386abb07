/*
 * Implements IEnrollmentNative over an injected IFkEnrollmentImports, so one body of logic drives
 * whichever FKAttend DLL's imports it is given. Each operation that takes an enroll id first
 * parses the string into the DLL's integer form. If the id won't parse, it answers InvalidId
 * without touching the device; otherwise results come straight from the imports. Names and photos
 * get extra buffer handling: names are read into a space-filled string, and photos go through a
 * buffer of TemplateSizes.FkBuffer bytes.
 */
using System.Globalization;
using Belsania.Core.Enrollment;

namespace Belsania.Devices.Native;

// FKAttend enrollment operations. The older and newer DLLs expose the same names,
// so this one class serves both through the imports injected via the constructor.
internal sealed class FkEnrollment : IEnrollmentNative
{
    private readonly IFkEnrollmentImports _imports;

    // The photo lives at a dedicated backup number.
    private const int PhotoBackup = 50;

    /// <summary>
    /// Characters in the space-filled string that GetUserName hands to the DLL to write into.
    /// </summary>
    private const int NameBufferLength = 256;

    // Returned for an id that is unusable as an integer; the same value as the
    // SDK's invalid-parameter reply.
    private const int InvalidId = SdkResult.InvalidParameter;

    public FkEnrollment(IFkEnrollmentImports dll)
    {
        _imports = dll;
    }

    /// <summary>
    /// The photo buffers below are of this size too.
    /// </summary>
    public int TemplateBufferSize => TemplateSizes.FkBuffer;

    public int? PhotoBackupNumber => PhotoBackup;

    public int BeginUserList(int handle) => _imports.ReadAllUserID(handle);

    public int NextUser(int handle, out string enrollId, out int backupNumber, out int privilege, out bool enabled)
    {
        int enroll = 0;
        int backup = 0;
        int priv = 0;
        int enable = 0;
        int result = _imports.GetAllUserID(handle, ref enroll, ref backup, ref priv, ref enable);

        // The integer id is turned into a string in the invariant culture. Any nonzero enable flag
        // counts as enabled.
        enrollId = enroll.ToString(CultureInfo.InvariantCulture);
        backupNumber = backup;
        privilege = priv;
        enabled = enable != 0;
        return result;
    }

    public int GetEnrollData(
        int handle, string enrollId, int backupNumber, out int privilege,
        byte[] buffer, out int password)
    {
        // Outs are zeroed first so they hold defined values when the id is rejected.
        privilege = 0;
        password = 0;
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        return _imports.GetEnrollData(handle, enroll, backupNumber, ref privilege, buffer, ref password);
    }

    public int PutEnrollData(
        int handle, string enrollId, int backupNumber, int privilege, byte[] buffer, int password)
    {
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        return _imports.PutEnrollData(handle, enroll, backupNumber, privilege, buffer, password);
    }

    /// <summary>
    /// Every backup number is reported as supported; no device query is made.
    /// </summary>
    public bool IsSupported(int handle, int backupNumber) => true;

    public int SaveEnrollData(int handle) => _imports.SaveEnrollData(handle);

    public int GetUserName(int handle, string enrollId, out string name)
    {
        name = "";
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        // The string is the buffer: 256 spaces go in and the DLL's text comes back in their place.
        // The result is cut at the first NUL and trimmed, so Ann followed by a NUL and spaces
        // gives Ann. A reply with no NUL that is all spaces gives an empty name; on failure the
        // name stays empty.
        string buffer = new string(' ', NameBufferLength);
        int result = _imports.GetUserName(handle, enroll, ref buffer);
        if (result == SdkResult.Success)
        {
            int end = buffer.IndexOf('\0');
            name = (end >= 0 ? buffer.Substring(0, end) : buffer).Trim();
        }

        return result;
    }

    public int SetUserName(int handle, string enrollId, string name)
    {
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        // name must not be null, since it is trimmed before the call.
        return _imports.SetUserName(handle, enroll, name.Trim());
    }

    public int GetPhoto(int handle, string enrollId, out byte[] photo)
    {
        photo = [];
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        byte[] buffer = new byte[TemplateSizes.FkBuffer];
        int length = 0;
        // Two calls: the image is taken from the second one.
        int result = _imports.GetEnrollPhoto(handle, enroll, buffer, ref length);
        if (result != SdkResult.Success)
        {
            return result;
        }

        result = _imports.GetEnrollPhoto(handle, enroll, buffer, ref length);
        // A photo is copied out only when the second call succeeds and reports a length from 1 up
        // to the buffer size; a reported length of 5 copies the first 5 bytes. A length of 0, or
        // one past the buffer, leaves photo empty even though Success is returned.
        if (result == SdkResult.Success && length > 0 && length <= buffer.Length)
        {
            photo = buffer.AsSpan(0, length).ToArray();
        }

        return result;
    }

    public int SetPhoto(int handle, string enrollId, byte[] photo)
    {
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        // An oversized photo is refused with the same code as a bad id. Otherwise it is copied
        // into a zeroed full-size buffer and only its real length is passed, so an empty photo
        // sends length 0.
        if (photo.Length > TemplateSizes.FkBuffer)
        {
            return InvalidId;
        }

        byte[] buffer = new byte[TemplateSizes.FkBuffer];
        photo.CopyTo(buffer, 0);
        return _imports.SetEnrollPhoto(handle, enroll, buffer, photo.Length);
    }

    public int DeleteUser(int handle, string enrollId, IReadOnlyList<int> backupNumbers)
    {
        if (!TryId(enrollId, out int enroll))
        {
            return InvalidId;
        }

        // One record per backup number under the same id; the last non-success
        // reply (if any) is what the caller sees.
        int result = SdkResult.Success;
        // An empty list makes no DLL call and reports Success. With replies 1, -8, 1 the result is
        // -8; with -8 then -4 it is -4.
        foreach (int backup in backupNumbers)
        {
            int reply = _imports.DeleteEnrollData(handle, enroll, backup);
            if (reply != SdkResult.Success)
            {
                result = reply;
            }
        }

        return result;
    }

    /// <summary>
    /// NumberStyles.None accepts digits only: 007 parses as 7, while -3, a leading space, an empty
    /// string, null or anything above int.MaxValue fails.
    /// </summary>
    private static bool TryId(string enrollId, out int id) =>
        int.TryParse(enrollId, NumberStyles.None, CultureInfo.InvariantCulture, out id);
}
