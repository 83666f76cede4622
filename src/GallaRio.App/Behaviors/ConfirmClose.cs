/*
 * Wires the Enabled attached property to the Window.Closing event. OnClosing reads the guard from
 * the DataContext at close time, so the guard can be set or replaced after enabling.
 */
using System.ComponentModel;
using System.Windows;
using GallaRio.App.ViewModels;

namespace GallaRio.App.Behaviors;

// Opt-in interception of a window's close: when enabled, the window's ICloseGuard DataContext
// is asked to confirm, and a refusal cancels the close.
public static class ConfirmClose
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ConfirmClose),
            new PropertyMetadata(false, OnEnabledChanged));

    public static void SetEnabled(DependencyObject element, bool value) => element.SetValue(EnabledProperty, value);
    public static bool GetEnabled(DependencyObject element) => (bool)element.GetValue(EnabledProperty);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Elements that aren't windows are ignored.
        if (d is not Window window)
        {
            return;
        }

        // Unsubscribing before resubscribing keeps at most one Closing handler per window.
        window.Closing -= OnClosing;
        if (e.NewValue is true)
        {
            window.Closing += OnClosing;
        }
    }

    internal static void OnClosing(object? sender, CancelEventArgs e)
    {
        // A DataContext that doesn't implement ICloseGuard lets the close proceed.
        if (sender is FrameworkElement { DataContext: ICloseGuard guard } && !guard.ConfirmClose())
        {
            e.Cancel = true;
        }
    }
}
