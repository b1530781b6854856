/*
 * Builds the XDMA device's cores from this assembly, binds each to its node in the device
 * description and initializes them. The constructor loads the description from XML, which the
 * XDMAmock environment variable selects, and starts Init without waiting. Init needs one conf_rom
 * node and a "confrom" core, reloads nodes from the ROM, then binds and initializes each core,
 * expanding multi-instance cores per node. It then takes a cancellation source from an
 * "exit_token" artifact and closes the shared driver on cancellation. State moves from Init
 * through Work to Ready or Failure.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Factory;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;


namespace DALVIRA.HWManagers.XDMAManager
{
    public class XDMAManager : IManager
    {
        private static XDMAManager privManager;
        public string ID => "xdma";
        private Logger Log { get; }
        internal NodeList Config { get; }
        internal List<IArtifact> Artifacts = new List<IArtifact>();

        /// <summary>
        /// Created by the factory during field initialization, before the constructor body runs,
        /// and passed to every core the manager builds.
        /// </summary>
        private IDriverWrapper presentDriver = DriverWrapperFactory.GetFactory().GetWrapperInstance();

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        private ManagerState m_State;
        public Type MethodMark => typeof(MethodMarkAttribute);
        private CancellationTokenSource ctSource;
        private Task exitAwaiterTask;


        public ManagerState State
        {
            get => m_State;
            private set
            {
                // Every assignment raises OnManagerStateChanged, even when the value doesn't
                // change.
                m_State = value;
                OnManagerStateChanged?.
                    Invoke(this, new ManagerEventArgs { State = m_State });
            }
        }

        public XDMAManager()
        {
            Log = LogManager.GetCurrentClassLogger();
            var environmentXDMAMock = Environment.GetEnvironmentVariable("XDMAmock") ?? "0";
            // Only the exact value "1" selects the local description; an unset variable counts as
            // "0".
            if (environmentXDMAMock.Equals("1"))
                NodeList.CurrentReader.ReadFromXml(Path.Combine(AppContext.BaseDirectory, "BuildResources", "local_current.XML"));
            else
                NodeList.CurrentReader.ReadFromXml(Path.Combine(AppContext.BaseDirectory, "BuildResources", "current.XML"));
            TaskFactory tf = new TaskFactory();
            // Init is started and not awaited: the constructor returns in no particular state, and
            // an exception in Init is logged and sets the state to Failure.
            tf.StartNew(Init).Unwrap().ContinueWith(t =>
            {
                Log.Error(t.Exception, "XDMAManager init failed");
                State = ManagerState.Failure;
            }, TaskContinuationOptions.OnlyOnFaulted);
            privManager = this;
        }

        public static XDMAManager Manager => privManager; 

        internal async Task Init()
        {
            var enumeratedTypes = Assembly.GetExecutingAssembly().ExportedTypes;
            var initResults = new Dictionary<ICoreSelector, Task<bool>>();
            bool result = true;
            State = ManagerState.Init;
            Log.Debug("Gathering core realisations");
            foreach (var type in enumeratedTypes)
            {
                if (type.GetInterface(typeof(ICoreSelector).FullName) != null &&
                    type.GetInterface(typeof(IArtifact).FullName) != null &&
                    !type.IsAbstract)
                {
                    // Each matching type needs a public constructor taking one IDriverWrapper;
                    // otherwise GetConstructor returns null and Init faults here.
                    Artifacts.Add(type.GetConstructor(new Type[] { typeof(IDriverWrapper) })
                        .Invoke(new object[] { presentDriver }) as IArtifact);
                }
            }
            NodeParam[] nodeRomParams = NodeList.CurrentReader.GetNode("m_axi_lite", "conf_rom");
            var confRomArtifact = Artifacts.Find(core => core.ID == "confrom");
            Artifacts.Add(NodeList.CurrentReader);
            if (nodeRomParams.Length == 1 && confRomArtifact != null)
            {
                Log.Info("Confrom found");
                // When the ROM core isn't inited, the node list read from XML stays in use.
                if ((confRomArtifact as ConfRomCore).IsInited)
                {
                    (confRomArtifact as ICoreSelector).SetNode(nodeRomParams[0]);
                    NodeList.CurrentReader.InitFromBuffer((confRomArtifact as ConfRomCore).CompressedData);
                }
                // The index moves by hand: after RemoveAt, continue leaves i on the element that
                // slid into that place.
                for (int i = 0; i < Artifacts.Count; )
                {
                    if(Artifacts[i] is ICoreSelector)
                    {
                        var nodeParams =
                            NodeList.CurrentReader.GetNode((Artifacts[i] as ICoreSelector).Bus, (Artifacts[i] as ICoreSelector).CoreName);
                        if(nodeParams.Length == 0)
                        {
                            Log.Warn("There is no node parameters for {0}", Artifacts[i].ID);
                            Artifacts.RemoveAt(i);
                            continue;
                        }
                        if (Artifacts[i] is IMultiCoreSelector)
                        {
                            IMultiCoreSelector multiCore = Artifacts[i] as IMultiCoreSelector;
                            foreach (var nodeParam in nodeParams)
                            {
                                var multiArt = multiCore.CreateInstance(nodeParam._coreName);
                                if(multiArt != multiCore)
                                {
                                    // Example: a prototype at index 5 with three nodes. The first
                                    // name keeps the prototype, and the next two instances go in
                                    // at 5 and 6 as i rises to 7, so the prototype stays at
                                    // Artifacts[i] and the closing i++ moves past it.
                                    Artifacts.Insert(i++, multiArt);
                                }
                                (multiArt as ICoreSelector).SetNode(nodeParam);
                                // StartNew with an async lambda yields Task<Task<bool>>. Awaiting
                                // it only gets the inner init task, which is stored here and
                                // awaited after the loop, so the inits run concurrently.
                                initResults[multiArt] = await Task.Factory.StartNew(async () => { return await (multiArt as ICoreSelector).Init(); });
                            }
                        }
                        else
                        if (nodeParams.Length != 1)
                        {
                            Log.Warn("There are more then one node parameters for {0}. Core disabled", Artifacts[i].ID);
                            Artifacts.RemoveAt(i);
                            continue;
                        }
                        else
                        {
                            var artifact = Artifacts[i] as ICoreSelector;
                            artifact.SetNode(nodeParams[0]);
                            initResults[artifact] = await Task.Factory.StartNew(async () => { return await artifact.Init(); });
                        }
                    }
                    i++;
                }
                // Work is set before the init results are awaited, so listeners see Work while
                // cores may still be initializing.
                State = ManagerState.Work;
                foreach (var item in initResults)
                {
                    // One false init makes result false and ends in Failure; a faulted init throws
                    // here and reaches the constructor's continuation.
                    result &= await item.Value;
                }
                // Needs a handler on OnAsyncManagerRequestArtifact, and blocks on its task until
                // the exit_token artifact is delivered.
                var exitToken = OnAsyncManagerRequestArtifact
                    .
                    Invoke(this,
                    new ManagerRequestEventArgs
                    {
                        Type = "ark",
                        ID = "exit_token",
                        Parameter = ""
                    }).GetAwaiter().GetResult();

                var exitTokenMethods = OnRequestArtifactMethods?.
                    Invoke(this,
                    new ArtifactMethodsEventArgs
                    {
                        Artifact = exitToken
                    });
                // The first method listed for that artifact must match
                // Func<CancellationTokenSource>, and its source decides when the driver closes.
                ctSource = exitTokenMethods[0].CreateDelegate<Func<CancellationTokenSource>>(exitToken).Invoke();
                exitAwaiterTask = Task.Run(() => ExitAwaiter());
                if (result)
                {
                    State = ManagerState.Ready;
                }
                else
                {
                    State = ManagerState.Failure;
                }
            }
            else
            {
                Log.Fatal("Can't determine confrom core. XDMAManager failure");
                State = ManagerState.Failure;
            }
        }
        public void ExitAwaiter()
        {
            while (!ctSource.IsCancellationRequested)
                ctSource.Token.WaitHandle.WaitOne();
            Log.Info("Driver cancellation handled");
            // All cores share this driver, so closing it affects every artifact at once.
            presentDriver.CloseDriver();
        }

        public IArtifact RequestArtifact(string type, string id, string param)
        {
            // Matches Type and ID ignoring case and returns the first hit or null. param is not
            // used, so strobe instances are told apart only by their ID.
            return Artifacts.Find(artifact => String.Compare(artifact.Type, type, true) == 0 && String.Compare(artifact.ID, id, true) == 0);
        }
    }
}
