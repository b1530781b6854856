/*
 * Builds the list of hardware artifacts for the host and reports the manager's lifecycle. The
 * constructor starts Init on a separate task and returns without waiting. Init then creates one
 * instance of each exported type in this assembly that implements IArtifact, adds it to Artifacts,
 * and moves State through Creating, Created and Working. Each State change goes to both the state
 * delegate and the OnManagerStateChanged event. Callers look up artifacts through RequestArtifact,
 * and artifact requests and method lists are passed outward through the stored Requestor delegate
 * and the request events.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using DALVIRA.Abstraction;
using NLog;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.PCDeviceManager
{
    public class PCDeviceManager : IManager
    {
        /// <summary>
        /// Holds the most recently constructed instance, which is assigned only after Init has
        /// already been started.
        /// </summary>
        private static PCDeviceManager privManager = null;

        /// <summary>
        /// Stores a single functor: AddRequestDelegate replaces it, and Requestor exposes it.
        /// </summary>
        private Func<object, EventArgs, Task<object>> artifactRequestor = null;
        /// <summary>
        /// Runs on every State assignment, before OnManagerStateChanged is raised.
        /// </summary>
        private Action<object, EventArgs> artifactStateActor = null;

        


        //------------------------------------|   private   |------------------------------------------
        private ManagerState m_State;

        //-------------------------------|    internal     |--------------------------------
        internal List<IArtifact> Artifacts = new List<IArtifact>();

        //----------------------|    Constructors    |----------------------
        public PCDeviceManager()
        {
            Log = LogManager.GetCurrentClassLogger();

            artifactRequestor = null;
            artifactStateActor = null;

            TaskFactory tf = new TaskFactory();
            // The task is not awaited, so RequestArtifact can return null until Init has filled
            // Artifacts.
            Task t = tf.StartNew(Init);

            privManager = this;
        }
        //-----------------------|    Static     |----------------------
        public static PCDeviceManager Manager { get { return privManager; } }
        //----------------------|    Readonly    |----------------------
        public Func<object, EventArgs, Task<object>> Requestor { get { return this.artifactRequestor; } }

        public string ID { get { return "pc_device_manager"; } }
        /// <summary>
        /// Artifact methods meant for the host carry this attribute, as SoundPlayer's Init, Start
        /// and Stop do.
        /// </summary>
        public System.Type MethodMark { get { return typeof(Common.MethodMarkAttribute); } }

        private NLog.Logger Log { get; }


        public ManagerState State
        {
            get => this.m_State;
            // There is no equality check, so assigning the current value notifies both listeners
            // again.
            private set
            {
                this.m_State = value;
                artifactStateActor?.Invoke(this, new ManagerEventArgs() { State = this.m_State });
                OnManagerStateChanged?.Invoke(this, new ManagerEventArgs() { State = this.m_State });
            }
        }

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        internal async Task Init()
        {
            var a = Assembly.GetExecutingAssembly().ExportedTypes;
            // Setting State also invokes the state delegate and raises OnManagerStateChanged, so the
            // host sees Creating, Created and Working in that order (a change raised before Ark
            // subscribes is not heard).
            State = ManagerState.Creating;
            // The native StreamAudioPlayer library logs into NLog from here on.
            NativeLoggerWrapper.Instance.Init();
            Log.Debug("Gathering core realisations");
            foreach (Type t in a)
            {
                // Every matching type needs a public parameterless constructor: if one is missing,
                // GetConstructor returns null, Invoke throws, and Init stops before Created.
                if (t.GetInterface(typeof(IArtifact).FullName) != null)
                    Artifacts.Add(t.GetConstructor(Type.EmptyTypes).Invoke(new Type[] { }) as IArtifact);

            }


            // Created is followed at once by Working, so listeners see both states back to back.
            State = ManagerState.Created;
            State = ManagerState.Working;
        }

        /// <summary>
        /// param is not used, and matching is case-insensitive: ("DEFAULT_HW", "soundplayer", "")
        /// returns the SoundPlayer instance, and no match returns null.
        /// </summary>
        public IArtifact RequestArtifact(string type, string id, string param)
        {
            return this.Artifacts.Find((IArtifact artifact) => string.Compare(artifact.Type, type, true) == 0
                    && string.Compare(artifact.ID, id, true) == 0);
        }

        public void AddRequestDelegate(Func<object, EventArgs, Task<object>> functor)
        {
            this.artifactRequestor = functor;
        }

        /// <summary>
        /// Replaces any earlier delegate, so only one state listener is held at a time.
        /// </summary>
        public void AddManagerStateDelegate(Action<object, EventArgs> _Delegate)
        {
            this.artifactStateActor = _Delegate;
        }

        //-------------------|    REQUEST ARTIFACT     |--------------------

        public async Task<IArtifact> OnAsyncManagerRequestArtifactDelegate(ManagerRequestEventArgs args)
        {
            // Null when nobody has subscribed; with several subscribers, only the last handler's
            // task is awaited.
            var request = this.OnAsyncManagerRequestArtifact?.Invoke(this, args);
            if (request == null)
                return null;
            return await request;
        }


        //---------------------|    REQUEST METHODS    |--------------------
        public MethodInfo[] OnAsyncManagerRequestArtifactMethodsDelegate(ArtifactMethodsEventArgs args)
        {
            // Returns null when OnRequestArtifactMethods has no subscriber.
            return this.OnRequestArtifactMethods?.Invoke(this, args);
        }
    }
}
