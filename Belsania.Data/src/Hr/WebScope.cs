using Belsania.Core.Attendance;
using Belsania.Core.Hr;

namespace Belsania.Data.Hr;

/// <summary>Which stored logs an HR Web send covers: these sources, from this time on.</summary>
public sealed record WebScope(IReadOnlyList<LogSource> Sources, DateTime From)
{
    /// <summary>Without a start date nothing is in scope.</summary>
    public static WebScope FromSettings(HrWebSettings settings) => new(settings.GetSources(), settings.SendFrom ?? DateTime.MaxValue);
}
