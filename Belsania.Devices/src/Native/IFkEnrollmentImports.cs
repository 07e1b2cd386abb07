/*
 * Declares the FK-protocol enrollment operations, which address users by numeric enroll and backup
 * numbers. Every member returns an int result code and takes the connection handle first; other
 * values come back through ref parameters or caller-supplied byte arrays.
 */
namespace Belsania.Devices.Native;

/// <summary>
/// FK-protocol enrollment contract (numeric enroll numbers).
/// </summary>
internal interface IFkEnrollmentImports
{
    int ReadAllUserID(int handle);
    int GetAllUserID(int handle, ref int enrollNumber, ref int backupNumber, ref int privilege, ref int enable);

    int GetEnrollData(int handle, int enrollNumber, int backupNumber, ref int privilege,
        byte[] enrollData, ref int password);

    int PutEnrollData(int handle, int enrollNumber, int backupNumber, int privilege,
        byte[] enrollData, int password);

    int SaveEnrollData(int handle);

    int GetUserName(int handle, int enrollNumber, ref string userName);
    int SetUserName(int handle, int enrollNumber, string userName);

    /// <summary>
    /// The caller allocates photoImage; photoLength is passed by ref so that a length can be
    /// returned through it.
    /// </summary>
    int GetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, ref int photoLength);
    int SetEnrollPhoto(int handle, int enrollNumber, byte[] photoImage, int photoLength);

    int DeleteEnrollData(int handle, int enrollNumber, int backupNumber);
}
