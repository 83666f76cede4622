/*
 * Tests HttpActivationClient against AnsweringHandler, which answers every request with a fixed
 * status and body and records each request's path and body. The tests cover the shape of the
 * activation request, how failure statuses map to reasons for both activate and deactivate, and
 * how answers without a usable token are rejected.
 */
using System.Net;
using GallaRio.Licensing;

namespace GallaRio.Tests.Licensing;

public class HttpActivationClientTests
{
    [Fact]
    public async Task Activate_posts_the_request_and_returns_the_token()
    {
        var handler = new AnsweringHandler(HttpStatusCode.OK, """{"licenceToken":"abc.def"}""");

        string token = await new HttpActivationClient(handler.Client())
            .ActivateAsync("ABCDE-12345-FGHIJ-67890-KLMNO", "fp", "PC-1", "1.2.3", CancellationToken.None);

        Assert.Equal("abc.def", token);
        var (path, body) = Assert.Single(handler.Requests);
        // A single request to this path, with a JSON body whose fields appear in this order.
        Assert.Equal("/api/v1/activate", path);
        Assert.Equal("""{"key":"ABCDE-12345-FGHIJ-67890-KLMNO","fingerprint":"fp","machineName":"PC-1","appVersion":"1.2.3"}""", body);
    }

    /// <summary>
    /// 404, 409 and 410 each map to their own reason; any other failure, such as 500, maps to
    /// Unexpected.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.NotFound, ActivationFailureReason.UnknownKey)]
    [InlineData(HttpStatusCode.Conflict, ActivationFailureReason.NoSeatsFree)]
    [InlineData(HttpStatusCode.Gone, ActivationFailureReason.Revoked)]
    [InlineData(HttpStatusCode.InternalServerError, ActivationFailureReason.Unexpected)]
    public async Task Failure_statuses_map_to_reasons_for_activate_and_deactivate(HttpStatusCode status, ActivationFailureReason reason)
    {
        var client = new HttpActivationClient(new AnsweringHandler(status).Client());

        var activate = await Assert.ThrowsAsync<ActivationException>(
            () => client.ActivateAsync("K", "fp", "PC-1", "1.0", CancellationToken.None));
        var deactivate = await Assert.ThrowsAsync<ActivationException>(
            () => client.DeactivateAsync("K", "fp", CancellationToken.None));

        Assert.Equal(reason, activate.Reason);
        Assert.Equal(reason, deactivate.Reason);
    }

    /// <summary>
    /// Unparseable text, JSON null, a missing field and an empty token each give Unexpected even
    /// under a 200 status.
    /// </summary>
    [Theory]
    [InlineData("not json")]
    [InlineData("null")]
    [InlineData("{}")]
    [InlineData("""{"licenceToken":""}""")]
    public async Task An_answer_without_a_usable_token_is_Unexpected(string body)
    {
        var client = new HttpActivationClient(new AnsweringHandler(HttpStatusCode.OK, body).Client());

        var ex = await Assert.ThrowsAsync<ActivationException>(
            () => client.ActivateAsync("K", "fp", "PC-1", "1.0", CancellationToken.None));

        Assert.Equal(ActivationFailureReason.Unexpected, ex.Reason);
    }
}
