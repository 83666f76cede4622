/*
 * Sends activation and deactivation requests as JSON POSTs through the supplied HttpClient and
 * turns server failures into ActivationException. Both calls share PostAsync for serialising and
 * MapFailure for non-success codes. Activation also parses the body and requires a non-empty
 * licence token, while deactivation only checks the status. Transport errors such as
 * HttpRequestException are not caught here and reach the caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using GallaRio.Licensing.Contracts;

namespace GallaRio.Licensing;

/// <summary>
/// Talks to the activation server. The base address lives on the supplied <see cref="HttpClient"/>.
/// </summary>
public sealed class HttpActivationClient
{
    private readonly HttpClient _httpClient;

    public HttpActivationClient(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    /// <summary>Returns the signed licence token on success. Throws <see cref="ActivationException"/> for failures the UI must distinguish.</summary>
    public async Task<string> ActivateAsync(
        string key,
        string fingerprint,
        string machineName,
        string appVersion,
        CancellationToken ct)
    {
        var request = new ActivationRequest(key, fingerprint, machineName, appVersion);

        using HttpResponseMessage response = await PostAsync("/api/v1/activate", request, ct);

        // The status is checked before the body is read, so an error response is never parsed; for
        // example a 409 throws NoSeatsFree.
        if (!response.IsSuccessStatusCode)
        {
            throw MapFailure(response.StatusCode);
        }

        string body = await response.Content.ReadAsStringAsync(ct);
        ActivationResponse? parsed;
        try
        {
            // A body of the literal JSON null deserialises to null instead of throwing, and the
            // token check below catches it.
            parsed = JsonSerializer.Deserialize<ActivationResponse>(body, LicensingJson.Options);
        }
        catch (JsonException)
        {
            // Malformed JSON is reported as Unexpected rather than letting JsonException escape to
            // the caller.
            throw new ActivationException(
                ActivationFailureReason.Unexpected, "The activation server's response could not be read.");
        }

        string? token = parsed?.LicenceToken;
        // A missing licenceToken field and an empty string both count as no licence.
        if (string.IsNullOrEmpty(token))
        {
            throw new ActivationException(
                ActivationFailureReason.Unexpected, "The activation server did not return a licence.");
        }

        return token;
    }

    /// <summary>Frees this install's seat on the server.</summary>
    public async Task DeactivateAsync(string key, string fingerprint, CancellationToken ct)
    {
        var request = new DeactivationRequest(key, fingerprint);
        using HttpResponseMessage response = await PostAsync("/api/v1/deactivate", request, ct);

        if (!response.IsSuccessStatusCode)
        {
            throw MapFailure(response.StatusCode);
        }
    }

    private async Task<HttpResponseMessage> PostAsync<T>(string path, T body, CancellationToken ct)
    {
        string json = JsonSerializer.Serialize(body, LicensingJson.Options);
        using var content = new StringContent(json, Encoding.UTF8, "application/json");
        // The path starts with a slash, so it resolves from the root of the client's BaseAddress
        // and any path on that address is dropped. The response is returned undisposed, so callers
        // own it.
        return await _httpClient.PostAsync(path, content, ct);
    }

    /// <summary>
    /// Only 404, 409 and 410 get their own reasons; every other code maps to Unexpected with the
    /// number in the message, e.g. 503 gives "The activation server returned 503."
    /// </summary>
    private static ActivationException MapFailure(HttpStatusCode statusCode) => statusCode switch
    {
        HttpStatusCode.NotFound => new ActivationException(ActivationFailureReason.UnknownKey, "This licence key is not recognised."),
        HttpStatusCode.Conflict => new ActivationException(ActivationFailureReason.NoSeatsFree, "No activation seats remain on this licence."),
        HttpStatusCode.Gone => new ActivationException(ActivationFailureReason.Revoked, "This licence has been revoked."),
        _ => new ActivationException(ActivationFailureReason.Unexpected, $"The activation server returned {(int)statusCode}."),
    };
}
