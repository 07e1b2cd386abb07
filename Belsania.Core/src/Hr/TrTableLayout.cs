/*
 * Two table layouts, Daily as 0 and Single as 1; default Daily.
 */
namespace Belsania.Core.Hr;

public enum TrTableLayout
{
    Daily = 0,
    Single = 1,
}
