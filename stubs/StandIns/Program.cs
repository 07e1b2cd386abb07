namespace Belsania.StandIns;

/// <summary>
/// Starts the program with its stand-ins instead of the outside world: the HR database
/// factories, the cloud API on 127.0.0.1:5081 and HR Web on 127.0.0.1:5082 (their files under
/// the data folder's <c>stand-ins</c>), and the device libraries this project's build puts
/// beside it. Then the program itself runs, with the same arguments.
/// </summary>
public static class Program
{
    public const int CloudPort = 5081, HrWebPort = 5082;
    public const string CloudApiKey = "demo-key", HrWebTenant = "DEMO", HrWebSecret = "demo-secret";

    public static async Task Main(string[] args)
    {
        var dataFolder = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Belsania");
        var folder = Path.Combine(dataFolder, "stand-ins");
        Directory.CreateDirectory(Path.Combine(folder, "hr"));

        HrStandIn.Register();
        await using var cloud = await CloudStandIn.StartAsync(folder, CloudApiKey, CloudPort);
        await using var hrWeb = await HrWebStandIn.StartAsync(folder, HrWebTenant, HrWebSecret, HrWebPort);
        Console.WriteLine($"Stand-ins: HR database server folder {Path.Combine(folder, "hr")}; cloud http://127.0.0.1:{CloudPort} (key {CloudApiKey}); " +
            $"HR Web http://127.0.0.1:{HrWebPort} (tenant {HrWebTenant}, secret {HrWebSecret}); devices under {Environment.GetEnvironmentVariable("BELSANIA_DEVICES") ?? "(BELSANIA_DEVICES not set)"}.");

        await Belsania.App.Program.RunAsync(args);
    }
}
