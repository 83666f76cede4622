using System.Windows.Controls;

namespace GallaRio.App.Views;

/// <summary>The History screen: the folder's recent records, and the detail of the selected one.</summary>
public partial class HistoryView : UserControl
{
    /// <summary>Initialises a new instance of the <see cref="HistoryView" /> class.</summary>
    public HistoryView()
    {
        // InitializeComponent loads the history list and detail from the XAML markup.
        InitializeComponent();
    }
}
