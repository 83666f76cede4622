using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for JobSettingsView.xaml
/// </summary>
public partial class JobSettingsView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="JobSettingsView" /> class.</summary>
    public JobSettingsView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
