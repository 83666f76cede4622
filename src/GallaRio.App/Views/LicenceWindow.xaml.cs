using System.Windows;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for LicenceWindow.xaml
/// </summary>
public partial class LicenceWindow : Window
{
    /// <summary>Initialises a new instance of the <see cref="LicenceWindow" /> class.</summary>
    public LicenceWindow()
    {
        // InitializeComponent loads the window's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
