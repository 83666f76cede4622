/*
 * Severity levels for a message; the default value is Plain.
 */
namespace GallaRio.App.Views;

public enum MessageKind
{
    Plain,
    Info,
    Warning,
    Error
}
