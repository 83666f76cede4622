/*
 * Tests UnderbaseComposer.Compose, which turns art into a one-channel white-ink value per pixel,
 * and the edge width that UnderbaseSettings derives from its pixel amount and two dpi values.
 */
using GallaRio.Core.Devices;
using GallaRio.Imaging;
using GallaRio.Imaging.Underbase;

namespace GallaRio.Tests.Imaging;

public sealed class UnderbaseTests
{
    [Theory]
    [InlineData(0, 102)]
    [InlineData(10, 255)]
    [InlineData(150, 255)] // clamped to 100 %
    public void White_takes_under_white_within_the_fuzziness(int fuzziness, int nearWhiteInk)
    {
        // Opaque white, light grey 240, red, and fully transparent white.
        var art = PixelRulesTests.Row((255, 255, 255, 255), (240, 240, 240, 255), (255, 0, 0, 255), (255, 255, 255, 0));

        // Under-white 100 % gives 255 and under-colour 40 % gives 40 % of 255 = 102.
        var ink = UnderbaseComposer.Compose(art, new UnderbaseSettings(fuzziness, SpotModification.None, 0, 100, 40, 300, 300));

        Assert.Equal(255, ink[0, 0]);
        // At fuzziness 0 the grey counts as colour (102); at 10 it counts as white (255).
        Assert.Equal(nearWhiteInk, ink[1, 0]);
        Assert.Equal(fuzziness < 100 ? 102 : 255, ink[2, 0]);
        // A transparent pixel gets no ink whatever its colour.
        Assert.Equal(0, ink[3, 0]);
    }

    /// <summary>A 13×13 image with an opaque white 7×7 square at 3..9; under-white 60 % (153), under-colour 100 %, edge 2 px.</summary>
    [Theory]
    [InlineData(SpotModification.None, 3, 6, 255)]
    [InlineData(SpotModification.None, 2, 6, 0)]
    [InlineData(SpotModification.Contract, 3, 6, 153)] // the removed edge keeps under-white
    [InlineData(SpotModification.Contract, 4, 4, 153)]
    [InlineData(SpotModification.Contract, 5, 5, 255)]
    [InlineData(SpotModification.Expand, 1, 1, 255)] // square element: corners too
    [InlineData(SpotModification.Expand, 0, 6, 0)]
    public void Modification_contracts_or_expands_the_under_colour(SpotModification modification, int x, int y, int expected)
    {
        var art = PixelBuffer.Create(13, 13);
        for (int j = 3; j <= 9; j++)
            for (int i = 3; i <= 9; i++)
                art[i, j] = (255, 255, 255, 255);

        // The 1 px modification at job 150 dpi is scaled by 300/150 for the render. Contract
        // lowers the outer band (3..4) to under-white while the inner part at 5 keeps full
        // under-colour. Expand grows the ink out to 1 including the corners, leaving 0 empty. With
        // no modification, the edge at 3 is full and 2 is empty.
        var ink = UnderbaseComposer.Compose(art, new UnderbaseSettings(0, modification, 1, 60, 100, 150, 300));

        Assert.Equal(expected, ink[x, y]);
    }

    [Theory]
    [InlineData(SpotModification.Expand, 12, 600, 150, 3, false)]
    [InlineData(SpotModification.Contract, 32, 300, 300, 32, false)]
    [InlineData(SpotModification.Contract, 17, 300, 600, 32, true)]
    [InlineData(SpotModification.None, 100, 300, 300, 0, false)]
    public void Edge_scales_from_job_to_render_dpi_and_caps(SpotModification modification, int modifyPx, double jobDpi, double renderDpi, int edge, bool capped)
    {
        // Edge = pixels × render dpi / job dpi: 12 × 150/600 = 3, 32 at equal dpi stays 32, and 17
        // × 600/300 = 34 is capped at 32 and flagged. None gives 0 whatever the pixel amount.
        var settings = new UnderbaseSettings(0, modification, modifyPx, 100, 100, jobDpi, renderDpi);

        Assert.Equal((edge, capped), (settings.EdgePx, settings.IsTrapCapped));
    }
}
