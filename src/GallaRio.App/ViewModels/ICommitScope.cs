namespace GallaRio.App.ViewModels;

// A view model with an edit window: BeginEdit on focus entry, EndEdit on focus exit, Commit on Enter.
public interface ICommitScope
{
    /// <summary>
    /// Called by CommitScope when a text field gains focus.
    /// </summary>
    void BeginEdit();
    void EndEdit();
    /// <summary>
    /// Called on Enter, and may be followed by EndEdit when focus leaves.
    /// </summary>
    void Commit();
}
