/*
 * Binds the FKAttendF21.dll enrollment exports and exposes them through IFkEnrollmentImports. As a
 * result, FkEnrollment's id parsing, name and photo buffering and delete loop apply unchanged to
 * F21 devices. The only difference from FkEnrollmentImports is the library each import loads:
 * EntryPoint keeps the FK_ export names while the private methods carry Native suffixes. Every
 * public method forwards its arguments and int result as they are and holds no state.
 */
using System.Runtime.InteropServices;

namespace Belsania.Devices.Native;

// FKAttendF21.dll's enrollment surface. The F21's DLL exports the same names with
// the same signatures as FKAttend.dll.
internal sealed class FkF21EnrollmentImports : IFkEnrollmentImports
{
    /// <summary>
    /// Every import below binds to this library, which is loaded on first use, so a missing DLL
    /// raises DllNotFoundException at that call.
    /// </summary>
    private const string Dll = "FKAttendF21.dll";

    [DllImport(Dll, EntryPoint = "FK_ReadAllUserID", CharSet = CharSet.Ansi)]
    private static extern int ReadAllUserIDNative(int handle);

    [DllImport(Dll, EntryPoint = "FK_GetAllUserID", CharSet = CharSet.Ansi)]
    private static extern int GetAllUserIDNative(
        int handle, ref int enrollNumber, ref int backupNumber, ref int privilege, ref int enable);

    /// <summary>
    /// The byte[] is pinned and written in place by the DLL. Its length is not passed, so the
    /// caller sizes it.
    /// </summary>
    [DllImport(Dll, EntryPoint = "FK_GetEnrollData", CharSet = CharSet.Ansi)]
    private static extern int GetEnrollDataNative(
        int handle, int enrollNumber, int backupNumber, ref int privilege, byte[] enrollData, ref int password);

    [DllImport(Dll, EntryPoint = "FK_PutEnrollData", CharSet = CharSet.Ansi)]
    private static extern int PutEnrollDataNative(
        int handle, int enrollNumber, int backupNumber, int privilege, byte[] enrollData, int password);

    [DllImport(Dll, EntryPoint = "FK_SaveEnrollData", CharSet = CharSet.Ansi)]
    private static extern int SaveEnrollDataNative(int handle);

    /// <summary>
    /// The LPStr ref string is copied out as an ANSI buffer sized by the string passed in, and the
    /// DLL's text is copied back into a new managed string.
    /// </summary>
    [DllImport(Dll, EntryPoint = "FK_GetUserName", CharSet = CharSet.Ansi)]
    private static extern int GetUserNameNative(int handle, int enrollNumber, [MarshalAs(UnmanagedType.LPStr)] ref string userName);

    [DllImport(Dll, EntryPoint = "FK_SetUserName", CharSet = CharSet.Ansi)]
    private static extern int SetUserNameNative(int handle, int enrollNumber, string userName);

    /// <summary>
    /// photoLength carries the image length back to the caller, and FkEnrollment.GetPhoto makes
    /// this call twice.
    /// </summary>
    [DllImport(Dll, EntryPoint = "FK_GetEnrollPhoto", CharSet = CharSet.Ansi)]
    private static extern int GetEnrollPhotoNative(
        int handle, int enrollNumber, byte[] photoImage, ref int photoLength);

    [DllImport(Dll, EntryPoint = "FK_SetEnrollPhoto", CharSet = CharSet.Ansi)]
    private static extern int SetEnrollPhotoNative(
        int handle, int enrollNumber, byte[] photoImage, int photoLength);

    /// <summary>
    /// Removes one backup number per call; FkEnrollment.DeleteUser loops over the list and keeps
    /// the last failure code.
    /// </summary>
    [DllImport(Dll, EntryPoint = "FK_DeleteEnrollData", CharSet = CharSet.Ansi)]
    private static extern int DeleteEnrollDataNative(int handle, int enrollNumber, int backupNumber);

    public int ReadAllUserID(int handle) => ReadAllUserIDNative(handle);

    public int GetAllUserID(int handle, ref int enrollNumber, ref int backupNumber, ref int privilege, ref int enable)
        => GetAllUserIDNative(handle, ref enrollNumber, ref backupNumber, ref privilege, ref enable);

    public int GetEnrollData(int handle, int enrollNumber, int backupNumber, ref int privilege, byte[] enrollData, ref int password)
        => GetEnrollDataNative(handle, enrollNumber, backupNumber, ref privilege, enrollData, ref password);

    public int PutEnrollData(int handle, int enrollNumber, int backupNumber, int privilege, byte[] enrollData, int password)
        => PutEnrollDataNative(handle, enrollNumber, backupNumber, privilege, enrollData, password);

    public int SaveEnrollData(int handle) => SaveEnrollDataNative(handle);

    public int GetUserName(int handle, int enrollNumber, ref string userName)
        => GetUserNameNative(handle, enrollNumber, ref userName);

    public int SetUserName(int handle, int enrollNumber, string userName)
        => SetUserNameNative(handle, enrollNumber, userName);

    public int GetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, ref int photoLength)
        => GetEnrollPhotoNative(handle, enrollNumber, photoImage, ref photoLength);

    public int SetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, int photoLength)
        => SetEnrollPhotoNative(handle, enrollNumber, photoImage, photoLength);

    public int DeleteEnrollData(int handle, int enrollNumber, int backupNumber)
        => DeleteEnrollDataNative(handle, enrollNumber, backupNumber);
}
