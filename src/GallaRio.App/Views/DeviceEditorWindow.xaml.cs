using System.Windows;

namespace GallaRio.App.Views;

/// <summary>A modal window for editing one of the user's own presets.</summary>
public partial class DeviceEditorWindow : Window
{
    /// <summary>Initialises a new instance of the <see cref="DeviceEditorWindow" /> class.</summary>
    public DeviceEditorWindow()
    {
        // InitializeComponent loads the editor's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
