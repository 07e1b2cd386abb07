/*
 * Names three driver families, St, Fk and FkF21, with fixed values.
 */
namespace Belsania.Core.Devices;

public enum DriverFamily
{
    St = 0,
    Fk = 1,
    FkF21 = 2,
}
