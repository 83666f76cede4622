using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using GallaRio.Core.Settings;

namespace GallaRio.App.ViewModels;

/// <summary>
/// One preview pane: a window onto a rendering mode of the shared composite.
/// It owns its own <see cref="Image"/> because each mode renders to a different bitmap;
/// the <see cref="Transform"/> it shows is passed in by its owner.
/// </summary>
public sealed partial class PreviewPaneViewModel : ObservableObject
{
    /// <summary>
    /// A pane is shown until its owner hides it.
    /// </summary>
    [ObservableProperty]
    private bool _isVisible = true;

    [ObservableProperty]
    private SpotViewModel? _selectedSpot;

    [ObservableProperty]
    private WriteableBitmap? _image;

    [ObservableProperty]
    private bool _isEstimate;

    [ObservableProperty]
    private bool _isTrapCapped;

    /// <summary>
    /// Spots is never replaced, so the handler added in the constructor covers its whole lifetime.
    /// </summary>
    public ObservableCollection<SpotViewModel> Spots { get; } = new();

    public bool HasSpots => Spots.Count > 0;

    public PreviewPaneViewModel(PreviewPaneKind kind, string title, ViewTransform transform)
    {
        Kind = kind;
        Title = title;
        Transform = transform;
        // HasSpots is computed, so every add, remove or clear must raise it.
        Spots.CollectionChanged += (_, _) => OnPropertyChanged(nameof(HasSpots));
    }

    public PreviewPaneKind Kind { get; }

    public string Title { get; }

    public ViewTransform Transform { get; }
}
