using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>The Devices group's panel: Targets and Outputs in two tabs, with their editor pane beside them.</summary>
public partial class DevicesView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="DevicesView" /> class.</summary>
    public DevicesView()
    {
        // InitializeComponent loads both tabs and the editor pane from the XAML markup.
        InitializeComponent();
    }
}
