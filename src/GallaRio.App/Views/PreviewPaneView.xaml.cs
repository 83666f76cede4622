using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for PreviewPaneView.xaml
/// </summary>
public partial class PreviewPaneView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="PreviewPaneView" /> class.</summary>
    public PreviewPaneView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
