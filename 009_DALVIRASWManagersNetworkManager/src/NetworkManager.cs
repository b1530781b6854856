using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.SWMPrimitives;
using DALVIRA.SWManagers.NetworkManager;
using DALVIRA.SWManagers.SCPI;
using DALVIRA.SWManagers.SCPI.CommonCommands;
using static DALVIRA.SWManagers.SCPI.Tree;
using DALVIRA.SWManagers.VXI11;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SWManagers.NetworkManager
{
    /// <summary>
    /// SCPI Software manager. Implements interfaces:
    /// DALVIRA.Abstraction.IManager - main abstraction for all soft managers;
    /// DALVIRA.Abstraction.IMultiRequestManager - manages collections of artifacts.
    /// For Protocol layer (SCPI Protocol) - needed to be ready to set request for all (empty field of request) 
    /// and to report requested artifact in response.
    /// Uses:
    /// event OnAsyncManagerMultiRequestArtifact - for request to ArtifactManager or all artifacts if request is empty. 
    /// </summary>
    public class NetworkManager : IMultiRequestManager
    {

        /// <summary>
        /// SoftManager State
        /// </summary>
        private ManagerState _mState;

        /// <summary>
        /// Identifire of SoftManager
        /// </summary>
        public string ID { get { return "NetworkManager"; } }
        /// <summary>
        /// Type of FR Abstraction (Method for getting artifacts from SCPI tree) - gets "from artifacts manager".
        /// </summary>
        public Type MethodMark { get { return typeof(SoftwareManager.Abstractions.SWManagerMethodAttribute); } }
        /// <summary>
        /// SCPI soft manager state. Raise state changed event.
        /// </summary>
        public ManagerState State
        {
            get { return _mState; }
            // The event fires on every set, even for an unchanged value, on the thread doing the
            // set. During start-up that is the pool thread.
            private set { _mState = value; OnManagerStateChanged?.Invoke(this, new ManagerEventArgs() { State = _mState }); }
        }

        /// <summary>
        /// Raises OnManagerStateChanged event.
        /// </summary>
        public event ManagerEvent OnManagerStateChanged;
        /// <summary>
        /// Raises OnAsyncManagerRequestArtifact event.
        /// </summary>
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        /// <summary>
        /// Raises OnRequestArtifactMethods event.
        /// </summary>
        public event RequestArtifactMethods OnRequestArtifactMethods;
        /// <summary>
        /// Raises event OnAsyncManagerMultiRequestArtifact.
        /// </summary>
        public event ManagerMultiRequestEvent OnAsyncManagerMultiRequestArtifact;

        /// <summary>
        /// Gets artifact from SCPI file tree by path-alike type request (type, identificator)
        /// </summary>
        /// <param name="type">Type of artifact</param>
        /// <param name="id">ID of artifact</param>
        /// <param name="param">Parameter for artifact</param>
        /// <returns>Artifact from SCPI file tree</returns>
        public IArtifact RequestArtifact(string type, string id, string param)
        {
            // Type and ID match ignoring case; param is not used. Returns null when nothing
            // matches. Unlike MultiRequestArtifact, this does not wait for initTask, so it may
            // find nothing before start-up has filled the list.
            return rpcArtifacts.Find(artifact => string.Compare(artifact.Type, type, true) == 0 && string.Compare(artifact.ID, id, true) == 0);
        }
        /// <summary>
        /// Returns all artifacts from request.
        /// </summary>
        /// <param name="type">Type of artifact</param>
        /// <param name="id">ID of artifact</param>
        /// <param name="param">Parameter for artifact to send</param>
        /// <returns></returns>
        public async IAsyncEnumerable<IArtifact> MultiRequestArtifact(string type, string id, string param)
        {
            // Waits for start-up so the list holds both discovered and standard commands before it
            // is read.
            await initTask;

            // Only the "*" wildcard is served; any other id yields an empty sequence. The Type
            // test below is case-sensitive, unlike RequestArtifact.
            if (id == "*")
            {
                IEnumerator<IArtifact> rpcArtifactEnumerator = rpcArtifacts.GetEnumerator();
                IArtifact currentArtifact;

                while (rpcArtifactEnumerator.MoveNext())
                {
                    currentArtifact = rpcArtifactEnumerator.Current;

                    if (currentArtifact.Type == type)
                    {
                        yield return currentArtifact;
                    }
                }
            }
            else
            {
                yield break;
            }
        }

        private Abstraction.IArtifact arkArtifact;
        private Task initTask;

        private CancellationTokenSource arkTokenSource = new CancellationTokenSource();
        private readonly CancellationToken m_vxiServerToken;
        private readonly CancellationTokenSource m_scpiServerTokenSource = new CancellationTokenSource();

        private SCPI.Server m_scpiServer;
        private VXI11.Server m_vxiServer;

        private List<IArtifact> rpcArtifacts = new List<IArtifact>();

        private Logger Log { get; }
        /// <summary>
        /// Constructor - creates instance of SCPI soft manager. Creates current class logger. Defines manager state.
        /// </summary>

        public NetworkManager()
        {
            Log = LogManager.GetCurrentClassLogger();
            State = ManagerState.NEW;

            // Start-up runs on a pool thread so the constructor returns at once. State moves NEW,
            // INITIALISING, INITIALISED, STARTED as it proceeds.
            initTask = Task.Factory.StartNew(Init);
        }

        internal async Task Init()
        {
            Type[] exported = Assembly.GetExecutingAssembly().ExportedTypes.ToArray();
            State = ManagerState.INITIALISING;
            Log.Debug("Network manager Initializing");
            
            m_scpiServer = new SCPI.Server(m_scpiServerTokenSource.Token);
            // The SCPI server must start first because its Start returns the handlers the VXI-11
            // server is started with.
            VXI11.Handlers handlers = await m_scpiServer.Start();

            m_vxiServer = new VXI11.Server();
            await m_vxiServer.Start(handlers);

            // INITIALISED is set once both servers run, before the command list is built. STARTED
            // marks the list being ready.
            State = ManagerState.INITIALISED;
            ManagerRequestEventArgs args = new ManagerRequestEventArgs() { Type = "scpi", ID = "*", Parameter = "" };
            List<IArtifact> artsFound = new List<IArtifact>();
            // Each command found is both added to the SCPI tree and kept for lookups, so the two
            // stay in step.
            await foreach (IArtifact artifact in OnAsyncManagerMultiRequestArtifact?.Invoke(this, args))
            {
                Source.AddCommand(artifact as ScpiArtifact);
                artsFound.Add(artifact);
            }

            // The list is swapped in whole after enumeration. Readers see either the old list or
            // the full discovered set, never a partly filled one.
            rpcArtifacts = new List<IArtifact>(artsFound);
            // Standard status commands are appended after the discovered ones. If both share a
            // type and ID, Find in RequestArtifact returns the discovered one.
            await InitCommonArtifacts();

            // Blocks this thread until the host returns its exit token artifact.
            arkArtifact = OnAsyncManagerRequestArtifact.Invoke(this,
                new ManagerRequestEventArgs() { Type = "ark", ID = "exit_token", Parameter = "" }
            ).GetAwaiter().GetResult();
            MethodInfo[] mMethods = OnRequestArtifactMethods?.Invoke(this, new ArtifactMethodsEventArgs() { Artifact = arkArtifact });

            // The first returned method is taken to produce the host's exit
            // CancellationTokenSource. Method order therefore matters.
            arkTokenSource = mMethods[0].CreateDelegate<Func<CancellationTokenSource>>(arkArtifact)();

            // The checker blocks on a wait handle, so it runs on its own thread to keep start-up
            // from stalling.
            Task.Run(() => { ExitChecker(arkTokenSource); });
            State = ManagerState.STARTED;
            
        }

        private void ExitChecker(CancellationTokenSource source)
        {
            // Blocks until the host signals exit. Then the SCPI server is stopped through its
            // token and the VXI-11 server through Close.
            source.Token.WaitHandle.WaitOne();
            m_scpiServerTokenSource.Cancel();
            m_vxiServer.Close();
        }

        private Task InitCommonArtifacts()
        {
            // IDN needs a way to fetch artifacts through the host, so it gets this manager's
            // lookup before its artifact is built.
            IDN.Source.GetArkArtifactMethod = GetArkArtifact;
            ScpiArtifact idnArt = new ScpiArtifact(IDN.Source, null, IDN.Source.Attributes);
            ScpiArtifact opcArt = new ScpiArtifact(OPC.Source, null, OPC.Source.Attributes);
            ScpiArtifact waiArt = new ScpiArtifact(WAI.Source, null, WAI.Source.Attributes);
            ScpiArtifact eseArt = new ScpiArtifact(ESE.Sourse, null, ESE.Sourse.Attributes);
            ScpiArtifact esrArt = new ScpiArtifact(ESR.Source, null, ESR.Source.Attributes);
            ScpiArtifact stbArt = new ScpiArtifact(STB.Source, null, STB.Source.Attributes);
            ScpiArtifact sreArt = new ScpiArtifact(SRE.Source, null, SRE.Source.Attributes);

            Source.AddCommand(idnArt);
            Source.AddCommand(opcArt);
            Source.AddCommand(waiArt);
            Source.AddCommand(eseArt);
            Source.AddCommand(esrArt);
            Source.AddCommand(stbArt);
            Source.AddCommand(sreArt);

            rpcArtifacts.Add(idnArt);
            rpcArtifacts.Add(opcArt);
            rpcArtifacts.Add(waiArt);
            rpcArtifacts.Add(eseArt);
            rpcArtifacts.Add(esrArt);
            rpcArtifacts.Add(stbArt);
            rpcArtifacts.Add(sreArt);
            return Task.CompletedTask;
        }

        public async Task<IArtifact> OnAsyncManagerRequestArtifactDelegate(ManagerRequestEventArgs args)
        {
            // Returns null when no handler is attached to the event.
            return await OnAsyncManagerRequestArtifact?.Invoke(this, args);
        }

        public async Task<IArtifact> GetArkArtifact(string type, string id, string param)
        {
            // Forwards the lookup to the host with no null check on the event.
            return await OnAsyncManagerRequestArtifact.Invoke(this,
                new ManagerRequestEventArgs() { Type = type, ID = id, Parameter = param }
            );
        }

        public MethodInfo[] OnAsyncManagerRequestArtifactMethodsDelegate(ArtifactMethodsEventArgs args)
        {
            return OnRequestArtifactMethods?.Invoke(this, args);
        }

    }
}
