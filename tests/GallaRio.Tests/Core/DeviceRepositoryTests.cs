/*
 * DeviceRepository is tested in a temp folder. Profiles go in either through Save or as raw files
 * named by id in the devices directory, then are read back with List, Find and Exists. Listing
 * sorts names case-insensitively, repairs out-of-range values with a warning, and skips unusable
 * files with a warning naming the file. Exists still sees skipped files while Find returns null
 * for them. DeviceImportValidator.ValidateJson is also checked on raw JSON, down to reporting
 * every fault in a single pass.
 */
using System.Text.Json;
using GallaRio.Core.Devices;
using GallaRio.Core.Storage;

namespace GallaRio.Tests.Core;

public sealed class DeviceRepositoryTests : TempFolderTest
{
    private string FileFor(Guid id) => Path.Combine(Paths.DevicesDirectory, $"{id}.json");

    [Fact]
    public void ListOrdersByName()
    {
        var repository = new DeviceRepository(Paths);
        foreach (var name in new[] { "Delta", "charlie", "alpha", "Beta" })
        {
            repository.Save(DeviceProfile.CreateNew(name));
        }

        var devices = repository.List(out var warnings);

        // Upper and lower case names are interleaved, so the sort ignores case.
        Assert.Equal(["alpha", "Beta", "charlie", "Delta"], devices.Select(d => d.Name));
        Assert.Empty(warnings);
    }

    [Fact]
    public void ListRepairsOutOfRangeValuesAndSaysSo()
    {
        // DPI 50 and width 0 are written straight to the file, which bypasses Save.
        var stored = DeviceProfile.CreateNew("DTF 60") with
        {
            Defaults = DeviceProfile.CreateNew("x").Defaults with { Dpi = 50 },
            Media = new DeviceMedia(0, 12),
        };
        JsonStore.Write(FileFor(stored.Id), stored);

        var device = Assert.Single(new DeviceRepository(Paths).List(out var warnings));

        // DPI becomes 600 and width becomes 580, while the valid 12 mm distance is kept. Each
        // warning cites the file, the device name and the replacement value.
        Assert.Equal((600, 580, 12), (device.Defaults.Dpi, device.Media.PaperWidthMm, device.Media.DesignDistanceMm));
        Assert.Collection(warnings,
            w => Assert.Contains($"'{stored.Id}.json' (DTF 60): its DPI of 50 is outside 72–2880, so 600", w),
            w => Assert.Contains("its paper width of 0 mm is outside 1–5000 mm, so 580 mm", w));
    }

    /// <summary>
    /// The cases are a blank name, unparsable JSON, and a schema version newer than the 1 this
    /// version reads.
    /// </summary>
    [Theory]
    [InlineData("""{ "schemaVersion": 1, "name": " " }""", "The profile has no device name.")]
    [InlineData("{ oops", "could not be read")]
    [InlineData("""{ "schemaVersion": 3 }""", "newer version of GallaRio (format 3; this version reads up to 1)")]
    public void UnusableProfileIsSkippedWithAWarningNamingTheFile(string text, string reason)
    {
        var id = Guid.NewGuid();
        File.WriteAllText(FileFor(id), text);
        var repository = new DeviceRepository(Paths);
        repository.Save(DeviceProfile.CreateNew("Good"));

        var devices = repository.List(out var warnings);

        Assert.Equal("Good", Assert.Single(devices).Name);
        var warning = Assert.Single(warnings);
        Assert.StartsWith($"Skipped device profile '{id}.json': ", warning);
        Assert.Contains(reason, warning);
        // The file exists but cannot be used, so Exists is true while Find is null.
        Assert.True(repository.Exists(id));
        Assert.Null(repository.Find(id));
    }

    [Fact]
    public void SaveFindExistsDelete()
    {
        var repository = new DeviceRepository(Paths);
        // A width of 9000 is over the 5000 limit. Save stores 580 instead, as reading the file
        // back shows.
        var device = DeviceProfile.CreateNew("DTF") with { Media = new DeviceMedia(9000, 5) };

        repository.Save(device);
        var found = repository.Find(device.Id);

        Assert.True(repository.Exists(device.Id));
        Assert.Equal((device.Id, "DTF", 580, 5), (found!.Id, found.Name, found.Media.PaperWidthMm, found.Media.DesignDistanceMm));
        Assert.Equal(580, JsonStore.Read<DeviceProfile>(FileFor(device.Id))!.Media.PaperWidthMm);

        repository.Delete(device.Id);
        // Deleting an id that is already gone does not throw.
        repository.Delete(device.Id);

        Assert.False(repository.Exists(device.Id));
        Assert.Null(repository.Find(device.Id));
    }
}

public sealed class DeviceImportValidatorTests
{
    [Theory]
    [InlineData(null, true, null)]
    [InlineData("PK\u0003\u0004 zip", false, "The file is not valid JSON: ")]
    [InlineData("null", false, "The file is empty.")]
    public void ValidateJson(string? json, bool valid, string? problem)
    {
        // A null case serialises a valid profile named DTF. A zip header gives an invalid-JSON
        // problem, and the literal null gives "The file is empty."
        json ??= JsonSerializer.Serialize(DeviceProfile.CreateNew("DTF"), JsonStore.Options);

        var (result, profile) = DeviceImportValidator.ValidateJson(json);

        Assert.Equal(valid, result.IsValid);
        // A profile named DTF comes back only for the valid case.
        Assert.Equal(valid, profile?.Name == "DTF");
        if (problem is not null)
        {
            Assert.StartsWith(problem, Assert.Single(result.Problems));
        }
    }

    [Fact]
    public void EveryFaultIsReportedInOnePass()
    {
        var spot = Guid.NewGuid();
        // Every checked field holds a fault, including a null spot and a duplicated spot id. The
        // problem list is compared in order.
        var json = $$"""
            {
              "schemaVersion": 2, "id": "{{Guid.Empty}}", "name": "",
              "defaults": { "pageNumber": 0, "dpi": 10, "transparencyThreshold": 300 },
              "output": { "format": 7 },
              "media": { "paperWidthMm": 0, "designDistanceMm": -1 },
              "preview": { "checkColor": "red" },
              "spots": [
                null,
                { "id": "{{spot}}", "name": "A", "underWhitePercent": 50 },
                { "id": "{{spot}}", "name": "B", "modification": 9, "underWhitePercent": 101,
                  "underColorPercent": -1, "modifyValuePx": -2 }
              ]
            }
            """;

        var (result, profile) = DeviceImportValidator.ValidateJson(json);

        Assert.False(result.IsValid);
        // An invalid profile is still returned alongside its problems.
        Assert.NotNull(profile);
        Assert.Equal(
        [
            "Schema version 2 is not supported by this version of GallaRio.",
            "The profile has no device name.",
            "The profile has no device id.",
            "DPI must be between 72 and 2880 (was 10).",
            "Page number must be 1 or greater (was 0).",
            "Transparency threshold must be between 0 and 255 (was 300).",
            "'7' is not a supported output format.",
            "Paper width must be between 1 and 5000 mm (was 0).",
            "Design distance must be between 0 and 5000 mm (was -1).",
            "'red' is not a #RRGGBB colour.",
            "The profile has a spot colour entry with no data.",
            $"'B' duplicates another spot's id ({spot}).",
            "'B' has an unrecognised modification value.",
            "'B' under-white percent must be 0-100 (was 101).",
            "'B' under-colour percent must be 0-100 (was -1).",
            "'B' modify value cannot be negative (was -2).",
        ], result.Problems);
    }
}
