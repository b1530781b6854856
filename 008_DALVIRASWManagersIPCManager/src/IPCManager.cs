/*
 * Runs an IPC server and answers its packs through a worker loop. Received packs are queued by the
 * server event, decoded on a long-running loop, and replied to through a fixed pool of reusable
 * containers that a separate sender loop drains. Commands named with the "KG" prefix fetch
 * artifacts through OnAsyncManagerRequestArtifact and number them locally. They also list artifact
 * methods through OnRequestArtifactMethods and invoke those methods with decoded arguments.
 * Artifact events are serialized and sent to every transport that asked for that artifact,
 * optionally through shared memory. Init needs both request events subscribed before it can fetch
 * the "ark" artifact, whose cancellation stops the server.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.SWMPrimitives;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using NLog;

namespace DALVIRA.SWManagers.IPCManager
{
    /// <summary>
    /// Implements IManager as the bridge between IPC transports and artifacts. Replies and events
    /// leave only through outgoingPacksQueue, using containers borrowed from outgoingPacksPool.
    /// </summary>
    public class IPCManager : IManager
    {
        NLog.Logger Log { get; }

        /// <summary>
        /// Maps wire pack types to command names. The text before the first underscore picks the
        /// handler, and only "KG" commands get a reply. ProcessKG removes the first three
        /// characters to switch on the rest of the name. Pack types missing from this table are
        /// answered with an error response.
        /// </summary>
        public System.Collections.Generic.Dictionary<uint, string> Commands = new System.Collections.Generic.Dictionary<uint, string>
        {
            {1, "Gen_Responce" },
            {2, "Gen_ResponceError" },
            {3, "HW_GetDeviceClasses" },
            {4, "HW_GetDevices" },
            {5, "HW_GetDeviceProperties" },
            {6, "HW_GetCommand"},
            {7, "TE_GetExaminations" },
            {8, "UI_GetElements" },
            {9, "UI_SettingsSet" },
            {10, "KG_GetArtifacts" },
            {11, "KG_GetArtifactCommands" },
            {12, "KG_CallArtifactMethod" },
            {13, "KG_ArtifactEvent" }

        };
        public string ID => "IPCManager";
        public Type MethodMark => typeof(MethodAttribute);

        /// <summary>
        /// Holds one shared-memory controller per (local artifact number, event type) pair. An
        /// entry is created on the first shared-memory event for that pair. It is removed and
        /// disposed when the artifact raises ArtefactReset.
        /// </summary>
        private Dictionary<(ushort artifactNum, byte eventNum), SharedMemoryСontroller> smDictionary;
        const int mmfLength = 1024 * 1024 * 10;

        /// <summary>
        /// Cancelling m_ServerSource stops the server, the pack processing loop and the sender loop
        /// together.
        /// </summary>
        private Server m_Server;
        private CancellationTokenSource m_ServerSource;
        /// <summary>
        /// Comes from the ark artifact in Init. Cancelling it, from anywhere, leads ExitChecker to
        /// cancel m_ServerSource.
        /// </summary>
        private CancellationTokenSource arkTokenSource;
        private Task m_PackTask;
        /// <summary>
        /// Buffers packs between the server's receive event and PackProcessingTask, so the server
        /// thread never runs command handling itself.
        /// </summary>
        private ConcurrentQueue<(IServerTransport, PackEventArgs)> m_PacksQueue;
        private List<Task> m_TaskTray;
        private Task senderTask;

        /// <summary>
        /// Holds the last local number handed out. It starts at 0 and is incremented before use, so
        /// the first artifact gets 1.
        /// </summary>
        private ushort m_ArtifactNumber;
        IArtifact arkArtifact;
        /// <summary>
        /// Maps each served artifact to its local number. Lookups by number scan the values
        /// linearly.
        /// </summary>
        Dictionary<IArtifact, ushort> localArtifactIDs = new Dictionary<IArtifact, ushort>();

        List<IArtifact> IPCArtifacts;
        /// <summary>
        /// Pairs of (artifact number, transport) that asked for an artifact through
        /// KG_GetArtifacts. Events of that artifact go to every transport listed with its number.
        /// Contains compares both fields, so a repeated request from the same transport adds
        /// nothing.
        /// </summary>
        List<KeyValuePair<ushort, IServerTransport>> feedBack = new List<KeyValuePair<ushort, IServerTransport>> { };

        ManagerState m_state;
        /// <summary>
        /// Each assignment raises OnManagerStateChanged, even when the new state equals the old
        /// one.
        /// </summary>
        public ManagerState State
        {
            get => m_state;
            private set { m_state = value; OnManagerStateChanged?.Invoke(this, new ManagerEventArgs() { State = m_state }); }
        }
        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        /// <summary>
        /// Item1 is the destination transport, Item2 the container and Item3 the value passed as
        /// SendResponce's third argument. Item3 is 1 for KG replies and 13 for artifact events,
        /// matching Gen_Responce and KG_ArtifactEvent in Commands.
        /// </summary>
        private ConcurrentQueue<(IServerTransport, PackDataContainer, ushort)> outgoingPacksQueue;
        /// <summary>
        /// Holds the free containers; there are exactly constOutgoingPoolSize of them in
        /// circulation. Every tuple taken from here must come back, either through SenderTask after
        /// sending or on an error path. Otherwise the spin-waits that borrow from the pool can wait
        /// forever.
        /// </summary>
        private ConcurrentQueue<(IServerTransport, PackDataContainer, ushort)> outgoingPacksPool;
        const int constOutgoingPoolSize = 20;
        /// <summary>
        /// Builds queues and pool, then runs Init on the thread pool, so the constructor returns
        /// before the server is running.
        /// </summary>
        public IPCManager()
        {
            this.Log = NLog.LogManager.GetCurrentClassLogger();
            IPCArtifacts = new List<IArtifact>();
            State = ManagerState.Created;
            m_ServerSource = new CancellationTokenSource();
            arkTokenSource = null;
            m_PacksQueue = new ConcurrentQueue<(IServerTransport, PackEventArgs)>();
            // Created unstarted so the loop cannot run before m_Server exists; Init starts it
            // after the server.
            m_PackTask = new Task(() => PackProcessingTask(), TaskCreationOptions.LongRunning);
            outgoingPacksQueue = new ConcurrentQueue<(IServerTransport, PackDataContainer, ushort)>();
            outgoingPacksPool = new ConcurrentQueue<(IServerTransport, PackDataContainer, ushort)>();
            smDictionary = new Dictionary<(ushort artifactNum, byte eventNum), SharedMemoryСontroller>();

            // Pre-fills the pool with containers whose transport is empty; the transport is set
            // just before each send.
            for (int i = 0; i < constOutgoingPoolSize; i++)
            {
                outgoingPacksPool.Enqueue((null, new PackDataContainer(), 1));
            }
            m_TaskTray = new List<Task>();
            senderTask = null;
            // Init blocks until the host subscribes to the request events, so it has to run off
            // the constructing thread. Running it here lets the host subscribe after construction.
            Task.Factory.StartNew(Init);
        }

        /// <summary>
        /// Order matters here. Handlers are attached before Start so no pack or close event is
        /// missed. The sender loop runs before any reply can be queued. The ark token source is set
        /// up only after the server is already accepting packs.
        /// </summary>
        internal void Init()
        {
            State = ManagerState.Initializing;
            Log.Debug("IPCManager Initializing");
            Log.Warn("ICP Manager builded without PARALEL_QUEUE flag");
            m_Server = new Server(m_ServerSource.Token);
            m_Server.OnPackReceived += PackQueuer;
            m_Server.OnTransportClosed += Close;
            senderTask = Task.Factory.StartNew(() => SenderTask(), TaskCreationOptions.LongRunning);
            m_Server.Start();
            m_PackTask.Start();
            Log.Debug("Server started");
            State = ManagerState.Initialized;

            // Init starts from the constructor; Ark subscribes only after creating the manager.
            SpinWait.SpinUntil(() => OnAsyncManagerRequestArtifact != null && OnRequestArtifactMethods != null);
            // Blocks until the ark artifact task completes. The fixed type and ID select the
            // artifact that owns the exit token.
            arkArtifact = OnAsyncManagerRequestArtifact.Invoke(this, new ManagerRequestEventArgs() { Type = "ark", ID = "exit_token", Parameter = "" }).GetAwaiter().GetResult();
            var methodInfos = OnRequestArtifactMethods?.Invoke(this, new ArtifactMethodsEventArgs() { Artifact = arkArtifact });
            // Treats the first method listed for the ark artifact as a parameterless function
            // returning a CancellationTokenSource. CreateDelegate throws if that method has a
            // different signature.
            arkTokenSource = methodInfos[0].CreateDelegate<Func<CancellationTokenSource>>(arkArtifact)();
            Task.Run(() => ExitChecker(arkTokenSource));

            State = ManagerState.Started;
        }

        /// <summary>
        /// Parks a thread until the ark token is cancelled, then cancels m_ServerSource. That ends
        /// both polling loops and the server.
        /// </summary>
        private void ExitChecker(CancellationTokenSource source)
        {
            source.Token.WaitHandle.WaitOne();
            m_ServerSource.Cancel();
        }

        /// <summary>
        /// Any transport closing cancels the ark source. Through ExitChecker, that also shuts this
        /// manager's server down.
        /// </summary>
        private void Close(object sender, EventArgs e)
        {
            arkTokenSource.Cancel();
        }

        public IArtifact RequestArtifact(string type, string id, string param)
        {

            return null;
        }

        /// <summary>
        /// Runs on the server's receive event and only enqueues, keeping command processing off the
        /// server's thread.
        /// </summary>
        private void PackQueuer(IServerTransport _Sender, PackEventArgs _Args)
        {
            Log.Trace("PackQueuer Started", _Sender, _Args);
            m_PacksQueue.Enqueue((_Sender, _Args));
        }

        /// <summary>
        /// Called only from PackProcessingTask, so packs are handled one at a time in arrival
        /// order. Exceptions thrown here are logged by the caller.
        /// </summary>
        private void PackProcessor(IServerTransport _Sender, PackEventArgs _Args)
        {
            Log.Trace("PackProcessor Started", _Sender, _Args);
            if (!Commands.ContainsKey((uint)_Args.Pack.PackType))
            {
                Log.Warn("Command " + (uint)_Args.Pack.PackType + " is not exists in dictionary");
                m_Server.SendErrorResponce(_Sender, _Args.Pack, ErrorCodes.IPC_UnkownCommandNamespace);
                return;
            }

            Log.Debug("Command " + Commands[(uint)_Args.Pack.PackType] + " exists");
            string type = Commands[(uint)_Args.Pack.PackType];

            // Every name in Commands contains an underscore, so this yields its prefix. Known
            // commands with other prefixes fall through without any reply.
            if (type.Substring(0, type.IndexOf("_")) == "KG")
            {
                Log.Debug("Ark command detected");

                (IServerTransport, PackDataContainer, ushort) pack;
                // Polls every millisecond until a container is free. While all of them are queued
                // or in use, the processing loop stalls here.
                while (!outgoingPacksPool.TryDequeue(out pack))
                {
                    Task.Delay(1).GetAwaiter().GetResult();
                }
                // The tuple is a copy; only the shared container reference ties it to the pool, so
                // the transport is set on this local copy.
                pack.Item1 = _Sender;
                try
                {
                    ProcessKG(_Args.Pack, _Sender, pack.Item2);
                }
                catch
                {
                    // Returns the borrowed container before rethrowing so the pool keeps its full
                    // size. The exception is then logged in PackProcessingTask.
                    outgoingPacksPool.Enqueue(pack);
                    throw;
                }
                pack.Item3 = 1;
                // The reply is queued even when ProcessKG cleared the container on a lookup
                // failure, so the client still receives a response for its pack.
                outgoingPacksQueue.Enqueue(pack);
            }
        }

        /// <summary>
        /// Being the only consumer of outgoingPacksQueue, this loop sends in queue order. It
        /// returns each container to the pool only after SendResponce has returned, so a container
        /// is never refilled while it is still being sent.
        /// </summary>
        private void SenderTask()
        {
            while (!m_ServerSource.IsCancellationRequested)
            {
                if (outgoingPacksQueue.TryDequeue(out var pack))
                {
                    m_Server.SendResponce(pack.Item1, pack.Item2, pack.Item3);
                    outgoingPacksPool.Enqueue(pack);
                }
                else
                {
                    Task.Delay(10).GetAwaiter().GetResult();
                }
            }
        }

        /// <summary>
        /// Reuses the one container for both directions. The request is copied into it and read,
        /// then the container is cleared and the reply written. Every error path leaves the
        /// container empty.
        /// </summary>
        private void ProcessKG(ServerPack _pack, IServerTransport _Sender, PackDataContainer _Container)
        {
            Log.Trace("ProcessKG Started", _pack, _Sender);
            _Container.Clear();
            _pack.PackData.WriteToContainer(_Container);
            // Strips "KG_" so the cases match the suffixes of Commands entries 10 to 13.
            switch (Commands[(uint)_pack.PackType].Remove(0, 3))
            {
                case "GetArtifacts":
                    Log.Debug("KG_GetArtifacts command detected");
                    // Request layout: three UTF-8 strings in the order id, type, param.
                    string id = _Container.ReadUTF8String();
                    string type = _Container.ReadUTF8String();
                    string param = _Container.ReadUTF8String();
                    // Acts as a probe for an existing entry; whether it matches a stored artifact
                    // depends on the equality those artifact types define.
                    IArtifact needed = new IPCArtifact(id, type, param);
                    if (!localArtifactIDs.ContainsKey(needed))
                    {
                        Log.Debug("Get new artifact");
                        var task = this.OnAsyncManagerRequestArtifact?.Invoke(this, new ManagerRequestEventArgs() { Type = type, ID = id, Parameter = param });
                        // Blocks on the provider's task. The result is null when nobody is
                        // subscribed or the provider returned nothing.
                        needed = task?.Result;

                        if (needed == null)
                        {
                            _Container.Clear();
                            return;
                        }

                        // The number is reserved before TryAdd and rolled back if the returned
                        // artifact is already registered. Example: the counter at 4 gives a new
                        // artifact 5, but drops back to 4 if TryAdd fails.
                        m_ArtifactNumber += 1;

                        if (localArtifactIDs.TryAdd(needed, m_ArtifactNumber))
                        {
                            Log.Debug("Artifact was added to local collection");
                            // Subscribes once per artifact, so each event is serialized once
                            // however many transports receive it.
                            needed.OnArtifactEvent += Artifact_OnArtifactEvent;

                            //SM
                            if (needed is IExtendedArtifact)
                            {
                                (needed as IExtendedArtifact).ArtefactReset += StopArtifactSMChangeing;
                            }
                        }
                        else
                        {
                            Log.Debug("Artifact is already exists");
                            m_ArtifactNumber -= 1;
                        }
                    }


                    // Indexes with the artifact actually stored, which may differ from the probe
                    // built from the request strings.
                    var feedBackRec = new KeyValuePair<ushort, IServerTransport>(localArtifactIDs[needed], _Sender);

                    if (!feedBack.Contains(feedBackRec))
                    {
                        Log.Debug("Add Sender to FeedBack collection");
                        feedBack.Add(feedBackRec);
                    }
                    _Container.Clear();
                    // Reply layout: the request's pack number, a short 1, the local artifact
                    // number, then the stored artifact's ID, Type and Parameter.
                    _Container.WriteUInt(_pack.PackNumber);
                    _Container.WriteShort(1);
                    _Container.WriteUShort(localArtifactIDs[needed]);
                    _Container.WriteUTF8String(needed.ID);
                    _Container.WriteUTF8String(needed.Type);
                    _Container.WriteUTF8String(needed.Parameter);
                    break;
                case "GetArtifactCommands":
                    Log.Debug("KG_GetArtifactCommands command detected");
                    var l_ArtifactId = _Container.ReadUShort();
                    // FirstOrDefault on a missing number yields a default pair whose Key is null,
                    // which the next check catches.
                    var artifact = localArtifactIDs.Where(x => x.Value == l_ArtifactId).FirstOrDefault().Key;
                    if (artifact == null)
                    {
                        Log.Error("Attempt to find artefact with {0} id in pack number {1}", l_ArtifactId, _pack.PackNumber);
                        _Container.Clear();
                        return;
                    }
                    var methodsInfo = OnRequestArtifactMethods?.Invoke(this, new ArtifactMethodsEventArgs() { Artifact = artifact });
                    if (methodsInfo == null)
                    {
                        Log.Error("Attempt to find methods of artefact {0} in pack number {1}", l_ArtifactId, _pack.PackNumber);
                        _Container.Clear();
                        return;
                    }
                    _Container.Clear();
                    // Reply layout: pack number, method count, then per method its index, name and
                    // parameter count. Each parameter follows as index, name and a two-byte type
                    // code. The method index is what clients send back in KG_CallArtifactMethod,
                    // so OnRequestArtifactMethods must list methods in a stable order.
                    _Container.WriteUInt(_pack.PackNumber);
                    _Container.WriteUShort((ushort)methodsInfo.Length);
                    for (ushort i = 0; i < methodsInfo.Length; i++)
                    {
                        _Container.WriteUShort(i);
                        _Container.WriteUTF8String(methodsInfo[i].Name);
                        var methodParameters = methodsInfo[i].GetParameters();
                        _Container.WriteUShort((ushort)methodParameters.Length);
                        for (ushort j = 0; j < methodParameters.Length; j++)
                        {
                            _Container.WriteUShort(j);
                            _Container.WriteUTF8String(methodParameters[j].Name);
                            // A nullable parameter (int? timeout) travels as its value type.
                            var parameterType = Nullable.GetUnderlyingType(methodParameters[j].ParameterType) ?? methodParameters[j].ParameterType;
                            // Any generic parameter type, for example List<double>, is advertised
                            // as "double[]". A real array such as int[] has no generic arguments
                            // and goes by its Name "Int32[]".
                            if (parameterType.GenericTypeArguments.Length > 0)
                            {
                                WriteParameterType(_Container, "double[]");
                            }
                            else
                            {
                                // An enum parameter travels as its underlying integer type.
                                WriteParameterType(_Container, (parameterType.IsEnum ? Enum.GetUnderlyingType(parameterType) : parameterType).Name);
                            }
                        }
                    }
                    break;
                case "CallArtifactMethod":
                    Log.Debug("KG_CallArtifactMethod command detected");
                    // Request layout: artifact number, method index and argument count. Each
                    // argument then follows as index, type code byte, array flag byte and its
                    // value.
                    l_ArtifactId = _Container.ReadUShort();
                    var methodId = _Container.ReadUShort();
                    var artifactToCall = localArtifactIDs.Where(x => x.Value == l_ArtifactId).FirstOrDefault().Key;

                    if (artifactToCall == null)
                    {
                        Log.Error("Attempt to find artefact with {0} id in pack number {1}", l_ArtifactId, _pack.PackNumber);
                        _Container.Clear();
                        return;
                    }

                    var _methodsInfo = OnRequestArtifactMethods?.Invoke(this, new ArtifactMethodsEventArgs() { Artifact = artifactToCall });
                    // The method index must fall within the list returned for this artifact.
                    if (_methodsInfo == null || methodId >= _methodsInfo.Length)
                    {
                        Log.Error("Attempt to find method with {0} id of artefact {1} in pack number {2}", methodId, l_ArtifactId, _pack.PackNumber);
                        _Container.Clear();
                        return;
                    }
                    var methodParams = _methodsInfo[methodId].GetParameters();
                    var argumentsCount = _Container.ReadUShort();
                    // Sized by the client's count. Arguments may arrive in any order, and slots
                    // the client never fills stay null.
                    var _args = new object[argumentsCount];
                    for (ushort i = 0; i < argumentsCount; i++)
                    {
                        var argumentId = _Container.ReadUShort();
                        var argumentType = _Container.ReadByte();
                        var isArray = _Container.ReadByte();
                        // The index must fit both the argument array and the method's parameter
                        // list, so out-of-range indexes are rejected before any value is read.
                        if (argumentId >= _args.Length || argumentId >= methodParams.Length)
                        {
                            Log.Error("Attempt to find argument with {0} id of method {1} in pack number {2}", argumentId, methodId, _pack.PackNumber);
                            _Container.Clear();
                            return;
                        }
                        try
                        {
                            // ReadParameter throws InvalidDataException for an oversized array,
                            // which ends the request here. Other exceptions, such as
                            // NotSupportedException, propagate to PackProcessor.
                            _args[argumentId] = ReadParameter(_Container, argumentType, isArray, methodParams[argumentId].ParameterType);
                        }
                        catch (InvalidDataException e)
                        {
                            Log.Error("{0} in pack number {1}", e.Message, _pack.PackNumber);
                            _Container.Clear();
                            return;
                        }
                    }
                    var methodinfo = _methodsInfo[methodId];
                    // Only builds a log line; null arguments join as empty text.
                    var params_str = string.Join(",", _args);
                    Log.Debug($"Вызван метод {methodinfo.Name} артефакта {artifactToCall} с параметрами: {params_str}.");
                    // The return value is discarded and the reply stays empty. Invoke throws when
                    // the argument count differs from the parameter count, and wraps exceptions
                    // from the method itself.
                    methodinfo?.Invoke(artifactToCall, _args);
                    _Container.Clear();
                    break;
                // Reached by KG_ArtifactEvent sent from a client, which gets an empty reply.
                default:
                    _Container.Clear();
                    break;
            }
        }

        /// <summary>
        /// Disposes every shared-memory controller of a resetting artifact. The next shared-memory
        /// event for that artifact then creates a new controller and sends its setup notice again.
        /// </summary>
        private void StopArtifactSMChangeing(object _Sender, EventArgs _Args)
        {
            var artefact = ((IArtifact)_Sender);

            var l_ArtifactId = localArtifactIDs[artefact];

            // Snapshots the matching entries so the dictionary can be modified inside the loop.
            var arrOfSM = smDictionary.Where(memory_key => memory_key.Key.artifactNum.Equals(l_ArtifactId)).ToArray();

            //SM
            foreach (var smKeyValue in arrOfSM)
            {
                var memory = smDictionary[smKeyValue.Key];
                smDictionary.Remove(smKeyValue.Key);
                memory.Dispose();
            }
        }

        /// <summary>
        /// Counts the items that will actually be serialized: four-element items whose fourth
        /// element is true are skipped. Example: [a,b,c], [a,b,c,true] and [a,b,c,false] give 2. It
        /// must agree with the skip in Artifact_OnArtifactEvent so the written count matches the
        /// entries that follow.
        /// </summary>
        private int CalcActualCollectionLength(ICollection<object[]> collection)
        {
            int length = 0;
            foreach (var item in collection)
            {
                if (item.Length == 4)
                {
                    if (!(bool)item[3])
                    {
                        length++;
                    }
                    continue;
                }
                length++;
            }
            return length;
        }

        /// <summary>
        /// Runs on whatever thread raises the artifact event, reading the event args dynamically.
        /// It builds one container, copies it for every extra receiver, queues all of them, then
        /// blocks until the sender queue is empty.
        /// </summary>
        private void Artifact_OnArtifactEvent(object _Sender, EventArgs _Args)
        {
            dynamic args = _Args;
            // Only GUI event args carry an ID; others (such as 017's UpdateEvent) are not sent to the GUI.
            if (_Args.GetType().GetProperty("ID") == null || args.ID == "FrontPanel")
            {
                return;
            }
               
            Log.Trace("Artifact_OnArtifactEvent Started", _Sender, _Args);
            var artefact = ((IArtifact)_Sender);

            (IServerTransport, PackDataContainer, ushort) pack;
            // Waits for a free container the same way PackProcessor does.
            while (!outgoingPacksPool.TryDequeue(out pack))
            {
                Task.Delay(1).GetAwaiter().GetResult();
            }

            pack.Item2.Clear();

            var l_ArtifactId = localArtifactIDs[artefact];
            // Every event starts with the local artifact number, followed in most branches by the
            // event type byte and a mode byte. Mode 0 means the data follows inline.
            pack.Item2.WriteUShort(l_ArtifactId);

            // Events whose ID is not "main" are dropped and their container is returned to the
            // pool.
            if (args.ID == "main")
            {
                Log.Debug("OnArtifactEvent EventArgs is main");
                if (args.eventType == 1)
                {

                    // Type 1 carries a dictionary keyed by pairs of uint. Each item is an object[]
                    // holding a byte-convertible id, a Type, and a value or object[] array, plus
                    // an optional hidden flag at index 3.
                    IDictionary<(uint, uint), ICollection<object[]>> keys = args.eventData;
                    pack.Item2.WriteByte(args.eventType);
                    pack.Item2.WriteByte(0);
                    try
                    {
                        // Locks the dictionary and then each collection, which excludes only
                        // producers that lock the same objects while they modify them.
                        lock (keys)
                        {
                            // Layout: short key count, then per key a short and a uint from the
                            // key and an int count of visible items. Each item follows as its id
                            // byte, then either a WriteArray block or a ushort type code with a
                            // value.
                            pack.Item2.WriteShort((short)keys.Count);
                            foreach (var key in keys.Keys)
                            {
                                Log.Debug($"PropertyData for key {key}");
                                pack.Item2.WriteShort((short)key.Item1);
                                pack.Item2.WriteUInt(key.Item2);
                                pack.Item2.WriteInt(CalcActualCollectionLength(keys[key]));

                                lock (keys[key])
                                {
                                    foreach (var item in keys[key])
                                    {
                                        if (item.Length == 4 && (bool)item[3])
                                        {
                                            continue;
                                        }

                                        pack.Item2.WriteByte(Convert.ToByte(item[0]));
                                        var val = new object[0];
                                        // Array values take precedence over the scalar type checks
                                        // below.
                                        if (item[2] is object[])
                                        {
                                            Log.Debug("PropertyData is array of objects");
                                            val = item[2] as object[];
                                            WriteArray(pack.Item2, item[1] as Type, val);
                                            continue;
                                        }

                                        if (item[2] != null)
                                        {
                                            Log.Debug("PropertyData is object");
                                            // The scalar type codes are 16 for Double, 3 for
                                            // Int32, 4 for UInt32, 0 for Byte, 128 for String and
                                            // 32 for Boolean. They are the same codes
                                            // WriteParameterType and ReadParameter use where the
                                            // two overlap.
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.Double)
                                            {
                                                pack.Item2.WriteUShort((ushort)16);
                                                pack.Item2.WriteDouble(Convert.ToDouble(item[2]));
                                                continue;
                                            }
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.Int32)
                                            {
                                                pack.Item2.WriteUShort((ushort)3);
                                                pack.Item2.WriteInt(Convert.ToInt32(item[2]));
                                                continue;
                                            }
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.UInt32)
                                            {
                                                pack.Item2.WriteUShort((ushort)4);
                                                pack.Item2.WriteUInt(Convert.ToUInt32(item[2]));
                                                continue;
                                            }
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.Byte)
                                            {
                                                pack.Item2.WriteUShort((ushort)0);
                                                pack.Item2.WriteByte(Convert.ToByte(item[2]));
                                                continue;
                                            }
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.String)
                                            {
                                                pack.Item2.WriteUShort((ushort)128);
                                                pack.Item2.WriteUTF8String(item[2] as string);
                                                continue;
                                            }
                                            if (Type.GetTypeCode(item[1] as Type) == TypeCode.Boolean)
                                            {
                                                pack.Item2.WriteUShort((ushort)32);
                                                pack.Item2.WriteBoolean((bool)item[2]);
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure while serializing drops the event. The container goes back
                        // to the pool, and the lock statements have already released their locks.
                        Log.Warn(e.Message);
                        outgoingPacksPool.Enqueue(pack);
                        return;
                    }

                    // The shared-memory path is honored only for artifacts implementing
                    // IExtendedArtifact; other artifacts send the inline data as built.
                    var throuhgSM = args.throughSharedMemory;
                    if (throuhgSM && artefact is IExtendedArtifact)
                    {
                        bool smIncoming = false;
                        lock (smDictionary)
                        {
                            int memSize = ((IExtendedArtifact)artefact).ShMemorySize;
                            int memBlockCount = ((IExtendedArtifact)artefact).ShBlockCount;

                            if (!smDictionary.ContainsKey((l_ArtifactId, args.eventType)))
                            {
                                smIncoming = true;
                                // The name combines the artifact number as four hex digits with
                                // the event type as two. For example, artifact 10 with event 1
                                // gives "arkmf_art_000a_event_01".
                                string memoryName = $"arkmf_art_{l_ArtifactId:x4}_event_{args.eventType.ToString("x2")}";
                                smDictionary[(l_ArtifactId, args.eventType)] = new SharedMemoryСontroller(memoryName, memSize, memBlockCount);
                            }
                            // Everything after the first four bytes of the container, where the
                            // artifact number, event type and mode byte were written, goes to the
                            // controller.
                            var currentPack = pack.Item2.Bytes[(4)..];
                            smDictionary[(l_ArtifactId, args.eventType)].SetCurrentPack(currentPack);

                            // Heavy-data artifacts notify clients only when their controller is
                            // first created, using mode 2, the memory size and a fixed uint. Later
                            // events only update shared memory and are not sent. Other extended
                            // artifacts send a mode 1 notice with the memory size on every event,
                            // in place of the data.
                            if (artefact is IHeavyDataArtifact)
                            {
                                if (smIncoming)
                                {
                                    pack.Item2.Clear();
                                    pack.Item2.WriteUShort(l_ArtifactId);
                                    pack.Item2.WriteByte(args.eventType);
                                    pack.Item2.WriteByte(2);
                                    pack.Item2.WriteInt(memSize);
                                    pack.Item2.WriteUInt(10);
                                }
                                else
                                {
                                    outgoingPacksPool.Enqueue(pack);
                                    return;
                                }
                            }
                            else
                            {
                                pack.Item2.Clear();
                                pack.Item2.WriteUShort(l_ArtifactId);
                                pack.Item2.WriteByte(args.eventType);
                                pack.Item2.WriteByte(1);
                                pack.Item2.WriteInt(memSize);
                            }
                        }
                    }
                }
                else if (args.eventType == 2 || args.eventType == 8)
                {
                    // Event types 2 and 8 carry a window ID and a JSON string.
                    pack.Item2.WriteByte(args.eventType);
                    pack.Item2.WriteByte(0);
                    pack.Item2.WriteUShort(args.winID);
                    pack.Item2.WriteUTF8String(args.json);
                }
                else if (args.eventType == 3 || args.eventType == 9 || args.eventType == 10 || args.eventType == 11)
                {
                    // These event types carry only the window ID.
                    pack.Item2.WriteByte(args.eventType);
                    pack.Item2.WriteByte(0);
                    pack.Item2.WriteUShort(args.winID);
                }
                else if (args.eventType == 4)
                {
                    pack.Item2.WriteByte(args.eventType);
                    pack.Item2.WriteByte(0);
                    pack.Item2.WriteUTF8String(args.json);
                }
                else if (args.eventType == 5)
                {
                    // Type 5 reads four entries of eventData: a short, a boolean and two strings,
                    // written after the window and style IDs.
                    pack.Item2.WriteByte(args.eventType);
                    pack.Item2.WriteByte(0);
                    pack.Item2.WriteUShort(args.winID);
                    pack.Item2.WriteUShort(args.styleID);
                    pack.Item2.WriteShort(Convert.ToInt16(args.eventData[0]));
                    pack.Item2.WriteBoolean(args.eventData[1]);
                    pack.Item2.WriteUTF8String(args.eventData[2]);
                    pack.Item2.WriteUTF8String(args.eventData[3]);
                }
                else if (args.eventType == 6 || args.eventType == 7)
                {
                    // Types 6 and 7 carry only the type byte, with no mode byte.
                    pack.Item2.WriteByte(args.eventType);
                }
            }
            else
            {
                outgoingPacksPool.Enqueue(pack);
                return;
            }

            // Snapshots the receivers registered for this artifact, since feedBack can grow while
            // the event is being sent.
            var receivers = feedBack.Where(value => value.Key == l_ArtifactId).ToList();
            for (int i = 0; i < receivers.Count; i++)
            {
                // Every receiver except the last takes a fresh container, copies the data into it,
                // queues the current one and continues with the copy. The last receiver gets the
                // container in hand. Example: three receivers use three containers, two of them
                // copies.
                if (i + 1 < receivers.Count)
                {
                    //Создаём копию
                    (IServerTransport, PackDataContainer, ushort) pack_copy;

                    while (!outgoingPacksPool.TryDequeue(out pack_copy))
                    {
                        Task.Delay(1).GetAwaiter().GetResult();
                    }

                    //Копируем
                    pack.Item2.CopyTo(pack_copy.Item2);

                    //Передаём
                    pack.Item1 = receivers[i].Value;
                    // 13 is the KG_ArtifactEvent entry in Commands.
                    pack.Item3 = 13;

                    outgoingPacksQueue.Enqueue(pack);

                    //Используем полученную копию для дальнейшей отправки
                    pack = pack_copy;
                }
                else
                {
                    //Для последнего клиента отдаём ссылку на последний пакет и не заботимся о копии
                    pack.Item1 = receivers[i].Value;
                    pack.Item3 = 13;
                    outgoingPacksQueue.Enqueue(pack);
                }
            }

            // Blocks the raising thread until the sender has drained the whole queue, including
            // packs queued by others, polling every 5 ms.
            while (outgoingPacksQueue.Count != 0)
            {
                Task.Delay(5).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Nested arrays are detected from the first element only. They write the code 65520 and
        /// the outer length, then recurse into each element. Leaf arrays write a type code, a uint
        /// length and the elements, and unsupported element types write nothing. Example: Int32
        /// data {{1,2},{3}} gives 65520, 2, then 65283, 2, 1, 2, then 65283, 1, 3.
        /// </summary>
        private void WriteArray(PackDataContainer pack, Type objectType, object[] array)
        {
            if (array.Length > 0 && array[0].GetType().IsArray)
            {
                pack.WriteUShort(65520);
                pack.WriteUInt(Convert.ToUInt32(array.Length));
                for (var i = 0; i < array.Length; i++)
                {
                    WriteArray(pack, objectType, array[i] as object[]);
                }
                return;
            }

            switch (Type.GetTypeCode(objectType))
            {
                case TypeCode.Int32:
                    {
                        pack.WriteUShort(65283);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        if (array.Length == 0)
                        {
                            break;
                        }
                        // Cast<int> unboxes each element and throws InvalidCastException for any
                        // other boxed type. Unlike the Convert-based cases, this needs genuine
                        // ints. The exception is caught by the event handler's catch.
                        pack.WriteArray(array.Cast<int>().ToArray());
                        break;
                    }
                case TypeCode.UInt32:
                    {
                        pack.WriteUShort(65284);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        for (var i = 0; i < array.Length; i++)
                        {
                            pack.WriteUInt(Convert.ToUInt32(array[i]));
                        }
                        break;
                    }
                case TypeCode.Byte:
                    {
                        pack.WriteUShort(65280);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        for (var i = 0; i < array.Length; i++)
                        {
                            pack.WriteByte(Convert.ToByte(array[i]));
                        }
                        break;
                    }
                case TypeCode.Double:
                    {
                        pack.WriteUShort(65296);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        if (array.Length == 0)
                        {
                            break;
                        }
                        // Cast<double> likewise needs boxed doubles, not other numeric types.
                        pack.WriteArray(array.Cast<double>().ToArray());
                        break;
                    }
                case TypeCode.Boolean:
                    {
                        pack.WriteUShort(65312);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        for (var i = 0; i < array.Length; i++)
                        {
                            pack.WriteBoolean(Convert.ToBoolean(array[i]));
                        }
                        break;
                    }
                case TypeCode.String:
                    {
                        pack.WriteUShort(65408);
                        pack.WriteUInt(Convert.ToUInt32(array.Length));
                        for (var i = 0; i < array.Length; i++)
                        {
                            pack.WriteUTF8String(array[i] as string);
                        }

                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes two bytes: a type code and a prefix that is 0 for scalars and 255 for arrays.
        /// Array names recurse with "[]" removed and prefix 255, so "Int32[]" becomes "int32" and
        /// writes 3, 255. All small integer types share code 3, which ReadParameter narrows back
        /// using the parameter's reflected type.
        /// </summary>
        private void WriteParameterType(PackDataContainer _container, string _parameterType, byte prefix = 0)
        {
            Log.Trace("WriteParameterType Started", _container, _parameterType);

            switch (_parameterType.ToLower())
            {
                case "int32":
                case "int16":
                case "uint16":
                case "uint32":
                case "byte":
                    Log.Debug("Parameter type is Int32");
                    _container.WriteByte(3);
                    _container.WriteByte(prefix);
                    break;
                case "double":
                    Log.Debug("Parameter type is Double");
                    _container.WriteByte(16);
                    _container.WriteByte(prefix);
                    break;
                case "string":
                    Log.Debug("Parameter type is String");
                    _container.WriteByte(128);
                    _container.WriteByte(prefix);
                    break;
                case "boolean":
                    Log.Debug("Parameter type is Boolean");
                    _container.WriteByte(32);
                    _container.WriteByte(prefix);
                    break;
                case "physicalvalue":
                    Log.Debug("Parameter type is PhysicalValue");
                    _container.WriteByte(20);
                    _container.WriteByte(prefix);
                    break;
                case "int[]":
                case "int32[]":
                case "bool[]":
                case "boolean[]":
                case "double[]":
                case "string[]":
                case "physicalvalue[]":
                    Log.Debug("Parameter type is Array");
                    WriteParameterType(_container, _parameterType.ToLower().Replace("[]", ""), 255);
                    break;
            }
        }

        /// <summary>
        /// With isArray 0 it reads one value by type code. With 255 it reads a uint length and an
        /// element type byte, then decodes each element by recursing as a scalar, or as an array
        /// for code 240. Nullable parameter types are unwrapped first, so int? reads like int.
        /// </summary>
        private object ReadParameter(PackDataContainer _container, byte _parameterType, byte isArray, Type paramReflectedType)
        {
            Log.Trace("ReadParameter Started", _container, _parameterType);
            paramReflectedType = Nullable.GetUnderlyingType(paramReflectedType) ?? paramReflectedType;
            switch(isArray)
            {
                case 0:
                    switch (_parameterType)
                    {
                        case 3:
                            Log.Debug("Parameter type is Int32");
                            // Code 3 always reads a uint, then narrows it to the reflected type in
                            // an unchecked cast. For example, 300 sent for a byte parameter
                            // becomes 44, and 4294967295 sent for an Int32 becomes -1.
                            uint int32t = _container.ReadUInt();
                            if (paramReflectedType.IsEnum)
                                return Enum.ToObject(paramReflectedType, (int)int32t);
                            switch(paramReflectedType.Name.ToLower())
                            {
                                case "int32":
                                    return (int)int32t;
                                case "uint32":
                                    return (uint)int32t;
                                case "int16":
                                    return (Int16)int32t;
                                case "uint16":
                                    return (UInt16)int32t;
                                case "byte":
                                    return (byte)int32t;
                                default:
                                    throw new NotSupportedException(paramReflectedType.Name);
                            }
                        case 16:
                            Log.Debug("Parameter type is Double");
                            return (double)_container.ReadDouble();
                        case 128:
                            Log.Debug("Parameter type is String");
                            return (string)_container.ReadUTF8String();
                        case 32:
                            Log.Debug("Parameter type is Boolean");
                            return Convert.ToBoolean(_container.ReadByte());
                        case 20:
                            Log.Debug("Parameter type is PhysicalValue");
                            //Not Working
                            return 0;
                        default:
                            Log.Debug("Parameter type is not detected");
                            return 0;
                    }

                case 255:
                    Log.Debug("Parameter type is Array");
                    uint length = _container.ReadUInt();
                    // Rejects lengths larger than the container's total byte count before
                    // allocating, and throws InvalidDataException, which ProcessKG catches.
                    if (length > _container.Bytes.Length)
                    {
                        throw new InvalidDataException($"Array length {length} exceeds pack size");
                    }
                    byte typeOfArray = _container.ReadByte();
                    switch (typeOfArray)
                    {
                        case 3:
                            Log.Debug("Parameter type is Array of Int32");
                            var intArray = new int[length];
                            for (int i = 0; i < length; i++)
                            {
                                // Each element goes through case 3 with typeof(int), so every
                                // element is read as a uint and cast to int.
                                intArray[i] = (int)ReadParameter(_container, typeOfArray, 0, typeof(int));
                            }
                            return intArray;
                        case 16:
                            Log.Debug("Parameter type is Array of Double");
                            var doubleArray = new double[length];
                            for (int i = 0; i < length; i++)
                            {
                                doubleArray[i] = Convert.ToDouble(ReadParameter(_container, typeOfArray, 0, typeof(double)));
                            }
                            return doubleArray;
                        case 128:
                            Log.Debug("Parameter type is Array of String");
                            var stringArray = new string[length];
                            for (int i = 0; i < length; i++)
                            {
                                stringArray[i] = Convert.ToString(ReadParameter(_container, typeOfArray, 0, typeof(string)));
                            }
                            return stringArray;
                        case 32:
                            Log.Debug("Parameter type is Array of Boolean");
                            var boolArray = new bool[length];
                            for (int i = 0; i < length; i++)
                            {
                                boolArray[i] = Convert.ToBoolean(ReadParameter(_container, typeOfArray, 0, typeof(bool)));
                            }
                            return boolArray;
                        case 20:
                            Log.Debug("Parameter type is Array of PhysicalValue");
                            //Not Working
                            break;
                        case 240:
                            Log.Debug("Parameter type is Array of Array");
                            // Each element is itself decoded as an array, so its own length and
                            // element type byte follow in the stream.
                            var array = new Array[length];
                            for (int i = 0; i < length; i++)
                            {
                                array[i] = ReadParameter(_container, typeOfArray, 255, typeof(Array)) as Array;
                            }
                            return array;
                        default:
                            Log.Debug("Parameter type is not detected");
                            return 0;
                    }
                    break;
                default:
                    Log.Debug("Parameter type is not detected");
                    return 0;
            }

            return 0;
        }

        /// <summary>
        /// Because the method is async void, m_PackTask's action returns at the first awaited
        /// delay, and the loop continues on thread-pool continuations. m_PackTask does not track
        /// it. The loop ends only when m_ServerSource is cancelled.
        /// </summary>
        private async void PackProcessingTask()
        {
            Log.Trace("PackProcessingTask Started");
            while (!m_ServerSource.Token.IsCancellationRequested)
            {
                if (m_PacksQueue.Count > 0)
                {
                    if (m_PacksQueue.TryDequeue(out var deque))
                    {
                        (IServerTransport, PackEventArgs) deq = deque;
                        // commandName stays null for unknown pack types; PackProcessor still
                        // answers those with an error.
                        Commands.TryGetValue((uint)deq.Item2.Pack.PackType, out string commandName);
                        Log.Debug("Transport id " + deq.Item1.ID.ToString() + " receieved pack " + deq.Item2.Pack.PackNumber.ToString() + " " + commandName);
                        try
                        {
                            // Exceptions are logged and swallowed so one failing pack does not
                            // stop the loop.
                            PackProcessor(deq.Item1, deq.Item2);
                        }
                        catch (Exception e)
                        {
                            Log.Error(e, "Pack {0} processing failed", deq.Item2.Pack.PackNumber);
                        }
                        if (commandName != null)
                        {
                            Log.Debug("Transport id " + deq.Item1.ID.ToString() + " processed pack " + deq.Item2.Pack.PackNumber.ToString() + " with result " + commandName);
                        }
                        else
                        {
                            Log.Debug("Transport id " + deq.Item1.ID.ToString() + " received result " + commandName);
                        }
                    }
                    else
                    {
                        await Task.Delay(10);
                    }
                }
                else
                {
                    await Task.Delay(10);
                }
            }
        }
    }
}
