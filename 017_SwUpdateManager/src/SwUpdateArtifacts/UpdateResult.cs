/*
 * Final outcome returned by SetupUpdateAsync; Error covers any exception during check, download or
 * install.
 */
namespace SwUpdateManager.SwUpdateArtifacts
{
    public enum UpdateResult
    {
        NoUpdateAvailbale,
        Completed,
        Error,
    }
}
