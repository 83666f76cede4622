using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for PhotoshopSettingsView.xaml
/// </summary>
public partial class PhotoshopSettingsView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="PhotoshopSettingsView" /> class.</summary>
    public PhotoshopSettingsView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
