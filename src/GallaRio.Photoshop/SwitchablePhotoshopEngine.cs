namespace GallaRio.Photoshop;

/// <summary>
/// Fronts the engine for the current selection; <see cref="UpdateSelection"/> builds a new one, and a job already
/// running keeps the engine it started on.
/// </summary>
public sealed class SwitchablePhotoshopEngine(PhotoshopSelection selection, Func<PhotoshopSelection, IPhotoshopEngine> create)
    : IPhotoshopEngine
{
    private volatile IPhotoshopEngine _current = create(selection);

    public PhotoshopInstallation? Installation => _current.Installation;

    public void UpdateSelection(PhotoshopSelection selection) => _current = create(selection);

    public Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct) =>
        _current.ProcessAsync(request, ct);
}
