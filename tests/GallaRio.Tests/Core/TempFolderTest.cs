using GallaRio.Core.Storage;

namespace GallaRio.Tests.Core;

/// <summary>Each test gets its own data folder under the temp path, removed afterwards.</summary>
public abstract class TempFolderTest : IDisposable
{
    protected TempFolderTest()
    {
        Paths = new StoragePaths(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        Paths.EnsureCreated();
    }

    protected StoragePaths Paths { get; }

    public void Dispose() => Directory.Delete(Paths.Root, recursive: true);
}
