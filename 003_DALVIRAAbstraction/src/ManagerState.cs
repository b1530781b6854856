namespace DALVIRA.Abstraction
{
    /// <summary>
    /// Lifecycle order runs Ctor, Initializing, RequestingArtifacts, Ready; Error can stand in for
    /// any failed step. Artifacts and scripts are usable only in Ready.
    /// </summary>
    public enum ManagerState
    {
        /// <summary>
        /// The ctor was called, constructor.
        /// </summary>
        Ctor,

        /// <summary>
        /// The init phase is the first call, the manager arg is set,
        /// and the HREF can be resolved into an ARK address
        /// </summary>
        Initializing,

        /// <summary>
        /// This is the second call. Third party artifacts
        /// are requested via the arm host
        /// </summary>
        RequestingArtifacts,

        /// <summary>
        /// The ready state is the status when artifacts
        /// and script execution is possible
        /// </summary>
        Ready,

        /// <summary>
        /// Something went wrong, your manager does not work as expected
        /// </summary>
        Error,

        // The names the managers use for the same states.
        Created = Ctor, NEW = Ctor,
        Creating = Initializing, INITIALISING = Initializing, Init = Initializing,
        Initialized = RequestingArtifacts, INITIALISED = RequestingArtifacts, ArtifactsRequested = RequestingArtifacts, Work = RequestingArtifacts,
        dummy = Ready, Started = Ready, STARTED = Ready, Working = Ready, Running = Ready,
        error = Error, Failure = Error
    }
}
