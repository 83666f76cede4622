namespace GallaRio.Photoshop;

/// <summary>Answers whether a file is on disk.</summary>
public interface IFileSystemProbe
{
    bool FileExists(string path);
}

/// <summary>The real file system.</summary>
public sealed class FileSystemProbe : IFileSystemProbe
{
    public bool FileExists(string path) => File.Exists(path);
}
