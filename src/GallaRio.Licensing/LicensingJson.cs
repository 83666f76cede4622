using System.Text.Json;

namespace GallaRio.Licensing;

/// <summary>
/// The JSON settings shared by the licence token payload and the activation server's requests and responses.
/// </summary>
public static class LicensingJson
{
    public static JsonSerializerOptions Options { get; } = new JsonSerializerOptions(JsonSerializerDefaults.Web);
}
