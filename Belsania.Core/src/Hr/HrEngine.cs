/*
 * Selects the HR database engine; SqlServer is 0 and the default.
 */
namespace Belsania.Core.Hr;

public enum HrEngine
{
    SqlServer = 0,
    Access = 1,
}
