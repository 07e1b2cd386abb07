namespace Belsania.App.Services;

/// <summary>
/// Where the app keeps its data. <c>DataDirectory</c> is the old app's
/// <c>ENV\Belsania</c>: the per-branch databases, the logs and export folders,
/// the CSV archive and the log sync's <c>NumberOfLogs.cfg</c> state.
///
/// The configuration (<c>Belsania.ini</c>, connection settings) lives per user
/// under <c>AppData</c> and is not this class's business.
/// </summary>
/// <remarks>
/// A framework-agnostic equivalent of the old app's <c>Services.AppPaths</c>.
/// </remarks>
public sealed record AppPaths(string DataDirectory);
