using SwUpdateManager.SwUpdateArtifacts;

namespace DALVIRA.SoftwareManager.PhaseManager.SystemMenu.Handlers.SwUpdate
{
    /// <summary>
    /// Обработчик обновления ПО;
    /// </summary>
    class UpdateHandler
    {
        private PhaseManager _phaseManager;
        private UpdateEventHandler _updateEventHandler;

        public UpdateHandler(PhaseManager manager, UpdateEventHandler eventHandler)
        {
            _phaseManager = manager;
            _updateEventHandler = eventHandler;
        }

        public async System.Threading.Tasks.Task<UpdateResult> CheckForUpdate()
        {
            // The artifact is looked up by the "sw_update" and "sw_update_service" names; the
            // handler is subscribed every call, so repeated checks add it again each time.
            var artifact = await _phaseManager.GetArkArtifact("sw_update", "sw_update_service");
            artifact.OnArtifactEvent += _updateEventHandler.Handle;

            // The method is found by reflection by the name "SetupUpdateAsync" among those the
            // phase manager reports for this artifact.
            var methodInfo = System.Array.Find(_phaseManager.ArtifactMethodsRequest(this, new Abstraction.ArtifactMethodsEventArgs() { Artifact = artifact }),
                method => method.Name == "SetupUpdateAsync");

            // If no method matches, methodInfo is null, the ?. gives null and awaiting task then
            // throws NullReferenceException.
            var task = (System.Threading.Tasks.Task<UpdateResult>)methodInfo?.Invoke(artifact,null);
            // The update setup task is awaited without blocking the calling thread.
            return await task;
        }
    }
}
