using System.Collections;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using GallaRio.App.Services;
using GallaRio.App.Shells;
using GallaRio.App.ViewModels;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using Serilog;
using Velopack;

namespace GallaRio.App;

/// <summary>
/// The single application object. It wires the DI composition root, shows the main window, and owns the exception policy.
/// </summary>
/// <remarks>
/// The Velopack hooks run before anything else, settings load before the window is built because the shell the window
/// renders from is a setting, and the update check runs only after the window is up.
/// </remarks>
public partial class App : Application
{
    /// <summary>
    /// The composition root. Held for the life of the process, which is why it is disposed on exit rather than per window.
    /// </summary>
    private ServiceProvider? _provider;

    /// <summary>
    /// The startup sequence. Each step depends on the one above it.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        // The Velopack hooks run before anything else, per the platform guidance.
        VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ => DataFolderPrompts.OnUninstall(ResolvePaths()))
            .OnFirstRun(_ => DataFolderPrompts.OnFirstRun(ResolvePaths()))
            .Run();

        base.OnStartup(e);

        // The data folders are ensured first, so the log file has somewhere to land from the first write.
        var paths = ResolvePaths();
        paths.EnsureCreated();

        // With a daily interval the date is inserted after the hyphen, giving one file per day;
        // only the 14 newest are kept, so about two weeks of history.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(
                path: Path.Combine(paths.LogsDirectory, "gallario-.log"),
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 14)
            .CreateLogger();

        // The handler runs on the UI thread, so a MessageBox here is safe.
        DispatcherUnhandledException += (_, args) =>
        {
            // Logged before the blocking message box, so the entry is written even if the operator
            // never dismisses it.
            Log.Fatal(args.Exception, "Unhandled exception on the UI thread.");
            MessageBox.Show(
                "GallaRio hit an unexpected problem:\n\n" + args.Exception.Message + "\n\nThe details are in the log folder.",
                "GallaRio",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
            // Marking the exception handled keeps the process running after the message box, so
            // one failure does not close the tool.
            args.Handled = true;
        };

        _provider = Composition.Build(paths, false);

        var settings = _provider.GetRequiredService<SettingsStore>().Load();

        // The shell the window renders from is a setting, so its resources are merged before the window is built.
        var shell = _provider.GetRequiredService<ShellCatalog>().Resolve(settings.Layout.Shell);
        Resources.MergedDictionaries.Add(new ResourceDictionary { Source = shell.ResourceUri });

        var window = new MainWindow
        {
            DataContext = _provider.GetRequiredService<MainViewModel>(),
        };
        window.Show();

        // One update check on startup, never a schedule. The window is already up, so the check never delays it.
        if (settings.Updates.CheckOnStartup)
        {
            // Not awaited: OnStartup returns while the check is still running.
            RunStartupUpdateCheck(_provider.GetRequiredService<UpdateViewModel>());
        }
    }

    /// <summary>
    /// Resolves where the application's data lives on this machine.
    /// </summary>
    /// <returns>The resolved paths.</returns>
    /// <remarks>
    /// The provider is not built yet when the Velopack hooks run, so the paths are read straight from the environment.
    /// </remarks>
    private static StoragePaths ResolvePaths()
    {
        var variables = Environment.GetEnvironmentVariables();
        // The non-generic dictionary is flattened to string keys for StoragePaths.FromEnvironment.
        var fromEnvironment = variables.Cast<DictionaryEntry>()
            .ToDictionary(entry => (string)entry.Key, entry => entry.Value as string);
        return StoragePaths.FromEnvironment(
            fromEnvironment!,
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
    }

    /// <summary>
    /// Runs the startup update check and lets any failure land in the log rather than reaching the window.
    /// </summary>
    private static async void RunStartupUpdateCheck(UpdateViewModel update)
    {
        // This method is async void, so an exception escaping it would reach the dispatcher
        // handler and show a message box; catching here keeps it in the log only.
        try
        {
            await update.CheckCommand.ExecuteAsync(null);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "The startup update check failed.");
        }
    }

    /// <summary>
    /// Tears the composition down and flushes the log.
    /// </summary>
    /// <param name="e">The event arguments the framework raised.</param>
    protected override void OnExit(ExitEventArgs e)
    {
        // The provider is disposed before the log is flushed, so anything written during disposal
        // still reaches the file.
        _provider?.Dispose();
        Log.CloseAndFlush();
        base.OnExit(e);
    }
}
