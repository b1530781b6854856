/*
 * Hosts plug-in managers found as DLLs beside the executing assembly. Build puts its own artifacts
 * in the shared cache, checks a Streebog hash over every DLL in that directory unless told to
 * skip, creates each exported IManager type found in the other DLLs, and then waits for all of
 * them to settle. Managers raise events that this class handles. An artifact request is answered
 * from ArtifactsTree when possible; otherwise it is sent to all managers, and the first matching
 * answer is cached. Request handlers await LoadTask first, so they never query a half-filled
 * manager list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using MELTABEX.HashLib;
using DALVIRA.Abstraction;
using System.Reflection;
using System.Globalization;
using NLog;
using Microsoft.Extensions.Configuration;
using System.Runtime.CompilerServices;

namespace Ark
{
    /// <summary>
    /// Serves its own artifacts through RequestArtifact like a manager. Its IManager state always
    /// reads Ready, while the public State follows the error reports of the loaded managers.
    /// </summary>
    class Ark : IManager
    {
        /// <summary>
        /// Set by Build to the loading task. ManagerRequest and ManagerMultiRequest await it so
        /// that lookups wait until every manager has been added to Managers.
        /// </summary>
        private Task LoadTask;
        /// <summary>
        /// Assigned only after loading finishes, so ArkSailed is meant to be awaited after Build
        /// has returned.
        /// </summary>
        private Task<bool> sailedTask;
        public ConcurrentBag<IManager> Managers { get; }
        /// <summary>
        /// Keys have the form "type/id", for example "ark/exit_token". Each value pairs the
        /// artifact with the manager that produced it, and that manager's MethodMark later decides
        /// which of the artifact's methods are exposed.
        /// </summary>
        public ConcurrentDictionary<string, (IArtifact, IManager)> ArtifactsTree { get; }
        public ArkState State { get; private set; }

        public ExitToken ExitToken { get; }
        public SailedEvent SailedEvent { get; }

        public string ID => "ark";

        public Type MethodMark => typeof(ArcMethodAttribute);

        private Logger Log { get; }

        ManagerState IManager.State => ManagerState.Ready;
        public delegate Task<object> ManagerRequestEvent(object sender, EventArgs args);

        /// <summary>
        /// Bundles one request so it can be passed as the state object to each manager's StartNew
        /// call.
        /// </summary>
        struct StateStruct {
            public string Type; 
            public string ID; 
            public string Parameter;
        }

        public Ark()
        {
            Log = LogManager.GetCurrentClassLogger();
            Managers = new ConcurrentBag<IManager>();
            ArtifactsTree = new ConcurrentDictionary<string, (IArtifact, IManager)>();
            ExitToken = new ExitToken();
            SailedEvent = new SailedEvent();
            Log.Trace("Сtor complete");
        }

        public event ManagerEvent OnManagerStateChanged;

        public event DALVIRA.Abstraction.ManagerRequestEvent OnAsyncManagerRequestArtifact;

        public event RequestArtifactMethods OnRequestArtifactMethods;

        public async Task Build(bool skipIntegrityCheck)
        {
            // Registered before loading so that any manager request for these two artifacts is
            // served from the cache.
            ArtifactsTree["ark/exit_token"] = (ExitToken, this);
            ArtifactsTree["ark/sailed_event"] = (SailedEvent, this);

            LoadTask = LoadManagers(skipIntegrityCheck);
            await LoadTask;

            //LoadTask-ом оборачивается т.к. он нам нужен для выполнения последующих команд 
            sailedTask = PrivateArkSailed();
        }

        /// <summary>
        /// Проверка успешности ArkBuild.
        /// </summary>
        public async Task<bool> ArkSailed()
        {
            return await sailedTask;
        }

        /// <summary>
        /// Проверка на отсутствие ошибок.
        /// </summary>
        private async Task<bool> PrivateArkSailed()
        {      
           // Each manager is polled every 100 ms until it is ready or in error, and only then is
           // the error check made.
           await Task.WhenAll(Managers.Select(async (manager) => 
            { 
                // A manager that never reaches Ready or error keeps this loop, and therefore
                // ArkSailed, waiting indefinitely.
                while(manager.State != ManagerState.Ready && manager.State != ManagerState.error) {//ожидание инициализации всех менеджеров.
                    await Task.Delay(100);
                }
                return;
            }));

          // With no managers loaded, the wait finishes at once, this check finds nothing, and the
          // ark still sails.
          if(Managers.FirstOrDefault((manager) => { return manager.State == ManagerState.error; }) == null){//Если не встречались менеджеры с ошибками в работе.
                SailedEvent.Sail();//отправить управляющий токен "Корабль отплыл"
                return true;
            }
            return false;
        }

        //Асинхронная загрузка IManager-ов из .dll файлов
        private async Task LoadManagers(bool skipIntegrityCheck)
        {
            // The JSON file and its SwInfo section are both required; if either is missing, this
            // throws and Build aborts before any DLL is read.
            IConfigurationBuilder builder = new ConfigurationBuilder().AddJsonFile("sw_info.json");
            IConfiguration config = builder.Build();
            var section = config.GetRequiredSection("SwInfo");

            SwInfo info = section.Get<SwInfo>();
            // Cached under "info/system" so managers can request it. RequestArtifact below does
            // not return it, so it is reachable only through this cache entry.
            ArtifactsTree["info/system"] = (info, this);

            string _Path = Assembly.GetExecutingAssembly().Location;
            const string HashFile = ".correctness";
            // Cuts the file name off the assembly path, so ".../bin/Ark.dll" becomes ".../bin",
            // the folder scanned for plug-ins and for the hash file.
            _Path = _Path.Remove(_Path.LastIndexOf(Path.DirectorySeparatorChar));
            List<string> l_Managers = new List<string>(Directory.GetFiles(_Path, "*.dll"));
            // Sorting fixes the order in which files are concatenated, and therefore the hash,
            // regardless of how the directory listing is ordered.
            l_Managers.Sort(StringComparer.OrdinalIgnoreCase);

            Log.Info("Наименование программного обеспечения: " + info.SwShortName);
            Log.Info("Идентификационное наименование программного обеспечения: " + info.SwFullName);
            Log.Info("Номер версии (идентификационный номер) программного обеспечения: " + info.SwVersion);
            
            Log.Info("Проверка целостности ПО...");
            Log.Debug("DLLs for integrity check:");
            string hashSource = "";
            foreach(string DllPath in l_Managers){
                Log.Debug(Path.GetFileName(DllPath) + " : " + DllPath);
                // Every DLL is included in the hashed text, even the abstraction library and any
                // that later fail to load. Its bytes are read through text decoding, so the
                // reference value has to be produced over the same decoded, concatenated text.
                hashSource += File.ReadAllText(DllPath);
            }
            
            string HashSum = "";

            if (!skipIntegrityCheck)
            {
                HashSum = HashCalculator.CalculateStreebog(hashSource, HashLenght.bit512);

                // The comparison below is an exact string match, so extra whitespace or a trailing
                // newline in the reference file counts as a mismatch. The resulting exception
                // propagates out of Build.
                string ReferenceHashSum = File.ReadAllText(Path.Join(_Path, HashFile));

                Log.Debug("Actual hash:");
                Log.Debug(HashSum);
                Log.Debug("Expected hash:");
                Log.Debug(ReferenceHashSum);

                if (HashSum != ReferenceHashSum)
                {
                    throw new InvalidOperationException("Нарушена целостность ПО. Дальнейшая работа невозможна.");
                }
                Log.Info("Проверка целостности ПО пройдена успешно.");
            }
            else
            {
                Log.Info("Проверка целостности ПО пропущена");
            }

            //write to console
            var consoleFC = Console.ForegroundColor;
            Console.ForegroundColor = ConsoleColor.Green;
            Console.WriteLine("Проверка целостности ПО пройдена успешно.");
            Console.ForegroundColor = consoleFC;

            Log.Info("Цифровой идентификатор программного обеспечения (контрольная сумма исполняемого кода):");
            Log.Info(HashSum);
            Log.Info("Алгоритм вычисления цифрового идентификатора программного обеспечения: Стрибог ГОСТ 34.11-2018");

            // Matches any type whose full interface list, which includes inherited interfaces,
            // contains IManager.
            Func<Type,bool> l_Finder = (Type _Type) => {
                Type[] _ImplementedInterfaces = _Type.GetInterfaces();

                List<Type> _ImplementedInterfacesList = new List<Type>();

                _ImplementedInterfacesList.AddRange(_ImplementedInterfaces);

                return (_ImplementedInterfacesList.FindIndex((Type _Interface) => { 
                    return _Interface == typeof(IManager); 
                    }) != -1);
            };

            // Assemblies are loaded on a pool thread, and the await keeps Build from going on
            // until every file has been processed.
            await new TaskFactory().StartNew(() => {
                Type[] _ManagerTypes;
                IManager l_Manager;

                for (int _N = 0; _N < l_Managers.Count; ++_N)
                {
                    // The shared abstraction library is skipped by a case-insensitive suffix match
                    // that includes the leading separator.
                    if (!l_Managers[_N].EndsWith(Path.DirectorySeparatorChar + "arkabstraction.dll", true, CultureInfo.CurrentCulture))
                    {
                        Assembly _ManagerAssembly;

                        try
                        {
                            // A file that cannot be loaded as an assembly, or whose exported types
                            // cannot be listed, is logged at debug level and skipped without
                            // failing the build.
                            _ManagerAssembly = Assembly.LoadFrom(l_Managers[_N]);
                            _ManagerTypes = _ManagerAssembly.ExportedTypes.ToArray();
                        }
                        catch (Exception _E)
                        {
                            Log.Debug(_E, "{0} load error", l_Managers[_N]);
                            continue;
                        }

                        _ManagerTypes = _ManagerTypes.Where((Type _Type) => {
                            return l_Finder(_Type);
                        }).ToArray();

                        foreach (var _ManagerType in _ManagerTypes)
                        {
                            // CreateInstance with only a type name uses the public parameterless
                            // constructor. The handlers are attached next, so the manager's
                            // artifact, method and state events reach this class.
                            l_Manager = _ManagerAssembly.CreateInstance(_ManagerType.GetTypeInfo().FullName) as IManager;
                            l_Manager.OnAsyncManagerRequestArtifact += ManagerRequest;
                            l_Manager.OnManagerStateChanged += ManagerStateChanged;
                            l_Manager.OnRequestArtifactMethods += ManagerRequestArtifactMethods;
                            if (l_Manager is IMultiRequestManager)
                            {
                                (l_Manager as IMultiRequestManager).OnAsyncManagerMultiRequestArtifact += ManagerMultiRequest;
                            }
                            Managers.Add(l_Manager);
                            Log.Trace("Manager <{0}> found", l_Manager.ID);
                        }
                    }
                }
                Log.Trace("All available managers loaded");
            });

            Log.Trace("Managers loaded");
        }

        /// <summary>
        ///  Метод запроса Артефакта из Ark. Подразумевается, что Ark загрузил в себя все свои Managers.
        /// </summary> 
        private async Task<IArtifact> ManagerRequest(object sender, EventArgs _args)
        {
            // The arguments are read dynamically, so any EventArgs that carries ID, Type and
            // Parameter members is accepted. If one of them is missing, the runtime binder throws
            // here.
            StateStruct argState = new StateStruct() { ID=((dynamic)_args).ID, Type=((dynamic)_args).Type, Parameter=((dynamic)_args).Parameter};
            var cancelSource = new CancellationTokenSource();
            //SEARCH CACHE
            if (!ArtifactsTree.TryGetValue(argState.Type + "/" + argState.ID, out var artifact))//запрос в кэш артифактов 
            {
                // On a cache miss the request first waits for loading, so a manager asking during
                // startup still sees the full manager list.
                await LoadTask;
                return await Task.Run(() => {
                    //Общий лист откликов
                    var taskHarness = Managers.Select(
                        async (manager) =>
                        {
                            // A manager still in its constructor is not asked yet; each manager is
                            // polled every 100 ms until it leaves that state.
                            while (manager.State == ManagerState.Ctor) //ожидание загрузки модуля
                            {
                                await Task.Delay(100);
                            }
                            
                            // The cancellation token only stops calls that have not started yet.
                            // Managers already running RequestArtifact go on to finish even after
                            // another manager has answered.
                            IArtifact answer = await Task.Factory.StartNew(
                                (state) => { 
                                    var state_struct = (StateStruct)state;
                                    return manager.RequestArtifact(state_struct.Type, state_struct.ID, state_struct.Parameter);
                                },
                                argState,
                                cancelSource.Token
                                );//выполнение запроса

                            // Only an answer whose Type and ID match the request is cached; a
                            // mismatch is dropped, so a request for "a/1" answered with "a/2"
                            // yields nothing from that manager. If several managers answer
                            // correctly, the last write to the cache entry wins.
                            if(answer != null){
                                if(answer.ID == argState.ID && answer.Type == argState.Type){
                                    ArtifactsTree[argState.Type+"/"+argState.ID] = (answer, manager);
                                }
                                else{
                                    Log.Warn("Manager {0} returned {1}/{2} instead of {3}/{4}", manager.ID, answer.Type, answer.ID, argState.Type, argState.ID);
                                    answer = null;
                                }
                            }

                            return answer;
                        }
                    ).ToList();

                    
                    // Task.Run unwraps this inner task, so the outer Task.Run and the awaited
                    // result resolve to the IArtifact itself.
                    return Task.Run(async delegate
                    {
                        //Выбор первого успешного ответа
                        IArtifact answer = null;
                        // The first non-null result cancels the source, which ends the loop and
                        // returns that answer. A null result removes its task, and once all tasks
                        // have answered null the method returns null. A manager that throws faults
                        // its task, and reading Result rethrows that error out of the request.
                        while (taskHarness.Count > 0 && !cancelSource.IsCancellationRequested)
                        {
                            var task = await Task.WhenAny(taskHarness);
                            answer = task.Result;
                            if (answer != null)
                            {
                                cancelSource.Cancel();
                            }
                            else
                            {
                                lock (taskHarness)
                                {
                                    taskHarness.Remove(task);
                                }
                            }
                        }
                        return answer;
                    });
                });
            }
            // A cache hit returns the stored artifact without contacting any manager.
            return artifact.Item1;
        }

        /// <summary>
        /// Streams matches in two passes: cached artifacts that fit the wildcard first, then
        /// everything each multi-request manager yields. The same artifact can therefore come back
        /// more than once.
        /// </summary>
        public async IAsyncEnumerable<IArtifact> ManagerMultiRequest(object sender, ManagerRequestEventArgs args){
            await LoadTask;
            foreach(var artifactWithManager in ArtifactsTree){
                var artifactHarness = artifactWithManager.Key.Split('/');
                // Key "ark/exit_token" splits into ["ark", "exit_token"]. It matches Type "*" with
                // ID "exit_token", ID "*" with Type "ark", or both "*". A request with no "*" in
                // either field gets nothing from the cache pass.
                if((args.Type == "*" && args.ID == artifactHarness[1])
                || (args.ID == "*" && args.Type == artifactHarness[0])
                || (args.Type == "*" && args.ID == "*")){
                    yield return artifactWithManager.Value.Item1;
                }
            }

            foreach(var manager in Managers){
                if(manager is IMultiRequestManager){
                    await foreach (var artifact in (manager as IMultiRequestManager)
                        .MultiRequestArtifact(
                            args.Type,
                            args.ID, 
                            args.Parameter
                            ))
                    {
                        yield return artifact;
                    }
                }
            }
        }

        private MethodInfo[] ManagerRequestArtifactMethods(object sender, ArtifactMethodsEventArgs args)
        {
            // Methods are exposed only for artifacts already in the cache, because the owning
            // manager there supplies the marker type. An unknown artifact gets an empty array, not
            // null.
            if(!ArtifactsTree.TryGetValue(args.Artifact.Type + "/"+ args.Artifact.ID, out var value)){
                Log.Warn("Try to get methods from unexistent artifact {0}/{1}", args.Artifact.Type, args.Artifact.ID);
                return new List<MethodInfo>().ToArray();
            }
            List<MethodInfo> retVal = new List<MethodInfo>();
            foreach (MethodInfo item in args.Artifact.GetType().GetMethods())
            {
                var atributes = item.GetCustomAttributes();
                foreach (var item2 in atributes)
                {
                    // The attribute's exact runtime type must equal the owner's MethodMark, so an
                    // attribute derived from the marker does not count. For artifacts owned by
                    // this class, the marker is ArcMethodAttribute.
                    if (item2.GetType() == value.Item2.MethodMark)
                    {
                        retVal.Add(item);
                        break;
                    }
                }
            }
            return retVal.ToArray();
        }

        // Реагирует на события, в которых оказался IManager в том случае, 
        // если менеджер в состоянии ошибки, то и Ark переходит в состояние ошибки.
        private void ManagerStateChanged(object sender, EventArgs args)
        {
            // Error is sticky: once set, later events cannot restore Ready. Any non-error event
            // from any manager sets Ready, even while other managers are still starting.
            if ((args as ManagerEventArgs).State == ManagerState.error)
            {
                State = ArkState.Error;
            }
            lock (Managers)
            {
            }
            if (State != ArkState.Error)
            {
                State = ArkState.Ready;
            }
        }

        /// <summary>
        /// Answers only the two "ark" artifacts, by exact type and ID; every other pair, including
        /// "info/system", returns null.
        /// </summary>
        public IArtifact RequestArtifact(string type, string id, string param)
        {
            switch (type)
            {
                case "ark":
                    switch (id)
                    {
                        case "exit_token":
                            return ExitToken;
                        case "sailed_event":
                            return SailedEvent;
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }
    }
}
