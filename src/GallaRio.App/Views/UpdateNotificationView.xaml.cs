using System.Windows;
using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>
/// Interaction logic for UpdateNotificationView.xaml
/// </summary>
public partial class UpdateNotificationView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="UpdateNotificationView" /> class.</summary>
    public UpdateNotificationView()
    {
        // InitializeComponent loads this view's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
