/*
 * Keeps a paper width and a design spacing within fixed ranges, and recomputes two candidate
 * layouts plus their diagram geometry whenever either value or the page size changes. The
 * candidates repeat the page across the paper along its width or along its height. A change raises
 * SettingsChanged at once, unless BeginEdit has opened an edit; then one notification waits for
 * EndEdit or Commit. With no page size, every layout and diagram property is reset to empty or
 * zero.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.Core.Layout;
using GallaRio.Imaging;

namespace GallaRio.App.ViewModels;

public sealed partial class LayoutCalculatorViewModel : ObservableObject, ICommitScope
{
    public const double MinPaperWidthMm = 1;
    public const double MinDesignDistanceMm = 0;
    public const double MaxPaperWidthMm = 5000;
    public const double MaxDesignDistanceMm = 5000;

    [ObservableProperty]
    public partial double PaperWidthMm { get; set; } = 1;

    [ObservableProperty] 
    public partial double DesignDistanceMm {  get; set; }

    [ObservableProperty] 
    public partial LayoutResult? WidthLayout { get; set; }

    [ObservableProperty]
    public partial LayoutResult? HeightLayout { get; set; }

    [ObservableProperty]
    public partial IReadOnlyList<LayoutDiagramItem> WidthDiagramItems { get; set; } = Array.Empty<LayoutDiagramItem>();

    [ObservableProperty]
    public partial IReadOnlyList<LayoutDiagramItem> HeightDiagramItems { get; set; } = Array.Empty<LayoutDiagramItem>();

    [ObservableProperty]
    public partial double WidthDiagramTotalWidthMm { get; set; }

    [ObservableProperty]
    public partial double HeightDiagramTotalWidthMm { get; set; }

    [ObservableProperty]
    public partial double WidthDiagramHeightMm { get; set; }

    [ObservableProperty]
    public partial double HeightDiagramHeightMm { get; set; }

    [ObservableProperty]
    public partial double WidthDiagramPaperHeightMm { get; set; }

    [ObservableProperty]
    public partial double HeightDiagramPaperHeightMm { get; set; }

    // Vertical distance from the paper top edge to the design top edge.
    // From PaperMarginFraction.
    [ObservableProperty]
    public partial double WidthDiagramDesignTopMm { get; set; }

    [ObservableProperty]
    public partial double HeightDiagramDesignTopMm { get; set; }

    [ObservableProperty]
    public partial bool IsWidthLayoutBest { get; set; }

    [ObservableProperty]
    public partial bool IsHeightLayoutBest { get; set; }

    [ObservableProperty]
    public partial bool HasLayout { get; set; }

    public event EventHandler? SettingsChanged;

    /// <summary>
    /// A NaN input falls back to the previous value, and any other input is pinned into range, so
    /// 6000 becomes 5000 and -3 becomes the minimum.
    /// </summary>
    private static double Clamp(double value, double previous, double min, double max) => double.IsNaN(value) ? previous : Math.Clamp(value, min, max);
    

    public void BeginEdit()
    {
        _isEditing = true;
    }

    public void EndEdit()
    {
        // Editing is cleared before Commit, so changes made after EndEdit notify at once instead
        // of being deferred again.
        _isEditing = false;
        Commit();
    }

    /// <summary>
    /// Raises <see cref="SettingsChanged"/> once if an edit was deferred. No-op otherwise.
    /// </summary>
    public void Commit()
    {
        // Commit does not check _isEditing, so calling it inside an open edit still releases a
        // deferred notification straight away.
        if (_pendingCommit == false)
            return;

        _pendingCommit = false;
        SettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void DeferOrRaiseSettingsChanged()
    {
        if (_isEditing)
        {
            _pendingCommit = true;
            return;
        }

        SettingsChanged?.Invoke(this, EventArgs.Empty);

    }

    /// <summary>
    /// The share of the design's height left as blank paper above it, and again below it, in each
    /// diagram.
    /// </summary>
    private const double PaperMarginFraction = 0.10;

    /// <summary>
    /// A null size means there is no page to lay out, and Recalculate then clears all results.
    /// </summary>
    private PageSize? _pageSize;

    private bool _isEditing;
    private bool _pendingCommit;

    [RelayCommand]
    private void IncrementPaperWidth() => StepAndCommit(() => PaperWidthMm += 1);

    [RelayCommand]
    private void DecrementPaperWidth() => StepAndCommit(() => PaperWidthMm -= 1);

    [RelayCommand]
    private void IncrementDesignDistance() => StepAndCommit(() => DesignDistanceMm += 1);

    [RelayCommand]
    private void DecrementDesignDistance() => StepAndCommit(() => DesignDistanceMm -= 1);

    /// <summary>
    /// Steps always notify at once. During an edit, the step sets the pending flag and Commit
    /// raises the event. Outside an edit, the step raises the event itself, and Commit finds
    /// nothing pending.
    /// </summary>
    private void StepAndCommit(Action step) { step(); Commit(); }

    public void SetPageSize(PageSize? size)
    {
        _pageSize = size;
        Recalculate();
    }

    partial void OnPaperWidthMmChanged(double oldValue, double newValue)
    {
        // Writing back the clamped value runs this handler again with an in-range value, and that
        // pass recalculates and notifies. Returning here stops the work from happening twice. For
        // example, 6000 is written back as 5000, and the second pass handles 5000.
        var clamped = Clamp(newValue, oldValue, MinPaperWidthMm, MaxPaperWidthMm);
        
        if (!clamped.Equals(newValue))
        {
            PaperWidthMm = clamped;
            return;
        }

        Recalculate();
        DeferOrRaiseSettingsChanged();
    }

    partial void OnDesignDistanceMmChanged(double oldValue, double newValue)
    {
        var clamped = Clamp(newValue, oldValue, MinDesignDistanceMm, MaxDesignDistanceMm);
        if (!clamped.Equals(newValue))
        {
            DesignDistanceMm = clamped;
            return;
        }

        Recalculate();
        DeferOrRaiseSettingsChanged();
    }

    private void Recalculate()
    {
        // With no page size, every output is cleared so the view shows no stale layout.
        if (_pageSize is not { } size)
        {
            WidthLayout = null;
            HeightLayout = null;
            WidthDiagramItems = Array.Empty<LayoutDiagramItem>();
            HeightDiagramItems = Array.Empty<LayoutDiagramItem>();
            WidthDiagramTotalWidthMm = 0;
            HeightDiagramTotalWidthMm = 0;
            WidthDiagramHeightMm = 0;
            HeightDiagramHeightMm = 0;
            WidthDiagramPaperHeightMm = 0;
            HeightDiagramPaperHeightMm = 0;
            WidthDiagramDesignTopMm = 0;
            HeightDiagramDesignTopMm = 0;
            IsWidthLayoutBest = false;
            IsHeightLayoutBest = false;
            HasLayout = false;
            return;
        }

        var (widthLayout, heightLayout) = LayoutCalculator.CalculateBoth(
            PaperWidthMm,
            size.WidthMm,
            size.HeightMm,
            DesignDistanceMm);

        WidthLayout = widthLayout;
        HeightLayout = heightLayout;

        // On a tie both flags are true, so both layouts can be marked best.
        IsWidthLayoutBest = widthLayout.CoveragePercent >= heightLayout.CoveragePercent;
        IsHeightLayoutBest = heightLayout.CoveragePercent >= widthLayout.CoveragePercent;

        HasLayout = true;

        // The width diagram repeats the page's width and the height diagram its height, each with
        // the same design spacing.
        WidthDiagramItems = LayoutCalculator.BuildDiagram(
            size.WidthMm,
            DesignDistanceMm,
            widthLayout
        );

        HeightDiagramItems = LayoutCalculator.BuildDiagram(
            size.HeightMm,
            DesignDistanceMm,
            heightLayout
        );

        WidthDiagramTotalWidthMm =
            DiagramTotalWidthMm(WidthDiagramItems);

        HeightDiagramTotalWidthMm =
            DiagramTotalWidthMm(HeightDiagramItems);

        // Each diagram's height is the page dimension that is not repeated, so the two swap width
        // and height.
        WidthDiagramHeightMm = size.HeightMm;
        HeightDiagramHeightMm = size.WidthMm;

        // For example, a design height of 200 gives a top offset of 20, and the paper height below
        // becomes 200 + 2×20 = 240.
        WidthDiagramDesignTopMm =
            WidthDiagramHeightMm * PaperMarginFraction;
        HeightDiagramDesignTopMm =
            HeightDiagramHeightMm * PaperMarginFraction;

        WidthDiagramPaperHeightMm =
            WidthDiagramHeightMm + (2 * WidthDiagramDesignTopMm);

        HeightDiagramPaperHeightMm =
            HeightDiagramHeightMm + (2 * HeightDiagramDesignTopMm);
    }

    private double DiagramTotalWidthMm(
        IReadOnlyList<LayoutDiagramItem> items
    )
    {
        // The diagram spans the wider of the paper and the last item's right edge. A paper width
        // of 300 with a last item at 250 that is 80 wide gives 330.
        var last = items[^1];

        return Math.Max(
            PaperWidthMm,
            last.PositionMm + last.WidthMm);
    }
}
