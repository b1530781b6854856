using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using Gamma.KernelHelpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using static DALVIRA.HWManagers.APCUManager.APCUsCommonRoutines;

namespace DALVIRA.HWManagers.APCUManager
{
    /// <summary>
    /// Manager "apcu": holds the analog path control units' artifacts and answers Ark's requests
    /// for them. Once Ark has wired its events, AnalogPath binds to the unit artifacts through Ark
    /// with the two request delegates below.
    /// </summary>
    public class APCUManager : IManager
    {
        public string ID => "apcu";
        public Type MethodMark => typeof(MethodMarkAttribute);
        private Logger Log { get; }
        internal List<IArtifact> Artifacts;
        private AnalogPath m_AnalogPath;
        private ManagerState m_State;

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        public ManagerState State
        {
            get => m_State;
            private set
            {
                m_State = value;
                OnManagerStateChanged?.Invoke(this, new ManagerEventArgs { State = m_State });
            }
        }

        public APCUManager()
        {
            Log = LogManager.GetCurrentClassLogger();
            DPParameters.Init(this);
            Dictionary<eCUATType, APCUsByUART> lUARTs = new Dictionary<eCUATType, APCUsByUART>
            {
                [eCUATType.modPres] = new APCUsByUARTPres(),
                [eCUATType.modInfreq] = new APCUsByUARTIF(),
                [eCUATType.modHet] = new APCUsByUARTHet(),
                [eCUATType.modShelfManager] = new APCUsByUARTShelfManager(),
            };
            // Each UART unit opens the serial port that its entry in the device parameters names.
            foreach (DPParameters.ATUnit lUnit in DPParameters.Value.ATUnits)
            {
                if (lUnit.Config.CUATConnectType == eCUATConnectType.modConnTypeUART && lUARTs.TryGetValue(lUnit.Config.CUATType, out APCUsByUART lUART))
                    lUART.PortName = lUnit.Config.CUATUARTObject.connectionPort;
            }
            Artifacts = new List<IArtifact> { new APCUsBySPICommon(), new APCUsBySPIHet(), new APCUsBySPIIF(), new APCUsBySPIPres() };
            foreach (APCUsBySPI lSPI in Artifacts.OfType<APCUsBySPI>())
                lSPI.Manager = this;
            Artifacts.AddRange(lUARTs.Values.Cast<IArtifact>());
            Artifacts.Add(new APCURepresenter(this));
            Artifacts.Add(new FPFactory());
            // Built last, so its defaults of the shared het and shelf manager parameters stand.
            m_AnalogPath = new AnalogPath(this);
            Artifacts.Add(m_AnalogPath);
            Task.Run(Init);
        }

        /// <summary>Asks Ark for an artifact of any manager.</summary>
        public Task<IArtifact> OnAsyncManagerRequestArtifactDelegate(ManagerRequestEventArgs args)
        {
            return OnAsyncManagerRequestArtifact(this, args);
        }

        /// <summary>Asks Ark for the marked methods of an artifact it has handed out.</summary>
        public MethodInfo[] OnAsyncManagerRequestArtifactMethodsDelegate(ArtifactMethodsEventArgs args)
        {
            return OnRequestArtifactMethods(this, args);
        }

        private async Task Init()
        {
            // Ark wires the events after it has created the manager.
            while (OnRequestArtifactMethods == null)
                await Task.Delay(10);
            State = ManagerState.Initializing;
            m_AnalogPath.mConfig = DPParameters.Value.ATConfig;
            State = await m_AnalogPath.Init(this) ? ManagerState.Ready : ManagerState.Error;
            Log.Info("APCUManager: состояние {0}", State);
        }

        public IArtifact RequestArtifact(string type, string id, string param)
        {
            return Artifacts.Find(artifact => artifact.Type == type && artifact.ID == id);
        }
    }
}
