using System.Windows;
using GallaRio.Imaging;

namespace GallaRio.App.Views;

/// <summary>The expandable detail under the Soft area line.</summary>
public partial class SoftAreaDetails : System.Windows.Controls.UserControl
{
    /// <summary>Dependency property for Message.</summary>
    public static readonly DependencyProperty MessageProperty =
        DependencyProperty.Register(nameof(Message), typeof(string), typeof(SoftAreaDetails));

    /// <summary>Dependency property for Census.</summary>
    public static readonly DependencyProperty CensusProperty =
        DependencyProperty.Register(nameof(Census), typeof(AlphaCensus), typeof(SoftAreaDetails));

    /// <summary>Dependency property for Threshold.</summary>
    public static readonly DependencyProperty ThresholdProperty =
        DependencyProperty.Register(
            nameof(Threshold),
            typeof(int?),
            typeof(SoftAreaDetails),
            new PropertyMetadata(null, (d, _) => ((SoftAreaDetails)d).UpdateLegend()));

    /// <summary>Initialises a new instance of the <see cref="SoftAreaDetails" /> class.</summary>
    public SoftAreaDetails()
    {
        // UpdateLegend uses the named Legend and RemovedLabel elements, so it must come after
        // InitializeComponent.
        InitializeComponent();
        // The Threshold callback doesn't run for its null default, so this call hides the legend
        // at start.
        UpdateLegend();
    }

    /// <summary>The line this explains (the Soft area line's text).</summary>
    public string? Message
    {
        get => (string?)GetValue(MessageProperty);
        set => SetValue(MessageProperty, value);
    }

    /// <summary>The alpha census shown in the two lists.</summary>
    public AlphaCensus? Census
    {
        get => (AlphaCensus?)GetValue(CensusProperty);
        set => SetValue(CensusProperty, value);
    }

    /// <summary>The soft-pixel threshold, for the Removed row's legend line.</summary>
    /// <remarks>
    /// Without one the legend is hidden.
    /// </remarks>
    public int? Threshold
    {
        get => (int?)GetValue(ThresholdProperty);
        set => SetValue(ThresholdProperty, value);
    }

    private void UpdateLegend()
    {
        Legend.Visibility = Threshold is null ? Visibility.Collapsed : Visibility.Visible;
        // A threshold of 128 reads "Removed (less opaque than 128)"; a null one prints nothing,
        // but the legend is collapsed then.
        RemovedLabel.Text = $"Removed (less opaque than {Threshold})";
    }
}
