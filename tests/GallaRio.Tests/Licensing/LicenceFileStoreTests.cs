using System.Buffers.Text;
using System.Security.Cryptography;
using GallaRio.Core.Storage;
using GallaRio.Licensing;

namespace GallaRio.Tests.Licensing;

public sealed class LicenceFileStoreTests : IDisposable
{
    private const string ThisMachine = "this-machine";
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly MemoryMarker _marker = new();
    private readonly StoragePaths _paths;

    public LicenceFileStoreTests() => _paths = new StoragePaths(_root);

    public void Dispose()
    {
        _key.Dispose();
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }

    private LicenceFileStore Store(Func<string>? fingerprint = null) =>
        new(_paths, _key, fingerprint ?? (() => ThisMachine), _marker);

    [Fact]
    public void No_file_reads_as_None()
    {
        Assert.Equal(new LicenceStatus(LicenceState.None), Store().Read());
    }

    [Theory]
    [InlineData("garbage")]
    [InlineData("a.b.c")]
    [InlineData("other key")]
    [InlineData("altered payload")]
    [InlineData("not json")]
    public void A_token_that_does_not_verify_reads_as_Tampered_and_sets_no_marker(string kind)
    {
        using var otherKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        string good = TestTokens.Sign(_key, TestTokens.For(ThisMachine));
        string signature = good.Split('.')[1];
        string notJson = Base64Url.EncodeToString("not json"u8);
        string token = kind switch
        {
            "other key" => TestTokens.Sign(otherKey, TestTokens.For(ThisMachine)),
            "altered payload" => Base64Url.EncodeToString("{\"key\":\"X\"}"u8) + "." + signature,
            "not json" => notJson + "." + Base64Url.EncodeToString(
                _key.SignData(Base64Url.DecodeFromChars(notJson), HashAlgorithmName.SHA256, DSASignatureFormat.IeeeP1363FixedFieldConcatenation)),
            _ => kind,
        };

        Store().Write(token);

        Assert.Equal(LicenceState.Tampered, Store().Read().State);
        Assert.Null(_marker.Value);
    }

    [Theory]
    [InlineData(ThisMachine, true, LicenceState.Valid)]
    [InlineData("another-machine", true, LicenceState.WrongMachine)]
    [InlineData(ThisMachine, false, LicenceState.Deactivated)]
    public void A_verified_licence_reads_by_fingerprint_then_marker(string fingerprint, bool keepMarker, LicenceState expected)
    {
        Licence licence = TestTokens.For(fingerprint);
        Store().Write(TestTokens.Sign(_key, licence));
        if (!keepMarker)
            _marker.Delete();

        Assert.Equal(new LicenceStatus(expected, licence), Store().Read());
    }

    [Fact]
    public void A_fingerprint_that_throws_reads_as_Unreadable()
    {
        Store().Write(TestTokens.Sign(_key, TestTokens.For(ThisMachine)));

        var status = Store(() => throw new InvalidOperationException("no WMI")).Read();

        Assert.Equal(LicenceState.Unreadable, status.State);
    }
}
