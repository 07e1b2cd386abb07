/*
 * Binds the FKAttend.dll enrollment exports one to one and exposes them through
 * IFkEnrollmentImports, so FkEnrollment can be given either this class or the F21 one. Every
 * public method forwards its arguments and the DLL's int result unchanged, with no state, checks
 * or conversion. Output comes back through ref parameters and through the byte arrays the caller
 * supplies.
 */
using System.Runtime.InteropServices;

namespace Belsania.Devices.Native;

// The P/Invoke surface for FKAttend.dll's enrollment calls, kept apart from FkApi
// so the connection code is not drowned in buffer plumbing.
internal sealed class FkEnrollmentImports : IFkEnrollmentImports
{
    /// <summary>
    /// Each import binds to this library, which is loaded on the first call, so a missing DLL shows
    /// up only then.
    /// </summary>
    private const string Dll = "FKAttend.dll";

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_ReadAllUserID(int handle);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetAllUserID(
        int handle, ref int enrollNumber, ref int backupNumber, ref int privilege, ref int enable);

    /// <summary>
    /// A byte[] is blittable, so it is pinned and the DLL writes straight into the caller's array.
    /// Its size is not passed, so the caller must allocate enough room.
    /// </summary>
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetEnrollData(
        int handle, int enrollNumber, int backupNumber, ref int privilege, byte[] enrollData, ref int password);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_PutEnrollData(
        int handle, int enrollNumber, int backupNumber, int privilege, byte[] enrollData, int password);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_SaveEnrollData(int handle);

    /// <summary>
    /// With ref and LPStr, the managed string is copied out as an ANSI buffer and the DLL's text is
    /// copied back into a new string. The length of the string passed in sets how much room the DLL
    /// gets.
    /// </summary>
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetUserName(int handle, int enrollNumber, [MarshalAs(UnmanagedType.LPStr)] ref string userName);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_SetUserName(int handle, int enrollNumber, string userName);

    /// <summary>
    /// photoLength is in and out: FkEnrollment reads the image length from it after the call.
    /// </summary>
    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_GetEnrollPhoto(
        int handle, int enrollNumber, byte[] photoImage, ref int photoLength);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_SetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, int photoLength);

    [DllImport(Dll, CharSet = CharSet.Ansi)]
    private static extern int FK_DeleteEnrollData(int handle, int enrollNumber, int backupNumber);

    public int ReadAllUserID(int handle) => FK_ReadAllUserID(handle);

    public int GetAllUserID(int handle, ref int enrollNumber, ref int backupNumber, ref int privilege, ref int enable)
        => FK_GetAllUserID(handle, ref enrollNumber, ref backupNumber, ref privilege, ref enable);

    public int GetEnrollData(int handle, int enrollNumber, int backupNumber, ref int privilege, byte[] enrollData, ref int password)
        => FK_GetEnrollData(handle, enrollNumber, backupNumber, ref privilege, enrollData, ref password);

    public int PutEnrollData(int handle, int enrollNumber, int backupNumber, int privilege, byte[] enrollData, int password)
        => FK_PutEnrollData(handle, enrollNumber, backupNumber, privilege, enrollData, password);

    public int SaveEnrollData(int handle) => FK_SaveEnrollData(handle);

    public int GetUserName(int handle, int enrollNumber, ref string userName)
        => FK_GetUserName(handle, enrollNumber, ref userName);

    public int SetUserName(int handle, int enrollNumber, string userName)
        => FK_SetUserName(handle, enrollNumber, userName);

    public int GetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, ref int photoLength)
        => FK_GetEnrollPhoto(handle, enrollNumber, photoImage, ref photoLength);

    public int SetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, int photoLength)
        => FK_SetEnrollPhoto(handle, enrollNumber, photoImage, photoLength);

    public int DeleteEnrollData(int handle, int enrollNumber, int backupNumber)
        => FK_DeleteEnrollData(handle, enrollNumber, backupNumber);
}
