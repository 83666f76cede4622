/*
 * Turns the Enabled attached property into event wiring on a TextBox. The handlers look up the
 * scope from the box's DataContext each time an event fires, so a DataContext set or replaced
 * after enabling is picked up without rewiring.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GallaRio.App.ViewModels;

namespace GallaRio.App.Behaviors;

// Attaches an ICommitScope DataContext to a TextBox's focus and keyboard events:
// focus entry calls BeginEdit(), focus exit calls EndEdit(), and the Enter key calls Commit().
public static class CommitScope
{
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(CommitScope),
            new PropertyMetadata(false, OnEnabledChanged));

    public static void SetEnabled(DependencyObject element, bool value) => element.SetValue(EnabledProperty, value);
    public static bool GetEnabled(DependencyObject element) => (bool)element.GetValue(EnabledProperty);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Elements other than TextBox are ignored, so the property has no effect on them.
        if (d is not TextBox box)
        {
            return;
        }

        // Handlers are always detached first, so setting Enabled to true twice never subscribes
        // them twice, and setting it to false leaves the box unhooked.
        box.GotFocus -= OnGotFocus;
        box.LostFocus -= OnLostFocus;
        box.KeyDown -= OnKeyDown;
        if (e.NewValue is true)
        {
            box.GotFocus += OnGotFocus;
            box.LostFocus += OnLostFocus;
            box.KeyDown += OnKeyDown;
        }
    }

    private static void OnGotFocus(object sender, RoutedEventArgs e) => Scope(sender)?.BeginEdit();
    private static void OnLostFocus(object sender, RoutedEventArgs e) => Scope(sender)?.EndEdit();
    private static void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Only Enter commits, and the key event is not marked handled, so it keeps routing.
        if (e.Key == Key.Enter)
        {
            Scope(sender)?.Commit();
        }
    }

    /// <summary>
    /// Returns null when the DataContext doesn't implement ICommitScope, which makes every handler
    /// a no-op.
    /// </summary>
    private static ICommitScope? Scope(object sender) => (sender as TextBox)?.DataContext as ICommitScope;
}
