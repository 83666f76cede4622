using System.Windows;

namespace GallaRio.App;

/// <summary>The application shell window.</summary>
public partial class MainWindow : Window
{
    /// <summary>Initialises a new instance of the <see cref="MainWindow" /> class.</summary>
    public MainWindow()
    {
        // InitializeComponent loads the window's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
