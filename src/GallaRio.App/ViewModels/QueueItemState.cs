/*
 * Lifecycle states of a queue item; the default value is Queued.
 */
namespace GallaRio.App.ViewModels;

public enum QueueItemState
{
    Queued,
    Running,
    Succeeded,
    Failed
}
