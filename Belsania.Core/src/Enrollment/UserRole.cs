/*
 * User roles; Role1 to Role5 take 6 to 10, leaving 2 to 5 unused.
 */
namespace Belsania.Core.Enrollment;

public enum UserRole
{
    User = 0,
    Admin = 1,
    Role1 = 6,
    Role2 = 7,
    Role3 = 8,
    Role4 = 9,
    Role5 = 10,
}
