/*
 * Checks the dashboard page. Each active device gets a card: online with its clock drift, or
 * offline with the connection error. An inactive device gets no card, and the activity command
 * raises ActivityRequested and selects the activity page. DescribeDrift's wording is checked case
 * by case.
 */
using Belsania.App.ViewModels;

namespace Belsania.Tests.App;

public class DashboardPageTests : IDisposable
{
    private readonly TestApp _app = new();

    public void Dispose() => _app.Dispose();

    [Fact]
    public async Task Each_active_device_is_checked_online_with_its_drift_or_offline_with_why()
    {
        var gate = _app.AddDevice("F24", 6301);
        // The test expects -90 in this file to be reported as the clock being 1 min behind.
        File.WriteAllText(Path.Combine(gate.Folder, "clock"), "-90");
        var gone = _app.AddDevice("F20", 6302, "Yard");
        // With its folder gone, Yard cannot be reached and must show as offline.
        Directory.Delete(gone.Folder, recursive: true);
        var off = _app.AddDevice("F24", 6303, "Old");
        // Saved as inactive, Old must get no card.
        off.Config.IsActive = false;
        _app.Composition.Devices.Save(off.Config);
        var asked = false;
        _app.Composition.Dashboard.ActivityRequested += (_, _) => asked = true;

        await _app.Composition.Dashboard.ActivateAsync();
        _app.Composition.Dashboard.ShowActivityCommand.Execute(null);

        Assert.Equal(
            [("Gate", DeviceState.Online, "Clock 1 min behind"), ("Yard", DeviceState.Offline, "Check failed: Could not connect to Yard (127.0.0.1:6302): Not connected.")],
            _app.Composition.Dashboard.Cards.Select(c => (c.Device.Name, c.State, c.Detail)));
        Assert.True(asked);
        Assert.Same(_app.Composition.ActivityPage, _app.Composition.Main.SelectedPage);
    }

    [Theory]
    [InlineData(0.4, "in step")]
    [InlineData(12, "12 s ahead")]
    [InlineData(-200, "3 min behind")]
    [InlineData(3599.6, "1 h ahead")]
    [InlineData(3599.3, "1 h ahead")]
    [InlineData(7300, "2 h ahead")]
    public void Drift_is_told_in_the_largest_whole_unit(double seconds, string text) =>
        Assert.Equal(text, DashboardViewModel.DescribeDrift(TimeSpan.FromSeconds(seconds)));
}
