using Belsania.App;
using Belsania.App.Services;
using Belsania.Core.Devices;
using Belsania.StandIns;
using Belsania.Tests.Devices;
using Microsoft.Extensions.Logging.Abstractions;

namespace Belsania.Tests.App;

/// <summary>The program as it is composed, over fresh folders, the stand-ins and scripted dialogs.</summary>
public sealed class TestApp : IDisposable
{
    public TestApp()
    {
        HrStandIn.Register();
        Composition = new AppComposition(TempFolder.Create(), SettingsFolder, Dialogs, NullLoggerFactory.Instance);
    }

    public string SettingsFolder { get; } = TempFolder.Create();
    public ScriptedDialogs Dialogs { get; } = new();
    public AppComposition Composition { get; }

    /// <summary>A stand-in device, saved in the app under its name.</summary>
    public StandInDevice AddDevice(string model, int port, string name = "Gate")
    {
        var device = StandInDevice.Network(model, port, name);
        device.Config.Id = Composition.Devices.Save(device.Config);
        return device;
    }

    public void Dispose() => Composition.Dispose();
}

/// <summary>Answers the pages' questions from a script and keeps what they told the operator.</summary>
public sealed class ScriptedDialogs : IDialogService
{
    public Queue<string?> Answers { get; } = new();
    public List<string> Told { get; } = [];

    public bool Confirm(string title, string message) => Answers.Dequeue() == "yes";
    public void Info(string title, string message) => Told.Add(message);
    public void Error(string title, string message) => Told.Add(message);
    public string? PickFile(string title, string filter) => Answers.Dequeue();
    public string? PickFolder(string title, string? initialFolder = null) => Answers.Dequeue();
    public string? SaveFile(string title, string filter, string defaultFileName) => Answers.Dequeue();
}
