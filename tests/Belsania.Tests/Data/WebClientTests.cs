/*
 * Tests CloudApiClient and HrWebClient over HTTP against CloudStandIn and HrWebStandIn. Each
 * server is started on a free local port with its own data folder. The cloud test serves devices
 * and punches from a JSON file and checks how they map to AttendanceLog, and the errors for a
 * wrong key or a port with no server. The HR Web test sends one punch twice and checks the
 * duplicate status, the stored local time and a wrong secret.
 */
using System.Text.Json.Nodes;
using Belsania.Core.Attendance;
using Belsania.Core.Hr;
using Belsania.Data.Cloud;
using Belsania.Data.Hr;
using Belsania.StandIns;

namespace Belsania.Tests.Data;

/// <summary>The cloud and HR Web clients against their stand-ins on 127.0.0.1.</summary>
public class WebClientTests
{
    private static readonly DateTime At = new(2026, 3, 2, 8, 0, 0);

    [Fact]
    public async Task The_cloud_gives_its_devices_and_the_punches_of_the_days_asked_for()
    {
        var folder = TempFolder.Create();
        // The two punches are two days apart, and only the first falls inside the range asked for
        // below.
        File.WriteAllText(Path.Combine(folder, "cloud.json"), """
            {"devices":[{"serial":"SN1","name":"Lobby"}],
             "punches":[{"serial":"SN1","deviceName":"Lobby","enrollId":"42","time":"2026-03-02T08:00:00","inOut":"IN","temperature":36.5,"verifyMode":20},
                        {"serial":"SN1","deviceName":"Lobby","enrollId":"43","time":"2026-03-04T08:00:00","inOut":"OUT","temperature":null,"verifyMode":1}]}
            """);
        var port = FreePort.Next();
        await using var cloud = await CloudStandIn.StartAsync(folder, "key-1", port);
        var settings = new CloudSettings { BaseUrl = $"http://127.0.0.1:{port}", ApiKey = "key-1", EnrollIdLength = 6 };

        using var client = new CloudApiClient(settings);
        var devices = await client.GetDevicesAsync();
        // The range runs from the day before At to At's date, so the later punch is excluded and
        // exactly one log comes back.
        var log = Assert.Single(await client.GetAttendanceAsync(At.Date.AddDays(-1), At.Date));

        Assert.Equal("Lobby", Assert.Single(devices).Name);
        // "42" is padded to EnrollIdLength 6 as card "000042", and the JSON temperature becomes
        // the decimal 36.5.
        Assert.Equal((LogSource.Cloud, "SN1", "Lobby", "42", "000042", At, "IN", 36.5m, 20),
            (log.Source, log.SourceRef, log.SourceName, log.EnrollId, log.CardNo, log.Timestamp, log.InOutLabel, log.Temperature, log.VerifyMode));
        using var wrongKey = new CloudApiClient(new CloudSettings { BaseUrl = settings.BaseUrl, ApiKey = "other" });
        Assert.Contains("refused the API key", (await Assert.ThrowsAsync<CloudApiException>(wrongKey.GetDevicesAsync)).Message);
        // A second free port with nothing listening gives the "did not answer" error.
        using var nobody = new CloudApiClient(new CloudSettings { BaseUrl = $"http://127.0.0.1:{FreePort.Next()}", ApiKey = "k" });
        Assert.Contains("did not answer", (await Assert.ThrowsAsync<CloudApiException>(nobody.GetDevicesAsync)).Message);
    }

    [Fact]
    public async Task Hr_web_takes_new_punches_once_and_refuses_a_wrong_secret()
    {
        var folder = TempFolder.Create();
        var port = FreePort.Next();
        await using var web = await HrWebStandIn.StartAsync(folder, "ACME", "s3cret", port);
        var settings = new HrWebSettings { BaseUrl = $"http://127.0.0.1:{port}", TenantCode = "ACME", Secret = "s3cret" };
        // HrWebMapping.From builds the punch, and the "!" asserts that Punch is not null.
        var punch = HrWebMapping.From(new AttendanceLog { Source = LogSource.UsbFile, EnrollId = "42", Timestamp = At, SourceDeviceNo = 1 }, null, "Ali").Punch!;

        using var client = new HrWebClient(settings);
        Assert.Equal("HR Web accepted tenant ACME.", await client.TestAsync());
        Assert.Equal(HrWebStatus.Sent, (await client.SendAsync([punch]))[punch.Id].Status);
        // Sending the same punch Id again returns AlreadyInHr instead of a second Sent.
        Assert.Equal(HrWebStatus.AlreadyInHr, (await client.SendAsync([punch]))[punch.Id].Status);
        // The stored record keeps the punch time as local time with a +08:00 offset.
        Assert.Equal("2026-03-02T08:00:00+08:00", JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "hrweb.json")))![0]!["localTime"]!.GetValue<string>());

        // Changing Secret on the shared settings affects the next client created from them.
        settings.Secret = "guess";
        using var wrong = new HrWebClient(settings);
        Assert.Contains("refused the webhook secret", (await Assert.ThrowsAsync<HrWebException>(() => wrong.SendAsync([punch]))).Message);
    }
}
