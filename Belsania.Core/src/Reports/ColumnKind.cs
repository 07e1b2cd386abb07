/*
 * Report column value kinds; an unset kind is Text, numbered 0.
 */
namespace Belsania.Core.Reports;

public enum ColumnKind
{
    Text = 0,
    Date = 1,
    Time = 2,
    DateTime = 3,
    Number = 4,
}
