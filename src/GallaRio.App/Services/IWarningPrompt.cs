namespace GallaRio.App.Services;

/// <summary>
/// A blocking yes or no prompt.
/// </summary>
public interface IWarningPrompt
{
    /// <summary>True when the operator confirms, false when they decline.</summary>
    bool Confirm(string message);
}
