using System.Windows;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for PhotoshopSettingsWindow.xaml
/// </summary>
public partial class PhotoshopSettingsWindow : Window
{
    /// <summary>Initialises a new instance of the <see cref="PhotoshopSettingsWindow" /> class.</summary>
    public PhotoshopSettingsWindow()
    {
        // InitializeComponent loads the window's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
