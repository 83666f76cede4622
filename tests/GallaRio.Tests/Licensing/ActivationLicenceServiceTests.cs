/*
 * Tests ActivationLicenceService with a licence file store keyed by a fresh P-256 key, an
 * in-memory marker and a RefusingActivationServer. Service wires the store, an
 * HttpActivationClient, the fingerprint and machine-name suppliers and the app version. The tests
 * check that a refused activation stores nothing, that a malformed key never reaches the network,
 * that releasing clears local leftovers, and that a refused release keeps the licence.
 */
using System.Net;
using System.Security.Cryptography;
using GallaRio.Core.Storage;
using GallaRio.Licensing;
using GallaRio.Stubs;

namespace GallaRio.Tests.Licensing;

public sealed class ActivationLicenceServiceTests : IDisposable
{
    private const string ThisMachine = "this-machine";
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    /// <summary>
    /// Created per test; tokens signed with it are checked by the store.
    /// </summary>
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// The tests read its Value to see whether a marker was set or cleared.
    /// </summary>
    private readonly MemoryMarker _marker = new();
    private readonly RefusingActivationServer _server = new();
    private readonly StoragePaths _paths;
    private readonly LicenceFileStore _store;

    public ActivationLicenceServiceTests()
    {
        _paths = new StoragePaths(_root);
        // The fingerprint supplier returns ThisMachine, so tokens issued for ThisMachine match
        // this store.
        _store = new LicenceFileStore(_paths, _key, () => ThisMachine, _marker);
    }

    public void Dispose()
    {
        _server.Dispose();
        _key.Dispose();
        // The root may never have been created when nothing was written.
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }

    /// <summary>
    /// Defaults to a client aimed at the refusing server; a test can pass its own client.
    /// </summary>
    private ActivationLicenceService Service(HttpClient? http = null) => new(
        _store,
        new HttpActivationClient(http ?? new HttpClient { BaseAddress = _server.BaseAddress }),
        () => ThisMachine,
        () => "PC-1",
        "1.0.0");

    [Fact]
    public async Task Activating_a_key_the_server_refuses_stores_nothing()
    {
        var service = Service();

        var ex = await Assert.ThrowsAsync<ActivationException>(
            () => service.ActivateAsync(" abcde-12345-fghij-67890-klmno ", CancellationToken.None));

        Assert.Equal(ActivationFailureReason.UnknownKey, ex.Reason);
        Assert.False(File.Exists(_paths.LicenceFile));
        Assert.Null(_marker.Value);
        Assert.Equal(LicenceState.None, service.Current.State);
    }

    [Fact]
    public async Task A_malformed_key_is_refused_without_a_request()
    {
        var handler = new AnsweringHandler(HttpStatusCode.OK, """{"licenceToken":"abc.def"}""");

        var ex = await Assert.ThrowsAsync<ActivationException>(
            () => Service(handler.Client()).ActivateAsync("ABCDE-12345-FGHIJ-67890", CancellationToken.None));

        Assert.Equal(ActivationFailureReason.MalformedKey, ex.Reason);
        Assert.Empty(handler.Requests);
    }

    [Fact]
    public async Task Releasing_without_a_licence_removes_the_local_leftovers()
    {
        Directory.CreateDirectory(_root);
        // A damaged licence file and a set marker, with no valid licence behind them.
        File.WriteAllText(_paths.LicenceFile, "damaged");
        _marker.Value = Guid.NewGuid();

        await Service().ReleaseAsync(CancellationToken.None);

        Assert.False(File.Exists(_paths.LicenceFile));
        Assert.Null(_marker.Value);
    }

    [Fact]
    public async Task A_release_the_server_refuses_keeps_the_licence()
    {
        Licence licence = TestTokens.For(ThisMachine);
        // A valid signed token for this machine is already on disk.
        _store.Write(TestTokens.Sign(_key, licence));
        var service = Service();

        var ex = await Assert.ThrowsAsync<LicenceReleaseException>(() => service.ReleaseAsync(CancellationToken.None));

        // The server's refusal is kept as the inner ActivationException.
        Assert.Equal(ActivationFailureReason.UnknownKey, Assert.IsType<ActivationException>(ex.InnerException).Reason);
        // The licence is still reported as valid afterwards.
        Assert.Equal(new LicenceStatus(LicenceState.Valid, licence), service.Current);
    }
}
