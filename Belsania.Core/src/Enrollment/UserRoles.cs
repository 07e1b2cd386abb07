using Belsania.Core.Devices;

namespace Belsania.Core.Enrollment;

/// <summary>
/// 1-byte privilege. Same number, different meaning per family — unknown
/// values read from a device fall back to a plain user.
/// </summary>
public static class UserRoles
{
    /// <summary>
    /// The raw number is taken as-is when it is a defined UserRole value; the family is not
    /// consulted here, so an FK code is read with ST meanings.
    /// </summary>
    public static UserRole FromDevice(int privilege) =>
        Enum.IsDefined(typeof(UserRole), privilege) ? (UserRole)privilege : UserRole.User;

    /// <summary>
    /// For FK every role other than Admin goes out as 0, so a round trip through an FK device keeps
    /// only the user/admin distinction.
    /// </summary>
    public static int ToDevice(UserRole role, DriverFamily family) =>
        family == DriverFamily.St
            ? (int)role
            : role == UserRole.Admin ? 1 : 0; // FK only distinguishes user/admin cleanly
}
