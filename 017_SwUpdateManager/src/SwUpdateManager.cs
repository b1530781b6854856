/*
 * Hosts the software update artifact for the surrounding manager framework. It reads
 * UpdateManagerSettings.json, builds the API client and update service from the file's UpdateAPI
 * and Settings sections, and hands the service out on request. Construction runs the whole
 * start-up synchronously, moving State through Created, Initializing, ArtifactsRequested and
 * Running, and each change raises OnManagerStateChanged.
 */
using System;
using System.Collections.Generic;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using Microsoft.Extensions.Configuration;
using NLog;
using SwUpdateManager.SwUpdateArtifacts.Options;

namespace SwUpdateManager
{
    public class SwUpdateManager : IManager
    {
        private ManagerState _mState;
        public string ID => "SwUpdateManager";

        /// <summary>
        /// Attribute type by which artifact methods, such as SetupUpdateAsync, are marked for the
        /// framework.
        /// </summary>
        public Type MethodMark => typeof(SWManagerMethodAttribute);

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        public ManagerState State
        {
            get { return _mState; }
            // The setter is private, so every state change goes through here and raises
            // OnManagerStateChanged.
            private set
            {
                _mState = value;
                OnManagerStateChanged?.Invoke(this, new ManagerEventArgs { State = _mState });
            }
        }

        private List<IArtifact> swUpdateArtifacts = new List<IArtifact>();

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Field initializers run before the constructor body, so the file is read before Init. By
        /// default AddJsonFile treats the file as required, and Build throws if it is missing.
        /// </summary>
        private readonly IConfiguration _config = new ConfigurationBuilder()
            .AddJsonFile("UpdateManagerSettings.json").Build();
        
        public SwUpdateManager()
        {
            State = ManagerState.Created;
            Init();
        }

        internal void Init()
        {
            State = ManagerState.Initializing;
            _logger.Debug("SwUpdateManager:Init(): Initializing");

            loadSwUpdateManagerArtifacts();

            State = ManagerState.Running;
            _logger.Debug("SwUpdateManager:Init(): Ready");
        }

        private void loadSwUpdateManagerArtifacts()
        {
            State = ManagerState.ArtifactsRequested;
            _logger.Debug("SwUpdateManager:Init(): RequestingArtifacts");        
            
            // GetRequiredSection throws when a section is absent, and the client constructor
            // throws when ApiUrl is empty, so bad configuration fails construction of the manager.
            var apiClient = new Artifacts.UpdateAPIClient(_config.GetRequiredSection("UpdateAPI").Get<UpdateApiOptions>());
            var updServiceOptions = _config.GetRequiredSection("Settings").Get<UpdateServiceOptions>();
            var swUpdateService = new Artifacts.SwUpdateService(apiClient, updServiceOptions, this) as IArtifact;
            swUpdateArtifacts.Add(swUpdateService);
        }

        public IArtifact RequestArtifact(string type, string id, string param)
        {
            // Matches Type and ID case-insensitively and ignores param. For example ("SW_UPDATE",
            // "Sw_Update_Service", null) returns the update service, and any other pair returns
            // null from List.Find.
            return swUpdateArtifacts.Find(artifact => 
            string
                .Compare(artifact.Type, type, true) == 0 && string.Compare(artifact.ID, id, true) == 0);
        }
    }
}
