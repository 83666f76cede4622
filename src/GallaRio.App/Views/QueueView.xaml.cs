using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>The Queue panel: the drop area, the file list, and the Convert bar.</summary>
public partial class QueueView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="QueueView" /> class.</summary>
    public QueueView()
    {
        // InitializeComponent loads the drop area, list and Convert bar from XAML.
        InitializeComponent();
    }
}
