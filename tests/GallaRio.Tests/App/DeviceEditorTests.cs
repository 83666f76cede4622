using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.Devices;

namespace GallaRio.Tests.App;

public sealed class DeviceEditorTests : IDisposable
{
    private readonly AppGraph _graph = new();
    private readonly Dialogs _dialogs = new();
    private readonly DeviceRepository _devices;

    /// <summary>
    /// The editor saves into the graph's repository, so the assertions read exactly what it wrote.
    /// </summary>
    public DeviceEditorTests() => _devices = _graph.Get<DeviceRepository>();

    public void Dispose() => _graph.Dispose();

    /// <summary>Built as MainViewModel builds it for the editor window, over the graph's repository.</summary>
    private DeviceEditorViewModel Editor(DeviceProfile device) => new(device, _devices, _dialogs, _dialogs);

    [Fact]
    public void A_new_device_is_saved_and_then_closes_without_asking()
    {
        var editor = Editor(DeviceProfile.CreateNew("New device"));
        // An untouched new device closes without a prompt.
        Assert.True(editor.ConfirmClose());
        editor.Name = "Epson F2100";
        editor.Dpi = 720;
        // The dialog double always picks "/out", which is the folder asserted after the save.
        editor.BrowseFolderCommand.Execute(null);
        Assert.True(editor.IsDirty);

        editor.SaveCommand.Execute(null);

        Assert.False(editor.IsDirty);
        Assert.Empty(editor.Problems);
        var saved = Assert.Single(_devices.List());
        Assert.Equal(("Epson F2100", 720, "/out"), (saved.Name, saved.Defaults.Dpi, saved.Output.Folder));
        Assert.True(editor.ConfirmClose());
        // Asked stays 0: once saved, closing never prompts.
        Assert.Equal(0, _dialogs.Asked);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void An_invalid_dpi_is_not_saved_and_closing_asks_to_discard(bool discard)
    {
        var editor = Editor(DeviceProfile.CreateNew("New device"));
        editor.Dpi = 50;
        // 50 is under the lower bound of 72, and the message carries the entered value.
        Assert.Equal(["DPI must be between 72 and 2880 (was 50)."], editor.Problems);

        editor.SaveCommand.Execute(null);

        Assert.Empty(_devices.List());
        Assert.True(editor.IsDirty);
        _dialogs.Answer = discard;
        Assert.Equal(discard, editor.ConfirmClose());
        // Exactly one prompt, and its answer alone decides whether the close goes ahead.
        Assert.Equal(1, _dialogs.Asked);
    }

    [Fact]
    public void Added_and_removed_spots_change_the_saved_spots()
    {
        var device = _graph.Device(Path.Combine(_graph.Root, "out"));
        _devices.Save(device);
        var editor = Editor(device);

        editor.AddSpotCommand.Execute(null);
        // Removing the device's original spot leaves only the added one. The saved list then holds
        // that spot alone, under a new Id.
        editor.RemoveSpotCommand.Execute(editor.Spots[0]);
        editor.Spots[0].UnderWhitePercent = 90;
        editor.SaveCommand.Execute(null);

        Assert.Equal([editor.Spots[0].ToDefinition()], _devices.Find(device.Id)!.Spots);
        Assert.NotEqual(device.Spots[0].Id, editor.Spots[0].Id);
        Assert.False(editor.IsDirty);
    }

    /// <summary>
    /// One double serves as both the prompt and the folder dialog. It counts prompts and answers
    /// with Answer.
    /// </summary>
    private sealed class Dialogs : IWarningPrompt, IFolderBrowseDialog
    {
        public bool Answer { get; set; }

        public int Asked { get; private set; }

        public bool Confirm(string message)
        {
            Asked++;
            return Answer;
        }

        public string? PickFolder() => "/out";
    }
}
