using System.IO.Packaging;

namespace GallaRio.App.Shells;

/// <summary>
/// The shell layouts GallaRio can run.
/// </summary>
public sealed class ShellCatalog
{
    /// <summary>
    /// Resolve falls back to the first entry, so this list must never be empty.
    /// </summary>
    public IReadOnlyList<ShellDescriptor> Available { get; } =
    [
        new("Default", "Default layout", new Uri("pack://application:,,,/GallaRio.App;component/Shells/DefaultShell.xaml")),
    ];

    // Registers the pack:// scheme before any pack URI is built.
    static ShellCatalog() => _ = PackUriHelper.UriSchemePack;

    /// <summary>An unknown key resolves to the default shell.</summary>
    public ShellDescriptor Resolve(string key) => Available.FirstOrDefault(s => s.Key == key) ?? Available[0];
}
