using System.Windows;

namespace GallaRio.App.Views;

/// <summary>A small circled ? help badge.</summary>
public partial class HelpBadge : System.Windows.Controls.UserControl
{
    /// <summary>Initialises a new instance of the <see cref="HelpBadge" /> class.</summary>
    public HelpBadge()
    {
        // InitializeComponent loads the badge's XAML; named elements exist only after it returns.
        InitializeComponent();
    }
}
