using System.Globalization;
using GallaRio.Licensing;

namespace GallaRio.Tests.Licensing;

public class LicenceKeyTests
{
    [Theory]
    [InlineData("ABCDE-12345-FGHIJ-67890-KLMNO", true)]
    [InlineData("  abcde-12345-fghij-67890-klmno\n", true)]
    [InlineData(null, false)]
    [InlineData("", false)]
    [InlineData("ABCDE-12345-FGHIJ-67890", false)]
    [InlineData("ABCDE-12345-FGHIJ-67890-KLMNOP", false)]
    [InlineData("ABCDE 12345 FGHIJ 67890 KLMNO", false)]
    [InlineData("ABCDE-12345-FGHIJ-67890-KLMNO-", false)]
    [InlineData("ÄBCDE-12345-FGHIJ-67890-KLMNO", false)]
    public void Key_shapes(string? key, bool wellFormed)
    {
        Assert.Equal(wellFormed, LicenceKey.IsWellFormed(key));
    }

    [Fact]
    public void Normalise_trims_and_upper_cases_whatever_the_culture()
    {
        CultureInfo before = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("tr-TR");
            Assert.Equal("ABCDI-12345-FGHIJ-67890-KLMNO", LicenceKey.Normalise(" abcdi-12345-fghij-67890-klmno "));
        }
        finally
        {
            CultureInfo.CurrentCulture = before;
        }
    }

    [Fact]
    public void Fingerprint_is_stable_lowercase_hex_of_the_trimmed_parts()
    {
        string fingerprint = MachineFingerprint.ComputeFrom(" guid ", "\tserial\n");

        // Pinned: any change to the hash moves every issued licence to WrongMachine.
        Assert.Equal("6fa4aa70eac3b2987fd4634d52c6a2d5cff0953beef45ad3f61e416301737835", fingerprint);
        Assert.NotEqual(fingerprint, MachineFingerprint.ComputeFrom("guid", "other"));
    }
}
