using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace GallaRio.App.ViewModels;

/// <summary>
/// Zoom and pan state for previews.
///
/// Zoom is explicit: the caller sets the page size and viewport and reads back
/// <see cref="Zoom"/>, <see cref="PanX"/> and <see cref="PanY"/>; there is no implicit measure coupling and no re-entrant flag.
/// </summary>
public sealed partial class ViewTransform : ObservableObject
{
    /// <summary>
    /// Step is added to Zoom as-is. ZoomTo rounds to six places so that steps land on exact values:
    /// 1.0 + 0.2 - 0.2 comes back to exactly 1.0, and CanReset turns false again.
    /// </summary>
    public const double MinZoom = 0.05;
    public const double MaxZoom = 5.0;
    public const double Step = 0.2;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ZoomInCommand), nameof(ZoomOutCommand), nameof(ResetCommand))]
    private double _zoom = 1.0;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ResetCommand))]
    private double _panX;

    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ResetCommand))]
    private double _panY;

    private double _viewportWidth;
    private double _viewportHeight;
    private double _pageWidth;
    private double _pageHeight;

    private bool CanZoomIn => Zoom < MaxZoom;
    private bool CanZoomOut => Zoom > MinZoom;
    private bool CanReset => Zoom != 1.0 || PanX != 0.0 || PanY != 0.0;

    /// <summary>
    /// The buttons zoom about the origin (anchor 0, 0). ZoomInAt and ZoomOutAt take the anchor from
    /// the caller.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanZoomIn))] public void ZoomIn() => ZoomTo(Zoom + Step, 0, 0);

    [RelayCommand(CanExecute = nameof(CanZoomOut))] public void ZoomOut() => ZoomTo(Zoom - Step, 0, 0);

    /// <summary>Zoom keeping the point under (<paramref name="anchorX"/>, <paramref name="anchorY"/>) fixed.</summary>
    public void ZoomInAt(double anchorX, double anchorY) => ZoomTo(Zoom + Step, anchorX, anchorY);

    public void ZoomOutAt(double anchorX, double anchorY) => ZoomTo(Zoom - Step, anchorX, anchorY);

    public void PanBy(double dx, double dy)
    {
        PanX += dx;
        PanY += dy;
        ClampPan();
    }

    /// <summary>The area and the page on it, both in screen pixels as the preview lays them out.</summary>
    public void SetViewport(double width, double height, double pageWidth, double pageHeight)
    {
        _viewportWidth = width;
        _viewportHeight = height;
        _pageWidth = pageWidth;
        _pageHeight = pageHeight;
        ClampPan();
    }

    [RelayCommand(CanExecute = nameof(CanReset))]
    public void Reset()
    {
        Zoom = 1;
        PanX = 0;
        PanY = 0;
    }

    private void ZoomTo(double zoom, double anchorX, double anchorY)
    {
        // Old is never below MinZoom, because OnZoomChanged clamps every assignment. So the
        // divisions below never divide by zero.
        var old = Zoom;
        var clamped = Math.Round(Math.Clamp(zoom, MinZoom, MaxZoom), 6);

        // The point under the anchor stays under the anchor.
        var panX = anchorX - (anchorX - PanX) * clamped / old;
        var panY = anchorY - (anchorY - PanY) * clamped / old;
        // Both pans are computed before Zoom is set, because setting Zoom clamps the current pan.
        // Example: anchor 100, pan 0, zoom 1 to 2 gives pan 100 - 100 × 2 = -100.
        Zoom = clamped;
        PanX = panX;
        PanY = panY;
        ClampPan();
    }

    /// <summary>
    /// Pan is what keeps the sheet visible: with the page larger than the area, its edge may not pass the opposite edge. When the page fits, the
    /// allowed range is zero and the sheet sits dead centre.
    /// </summary>
    private void ClampPan()
    {
        PanX = ClampAxis(PanX, _viewportWidth, _pageWidth);
        PanY = ClampAxis(PanY, _viewportHeight, _pageHeight);
    }

    private double ClampAxis(double pan, double viewport, double page)
    {
        if (viewport <= 0)
        {
            // Not laid out yet. Nothing to clamp against.
            return pan;
        }

        var displayed = page * Zoom;
        // Example: a page 800 wide at zoom 1.5 is 1200 in a viewport of 1000, so the limit is 100
        // and pan stays within ±100.
        var limit = Math.Max(0, (displayed - viewport) / 2);
        return Math.Clamp(pan, -limit, limit);
    }

    partial void OnZoomChanged(double value)
    {
        // Assigning inside the changed hook raises it again only if the clamp altered the value,
        // so it settles after one more call.
        Zoom = Math.Clamp(value, MinZoom, MaxZoom);
        ClampPan();
    }
}
