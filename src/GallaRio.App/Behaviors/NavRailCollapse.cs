/*
 * Declares an inheritable boolean attached property, so IsCollapsed set on a container is read by
 * every descendant that doesn't set its own value. It defaults to false and has no change
 * callback.
 */
using System.Windows;

namespace GallaRio.App.Behaviors;

public static class NavRailCollapse
{
    public static readonly DependencyProperty IsCollapsedProperty =
        DependencyProperty.RegisterAttached("IsCollapsed", typeof(bool), typeof(NavRailCollapse),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Inherits));

    public static void SetIsCollapsed(DependencyObject element, bool value) => element.SetValue(IsCollapsedProperty, value);
    public static bool GetIsCollapsed(DependencyObject element) => (bool)element.GetValue(IsCollapsedProperty);
}
