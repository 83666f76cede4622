using Wpf = System.Windows;

namespace GallaRio.App.Services;

public sealed class WarningPrompt : IWarningPrompt
{
    public bool Confirm(string message)
    {
        var answer = Wpf.MessageBox.Show(
            message,
            "GallaRio",
            Wpf.MessageBoxButton.YesNo,
            Wpf.MessageBoxImage.Warning);

        // Only an explicit Yes confirms. Closing the box counts as No.
        return answer == Wpf.MessageBoxResult.Yes;
    }
}
