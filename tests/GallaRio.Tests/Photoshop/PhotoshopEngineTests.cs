using System.Text.Json;
using GallaRio.Core.Devices;
using GallaRio.Core.Storage;
using GallaRio.Photoshop;
using GallaRio.Stubs;

namespace GallaRio.Tests.Photoshop;

public class PhotoshopEngineTests
{
    [Fact]
    public void UpdateSelection_builds_a_new_engine_and_Installation_follows_it()
    {
        var built = new List<PhotoshopSelection>();
        var first = new PhotoshopSelection(new PhotoshopInstallation("Photoshop.Application.180", null, "Photoshop 2024"), false, false, null);
        var second = new PhotoshopSelection(new PhotoshopInstallation("Photoshop.Application.60", null, "Photoshop CS6"), false, false, null);
        var engine = new SwitchablePhotoshopEngine(first, s =>
        {
            built.Add(s);
            return new StandInPhotoshopEngine(s);
        });

        engine.UpdateSelection(second);

        Assert.Equal([first, second], built);
        Assert.Equal(second.Installation, engine.Installation);
    }

    [Fact]
    public void Request_round_trips_through_the_history_json_with_enums_as_names()
    {
        var request = new PhotoshopRequest(PhotoshopRequest.CurrentSchema, @"C:\Jobs\art.pdf", 2, 300, true, false, 200,
            new PhotoshopOutput(@"C:\Out", "art.pdf", OutputFormat.Pdf),
            [new PhotoshopSpot("White", SpotModification.Contract, 3, 60, 40, 15)]);

        var json = JsonSerializer.Serialize(request, JsonStore.Options);
        var back = JsonSerializer.Deserialize<PhotoshopRequest>(json, JsonStore.Options);

        using var document = JsonDocument.Parse(json);
        Assert.Equal(1, document.RootElement.GetProperty("schema").GetInt32());
        Assert.Equal("Pdf", document.RootElement.GetProperty("output").GetProperty("format").GetString());
        Assert.Equal("Contract", document.RootElement.GetProperty("spots")[0].GetProperty("modification").GetString());
        Assert.NotNull(back);
        Assert.Equal(request with { Spots = [] }, back with { Spots = [] });
        Assert.Equal(request.Spots, back.Spots);
    }
}
