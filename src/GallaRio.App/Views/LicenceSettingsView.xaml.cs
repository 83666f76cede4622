using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for LicenceSettingsView.xaml
/// </summary>
public partial class LicenceSettingsView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="LicenceSettingsView" /> class.</summary>
    public LicenceSettingsView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
