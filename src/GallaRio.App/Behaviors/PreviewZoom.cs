/*
 * Connects a FrameworkElement that hosts a page to a ViewTransform. Setting the Transform attached
 * property subscribes mouse and size handlers. Wheel events zoom around the pointer, and
 * left-button drags pan by each mouse-move step. Every zoom or pan first calls ReportViewport so
 * the transform works with the current sizes of the element and the page. The drag in progress is
 * kept per element in the private DragPoint property, set on button down and cleared when mouse
 * capture is lost.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GallaRio.App.ViewModels;

namespace GallaRio.App.Behaviors;

public static class PreviewZoom
{
    public static readonly DependencyProperty TransformProperty =
        DependencyProperty.RegisterAttached("Transform", typeof(ViewTransform), typeof(PreviewZoom),
            new PropertyMetadata(null, OnTransformChanged));

    /// <summary>
    /// Holds the last pointer position during a drag, in element coordinates. When it is unset, no
    /// drag is in progress and OnMouseMove does nothing.
    /// </summary>
    private static readonly DependencyProperty DragPointProperty =
        DependencyProperty.RegisterAttached("DragPoint", typeof(Point?), typeof(PreviewZoom));

    public static void SetTransform(DependencyObject element, ViewTransform value) => element.SetValue(TransformProperty, value);
    public static ViewTransform? GetTransform(DependencyObject element) => (ViewTransform?)element.GetValue(TransformProperty);

    private static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement element)
        {
            return;
        }

        // All handlers are detached first, so setting Transform again never subscribes twice, and
        // clearing it leaves the element unhooked.
        element.MouseWheel -= OnMouseWheel;
        element.MouseLeftButtonDown -= OnMouseLeftButtonDown;
        element.MouseMove -= OnMouseMove;
        element.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        element.LostMouseCapture -= OnLostMouseCapture;
        element.SizeChanged -= OnSizeChanged;
        element.Loaded -= OnLoaded;

        if (e.NewValue is not ViewTransform)
        {
            return;
        }

        element.MouseWheel += OnMouseWheel;
        element.MouseLeftButtonDown += OnMouseLeftButtonDown;
        element.MouseMove += OnMouseMove;
        element.MouseLeftButtonUp += OnMouseLeftButtonUp;
        element.LostMouseCapture += OnLostMouseCapture;
        element.SizeChanged += OnSizeChanged;
        element.Loaded += OnLoaded;
        // Reports right away in case the element is already laid out. A zero size is skipped
        // inside ReportViewport.
        ReportViewport(element);
    }

    // Once loaded, the hosted page exists as the first visual child; its size changes are watched too.
    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element && PageOf(element) is { } page)
        {
            // Detaching first keeps a single page handler even if Loaded fires more than once.
            page.SizeChanged -= OnPageSizeChanged;
            page.SizeChanged += OnPageSizeChanged;
            ReportViewport(element);
        }
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e) => ReportViewport(sender as FrameworkElement);

    private static void OnPageSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // If the page's logical parent has no Transform set, ReportViewport returns without
        // effect.
        if (sender is FrameworkElement element && element.Parent is FrameworkElement host)
        {
            ReportViewport(host);
        }
    }

    /// <summary>
    /// The page is the first visual child. With no children, the page size is reported as 0 by 0.
    /// </summary>
    private static FrameworkElement? PageOf(FrameworkElement element) =>
        VisualTreeHelper.GetChildrenCount(element) > 0 ? VisualTreeHelper.GetChild(element, 0) as FrameworkElement : null;

    private static void ReportViewport(FrameworkElement? element)
    {
        var transform = element is null ? null : GetTransform(element);
        if (transform is null)
        {
            return;
        }

        // Skips reporting before layout or while the element is collapsed, so the transform never
        // receives a zero-sized viewport.
        if (element!.ActualWidth <= 0 || element.ActualHeight <= 0)
        {
            return;
        }

        var page = PageOf(element);
        transform.SetViewport(element.ActualWidth, element.ActualHeight,
            page?.ActualWidth ?? 0, page?.ActualHeight ?? 0);
    }

    private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }

        Wheel(element, e.GetPosition(element), e.Delta);
        // Marked handled so elements further up the tree don't also react to the wheel.
        e.Handled = true;
    }

    private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // A drag starts only if capture succeeds, so moves outside the element still reach it
        // while the button is held.
        if (sender is not FrameworkElement element || !element.CaptureMouse())
        {
            return;
        }

        element.Focus();
        element.SetValue(DragPointProperty, e.GetPosition(element));
        element.Cursor = Cursors.SizeAll;
        e.Handled = true;
    }

    private static void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (sender is not FrameworkElement element
            || element.GetValue(DragPointProperty) is not Point from)
        {
            return;
        }

        var to = e.GetPosition(element);
        Drag(element, from, to);
        // Storing the new position makes each move pan by the step since the last move, not by the
        // total since button down.
        element.SetValue(DragPointProperty, to);
    }

    private static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement element && element.IsMouseCaptured)
        {
            // Releasing capture raises LostMouseCapture, which ends the drag. That handler also
            // covers capture lost for other reasons.
            element.ReleaseMouseCapture();
        }
    }

    private static void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }

        element.ClearValue(DragPointProperty);
        // ClearValue returns the cursor to its styled or inherited value instead of forcing a
        // specific cursor.
        element.ClearValue(FrameworkElement.CursorProperty);
    }

    internal static void Wheel(FrameworkElement element, Point pointer, int delta)
    {
        var transform = GetTransform(element);
        if (transform is null || delta == 0)
        {
            return;
        }

        ReportViewport(element);
        // Offsets are measured from the element's centre. For a 400 by 300 element with the
        // pointer at (300, 100), offsetX is 100 and offsetY is -50.
        var offsetX = pointer.X - element.ActualWidth / 2;
        var offsetY = pointer.Y - element.ActualHeight / 2;
        // Only the sign of delta matters here; its size isn't passed on.
        if (delta > 0)
        {
            transform.ZoomInAt(offsetX, offsetY);
        }
        else
        {
            transform.ZoomOutAt(offsetX, offsetY);
        }
    }

    internal static void Drag(FrameworkElement element, Point from, Point to)
    {
        var transform = GetTransform(element);
        if (transform is null)
        {
            return;
        }

        ReportViewport(element);
        // Pans by the pointer's movement. A drag from (10, 10) to (25, 5) gives PanBy(15, -5).
        transform.PanBy(to.X - from.X, to.Y - from.Y);
    }
}
