using System.Text.Json;
using System.Text.Json.Serialization;

namespace GallaRio.Core.Storage;

/// <summary>Reads and writes versioned JSON documents; writes are atomic (a temporary file moved over the target).</summary>
public static class JsonStore
{
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// The document at <paramref name="path"/>, or null when the file is missing or holds JSON null.
    /// Throws <see cref="CorruptDocumentException"/> for text that is not the document and
    /// <see cref="FutureSchemaException"/> for a schema version above <paramref name="supportedVersion"/>.
    /// </summary>
    public static T? Read<T>(string path, int supportedVersion = 1) where T : class, IVersionedDocument
    {
        if (!File.Exists(path))
        {
            return null;
        }

        var text = File.ReadAllText(path);
        try
        {
            using var parsed = JsonDocument.Parse(text);
            if (parsed.RootElement.ValueKind == JsonValueKind.Object
                && parsed.RootElement.TryGetProperty("schemaVersion", out var version)
                && version.TryGetInt32(out var found)
                && found > supportedVersion)
            {
                throw new FutureSchemaException(found, supportedVersion);
            }

            return parsed.RootElement.Deserialize<T>(Options);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException)
        {
            throw new CorruptDocumentException($"The file '{path}' could not be read: {ex.Message}", ex);
        }
    }

    public static void Write<T>(string path, T document)
    {
        if (Path.GetDirectoryName(path) is { Length: > 0 } folder)
        {
            Directory.CreateDirectory(folder);
        }

        var tmp = path + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(document, Options));
        File.Move(tmp, path, overwrite: true);
    }
}
