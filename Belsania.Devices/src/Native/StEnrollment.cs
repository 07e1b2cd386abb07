using System.Runtime.InteropServices;
using System.Text;
using Belsania.Core.Devices;
using Belsania.Core.Enrollment;

namespace Belsania.Devices.Native;

/// <summary>
/// ST-protocol enrollment via ComMain.dll.
///
/// Users are identified by string IDs, so we enumerate with ST_ReadAllUserID
/// + the *_SID functions and read the name/photo with their dedicated calls:
///
///   long ST_ReadAllUserID(long Handle);
///   long ST_GetAllUserID_SID(long Handle, char *EnrollNumber, int *BackupNumber, int *Privilege, int *EnableFlag);
///   long ST_GetEnrollData_SID(long Handle, char *EnrollNumber, int BackupNumber, int *Privilege, BYTE *EnrollData, int *Password);
///   long ST_SetEnrollData_SID(long Handle, char *EnrollNumber, int BackupNumber, int Privilege, BYTE *EnrollData, int Password);
///   BOOL ST_IsSupportedEnrollData(long Handle, int BackupNumber, int *SupportFlag);
///   long ST_SaveEnrollData(long Handle);
///   long ST_GetOnlyUserName_SID(long Handle, char *EnrollNumber, BYTE *UserName);
///   long ST_SetOnlyUserName_SID(long Handle, char *EnrollNumber, BYTE *UserName);
///   long ST_GetEnrollPhoto_SID(long Handle, char *EnrollNumber, BYTE *PhotoImage, int *PhotoLength);
///   long ST_SetEnrollPhoto_SID(long Handle, char *EnrollNumber, BYTE *PhotoImage, int PhotoLength);
///   long ST_DeleteEnrollData_SID(long Handle, char *EnrollNumber);
/// </summary>
internal interface IEnrollmentNative
{
    int TemplateBufferSize { get; }
    int? PhotoBackupNumber { get; }

    int BeginUserList(int handle);
    int NextUser(int handle, out string enrollId, out int backupNumber, out int privilege, out bool enabled);

    int GetEnrollData(int handle, string enrollId, int backupNumber,
        out int privilege, byte[] buffer, out int password);

    int PutEnrollData(int handle, string enrollId, int backupNumber,
        int privilege, byte[] buffer, int password);

    bool IsSupported(int handle, int backupNumber);
    int SaveEnrollData(int handle);

    int GetUserName(int handle, string enrollId, out string name);
    int SetUserName(int handle, string enrollId, string name);

    int GetPhoto(int handle, string enrollId, out byte[] photo);
    int SetPhoto(int handle, string enrollId, byte[] photo);

    int DeleteUser(int handle, string enrollId, IReadOnlyList<int> backupNumbers);
}

internal sealed class StEnrollment : IEnrollmentNative
{
    private const string Dll = "ComMain.dll";
    private const int NameBytes = 128;

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_ReadAllUserID(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetIsSupportStringID(int handle);   // 1 if enroll numbers are strings (ST) vs numeric (FK)

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetAllUserID_SID(int handle,
        StringBuilder enrollNumber,
        ref int backupNumber, ref int privilege, ref int enableFlag);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetEnrollData_SID(int handle,
        string enrollNumber, int backupNumber,
        ref int privilege, byte[] enrollData, ref int password);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_SetEnrollData_SID(int handle,
        string enrollNumber, int backupNumber,
        int privilege, byte[] enrollData, int password);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_IsSupportedEnrollData(int handle, int backupNumber, ref int supportFlag);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_SaveEnrollData(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetOnlyUserName_SID(int handle,
        string enrollNumber, byte[] nameData);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_SetOnlyUserName_SID(int handle,
        string enrollNumber, byte[] nameData);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_GetEnrollPhoto_SID(int handle,
        string enrollNumber, byte[] photoImage, ref int photoLength);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_SetEnrollPhoto_SID(int handle,
        string enrollNumber, byte[] photoImage, int photoLength);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int ST_DeleteEnrollData_SID(int handle, string enrollNumber);

    /// <summary>
    /// Room for 10 backup slots times 2 times 2004 bytes, which comes to 40080 bytes for each
    /// template read or write.
    /// </summary>
    public int TemplateBufferSize => TemplateSizes.StBuffer;

    /// <summary>
    /// Null means photos go through the dedicated photo calls and not through an enroll-data backup
    /// slot.
    /// </summary>
    public int? PhotoBackupNumber => null;

    public int BeginUserList(int handle)
    {
        // ST_ReadAllUserID must succeed before the string-ID check; its failure code goes back
        // unchanged.
        int rc = ST_ReadAllUserID(handle);
        if (rc != SdkResult.Success) return rc;
        // Returns 1 only when the device also reports string IDs, so 0 tells the caller that the
        // *_SID enumeration in NextUser cannot be used.
        return ST_GetIsSupportStringID(handle) == 1 ? 1 : 0;
    }

    public int NextUser(int handle, out string enrollId, out int backupNumber, out int privilege, out bool enabled)
    {
        // The buffer is caller-owned and sized to 32 characters; the SDK writes the ID into it.
        var buf = new StringBuilder(SdkResult.UserIdLength);
        int backup = 0, priv = 0, enable = 0;
        int rc = ST_GetAllUserID_SID(handle, buf, ref backup, ref priv, ref enable);
        // The text ends at the SDK's NUL; the trim strips any space padding after a short ID.
        enrollId = buf.ToString().Trim();
        backupNumber = backup; privilege = priv; enabled = enable != 0;
        return rc;
    }

    public int GetEnrollData(int handle, string enrollId, int backupNumber, out int privilege, byte[] buffer, out int password)
    {
        int priv = 0, pass = 0;
        // The caller owns the buffer and must size it to TemplateBufferSize; the SDK fills it in
        // place.
        int rc = ST_GetEnrollData_SID(handle, enrollId, backupNumber, ref priv, buffer, ref pass);
        privilege = priv; password = pass;
        return rc;
    }

    public int PutEnrollData(int handle, string enrollId, int backupNumber, int privilege, byte[] buffer, int password)
        => ST_SetEnrollData_SID(handle, enrollId, backupNumber, privilege, buffer, password);

    public bool IsSupported(int handle, int backupNumber)
    {
        int flag = 0;
        // The SDK's return value is ignored; only the flag decides, and it stays 0, meaning
        // unsupported, if the call never sets it.
        ST_IsSupportedEnrollData(handle, backupNumber, ref flag);
        return flag != 0;
    }

    public int SaveEnrollData(int handle) => ST_SaveEnrollData(handle);

    public int GetUserName(int handle, string enrollId, out string name)
    {
        // A fixed 128-byte buffer holds up to 64 UTF-16 characters, including the terminating NUL.
        byte[] nameData = new byte[NameBytes];
        int rc = ST_GetOnlyUserName_SID(handle, enrollId, nameData);
        // On failure the name is empty instead of a decode of the untouched zero buffer.
        name = rc == SdkResult.Success ? DecodeName(nameData) : "";
        return rc;
    }

    public int SetUserName(int handle, string enrollId, string name)
        => ST_SetOnlyUserName_SID(handle, enrollId, EncodeName(name));

    public int GetPhoto(int handle, string enrollId, out byte[] photo)
    {
        photo = Array.Empty<byte>();
        int length = 0;
        // The first call uses a 4-byte dummy buffer only to learn the photo length; the second
        // call reads the full photo into a buffer of that length.
        int rc = ST_GetEnrollPhoto_SID(handle, enrollId, new byte[4], ref length);
        // A zero or negative length means there is no photo, so the empty array is returned with
        // the SDK's rc.
        if (rc != SdkResult.Success || length <= 0) return rc;
        var buffer = new byte[length];
        rc = ST_GetEnrollPhoto_SID(handle, enrollId, buffer, ref length);
        // The copy is capped at the buffer size in case the second call reports a length larger
        // than the buffer that was allocated.
        if (rc == SdkResult.Success) photo = buffer.AsSpan(0, Math.Min(length, buffer.Length)).ToArray();
        return rc;
    }

    public int SetPhoto(int handle, string enrollId, byte[] photo)
        => ST_SetEnrollPhoto_SID(handle, enrollId, photo, photo.Length);

    public int DeleteUser(int handle, string enrollId, IReadOnlyList<int> backupNumbers)
        => ST_DeleteEnrollData_SID(handle, enrollId);

    // ST name fields: UTF-16, NUL-padded.
    internal static string DecodeName(byte[] data)
    {
        // The whole 128-byte field is decoded, and everything from the first NUL onwards is
        // discarded as padding.
        string s = Encoding.Unicode.GetString(data);
        int nul = s.IndexOf('\0');
        return (nul >= 0 ? s[..nul] : s).Trim();
    }

    internal static byte[] EncodeName(string name)
    {
        var raw = Encoding.Unicode.GetBytes(name.Trim());
        byte[] buffer = new byte[NameBytes];                    // zero-filled (NUL)
        // At most 126 bytes are copied, so the last two bytes stay zero and always form a UTF-16
        // NUL terminator; longer names are cut off at 63 characters.
        Array.Copy(raw, buffer, Math.Min(raw.Length, buffer.Length - 2));
        return buffer;
    }
}
