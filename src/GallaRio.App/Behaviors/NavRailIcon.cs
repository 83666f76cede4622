/*
 * Declares a Geometry attached property with no default value, so GetGeometry returns null where
 * none is set. Nothing here reacts to changes.
 */
using System.Windows;
using System.Windows.Media;

namespace GallaRio.App.Behaviors;

public static class NavRailIcon
{
    public static readonly DependencyProperty GeometryProperty =
        DependencyProperty.RegisterAttached("Geometry", typeof(Geometry), typeof(NavRailIcon));

    public static void SetGeometry(DependencyObject element, Geometry value) => element.SetValue(GeometryProperty, value);
    public static Geometry? GetGeometry(DependencyObject element) => (Geometry?)element.GetValue(GeometryProperty);
}
