/*
 * One shell layout: the key it is looked up by, its display name and its XAML resource.
 */
namespace GallaRio.App.Shells;

public sealed record ShellDescriptor(string Key, string DisplayName, Uri ResourceUri);
