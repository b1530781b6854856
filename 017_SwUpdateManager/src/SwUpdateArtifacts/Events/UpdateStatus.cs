/*
 * Progress stages carried by UpdateEvent, listed roughly in the order SwUpdateService raises them.
 */
namespace SwUpdateManager.SwUpdateArtifacts.Events
{
    public enum UpdateStatus
    {
        Check,
        Download,
        Install,
        Completed,
        NoUpdateAvailbale,
        Error,
    }
}
