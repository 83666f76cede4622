/*
 * Tests DataFolderReset and the storage rules. DataFolderReset offers, on first run and on
 * uninstall, to hand earlier data to a bin callback; here that callback records each path in
 * binned, and the question callback counts how often it is asked. The rules tests cover how the
 * data root is chosen from the environment and how JsonStore.Read treats the version and shape of
 * a document.
 */
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;

namespace GallaRio.Tests.Core;

public sealed class DataFolderResetTests : TempFolderTest
{
    /// <summary>
    /// Paths are kept in the order the reset hands them over.
    /// </summary>
    private readonly List<string> binned = [];
    private int questions;

    /// <summary>
    /// A new reset is built on each access; all state lives in binned and questions.
    /// </summary>
    private DataFolderReset Reset => new(Paths, binned.Add);

    private bool Answer(bool yes)
    {
        questions++;
        return yes;
    }

    /// <summary>
    /// Writes a device file, the history database, the settings file and, optionally, the licence
    /// file.
    /// </summary>
    private void WriteEarlierData(bool withLicence = true)
    {
        File.WriteAllText(Path.Combine(Paths.DevicesDirectory, "d.json"), "{}");
        File.WriteAllText(Paths.HistoryDatabase, "");
        File.WriteAllText(Paths.SettingsFile, "{}");
        if (withLicence)
        {
            File.WriteAllText(Paths.LicenceFile, "token");
        }
    }

    [Fact]
    public void FirstRunOverEarlierDataAsksAndKeepsTheLicence()
    {
        WriteEarlierData();

        Reset.OfferOnFirstRun(() => Answer(true));

        Assert.Equal(1, questions);
        // First run asks once and bins the devices folder, history database and settings file in
        // that order, leaving the licence in place.
        Assert.Equal([Paths.DevicesDirectory, Paths.HistoryDatabase, Paths.SettingsFile], binned);
    }

    /// <summary>
    /// Covers an empty folder on first run and on uninstall, and a folder holding only a licence on
    /// first run: none of these asks a question.
    /// </summary>
    [Theory]
    [InlineData(false, false)]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void NothingToClearAsksNothing(bool licenceOnly, bool uninstall)
    {
        if (licenceOnly)
        {
            File.WriteAllText(Paths.LicenceFile, "token");
        }

        if (uninstall)
        {
            Reset.OfferOnUninstall(() => Answer(true));
        }
        else
        {
            Reset.OfferOnFirstRun(() => Answer(true));
        }

        Assert.Equal(0, questions);
        Assert.Empty(binned);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void UninstallSendsEverythingOnlyOnYes(bool yes)
    {
        WriteEarlierData();

        Reset.OfferOnUninstall(() => Answer(yes));

        Assert.Equal(1, questions);
        // On yes, uninstall also bins the licence file and the logs folder; on no it bins nothing.
        Assert.Equal(yes ? [Paths.DevicesDirectory, Paths.HistoryDatabase, Paths.SettingsFile, Paths.LicenceFile, Paths.LogsDirectory] : [], binned);
    }
}

public sealed class StorageRulesTests : TempFolderTest
{
    /// <summary>
    /// A missing or whitespace-only GALLARIO_DATA_DIR falls back to GallaRio under the base folder
    /// given as the second argument; any other value becomes the root as given.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData("  ", null)]
    [InlineData("/srv/gallario", "/srv/gallario")]
    public void FromEnvironment(string? variable, string? expected)
    {
        var environment = variable is null ? new Dictionary<string, string>() : new() { ["GALLARIO_DATA_DIR"] = variable };

        Assert.Equal(expected ?? Path.Combine("/home/u/.local/share", "GallaRio"),
            StoragePaths.FromEnvironment(environment, "/home/u/.local/share").Root);
    }

    /// <summary>
    /// The literal "null" reads as null without error. Version 2 throws FutureSchemaException even
    /// though "preview": 5 has the wrong shape, so the version is checked first. A JSON array
    /// throws CorruptDocumentException.
    /// </summary>
    [Theory]
    [InlineData("null", null)]
    [InlineData("""{ "schemaVersion": 2, "preview": 5 }""", typeof(FutureSchemaException))]
    [InlineData("[1, 2]", typeof(CorruptDocumentException))]
    public void ReadChecksTheVersionBeforeTheShape(string text, Type? expected)
    {
        File.WriteAllText(Paths.SettingsFile, text);

        // Captures an exception from either the read or the null assertion, so a non-null result
        // also fails the null case.
        var error = Record.Exception(() => Assert.Null(JsonStore.Read<AppSettings>(Paths.SettingsFile)));

        Assert.Equal(expected, error?.GetType());
    }
}
