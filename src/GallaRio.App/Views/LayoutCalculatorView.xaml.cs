using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for LayoutCalculatorView.xaml
/// </summary>
public partial class LayoutCalculatorView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="LayoutCalculatorView" /> class.</summary>
    public LayoutCalculatorView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
