/*
 * Immutable record struct holding one raw log entry, with value equality and a nullable
 * temperature.
 */
namespace Belsania.Devices.Native;

internal readonly record struct RawLog(
    string EnrollId,
    int VerifyMode,
    int InOutMode,
    double OaDate,
    int? Temperature);
