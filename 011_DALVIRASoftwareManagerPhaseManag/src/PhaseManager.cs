using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using NLog;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Owns the instrument's screens: the main screen (gui/main), the system menu (gui/system),
    /// the front panel (front_panel/direction) and the operator messages (main/message_service).
    /// It creates the device it shows and builds the main screen from the active configuration.
    /// </summary>
    public class PhaseManager : IManager
    {
        private ManagerState state;
        private readonly List<IArtifact> artifacts = new List<IArtifact>();
        private readonly IUniqueSource uniqueSource = new UniqueArranger();
        private readonly GUIBuilder gUIBuilder;
        private readonly SystemMenuBuilder systemMenuBuilder;
        private readonly Messages messages;
        private readonly Configurations configurations;
        private bool configurationsOpen;
        private string message;

        internal long menuID, buttonConfigID, buttonSystemMenuID, buttonCancelConfigID, buttonAcceptConfigID, comboBoxConfigID;
        internal string newConfigID;

        private Logger Log { get; } = LogManager.GetCurrentClassLogger();

        public string ID => "PhaseManager";
        public Type MethodMark => typeof(SWManagerMethodAttribute);

        public ManagerState State
        {
            get => state;
            private set
            {
                state = value;
                OnManagerStateChanged?.Invoke(this, new ManagerEventArgs { State = value });
            }
        }

        public event ManagerEvent OnManagerStateChanged;
        public event ManagerRequestEvent OnAsyncManagerRequestArtifact;
        public event RequestArtifactMethods OnRequestArtifactMethods;

        internal List<ICrateDevice> Devices { get; } = new List<ICrateDevice>();
        internal ICrateConfiguration ActiveConfiguration { get; set; }

        public PhaseManager()
        {
            State = ManagerState.Initializing;
            buttonSystemMenuID = uniqueSource.UniqueID;

            var device = new CrateDevice();
            device.SetUniqueSpource(uniqueSource);
            device.Init();
            Devices.Add(device);
            ActiveConfiguration = device.CurrentConfiguration;

            // Messages asks for gui/main in its constructor, so the GUI builder comes first.
            gUIBuilder = new GUIBuilder(this);
            artifacts.Add(gUIBuilder);
            systemMenuBuilder = new SystemMenuBuilder(this);
            artifacts.Add(systemMenuBuilder);
            artifacts.Add(new FrontPanel(this));
            messages = new Messages(this);
            artifacts.Add(messages);
            configurations = new Configurations(uniqueSource);

            // A setting the device confirms is shown on its control, while its configuration is active.
            foreach (var ui in device.AvailableConfigurations.SelectMany(conf => conf.UI.UIs))
                ui.HWProperty.OnHardwarePropetyUpdate += (sender, e) => ShowValue(ui);

            BuildUI();
            ActiveConfiguration.Activate();
            State = ManagerState.Ready;
        }

        /// <summary>
        /// Builds the main screen of the active configuration and hands it to the GUI builder.
        /// </summary>
        public void BuildUI()
        {
            string json = "";
            new JSONSerialization(uniqueSource).PrepareUIElemets(ActiveConfiguration.UI, ref json, ref buttonConfigID, ref buttonSystemMenuID, ref menuID);
            gUIBuilder.Content = json;
            gUIBuilder.GUIReady.Set();
            Log.Info("Главный экран построен для конфигурации {0}", ActiveConfiguration.ID);
        }

        private void ShowValue(IUIProperty ui)
        {
            if (!ActiveConfiguration.UI.UIs.Contains(ui))
                return;
            var data = new Dictionary<(uint, uint), ICollection<object[]>>();
            data[(ui.ID, (uint)ui.UIType)] = new List<object[]> { new object[] { (int)PropertyTypesEnum.Text, typeof(string), ui.HWProperty.Value.Value.ToString() } };
            gUIBuilder.OutputToGUI("main", (byte)InfoType.Request, data);
        }

        /// <summary>
        /// The config button opens the configuration chooser.
        /// </summary>
        internal bool ConfigButton
        {
            set
            {
                configurations.OpenFormConfigurations(this, gUIBuilder, ref buttonAcceptConfigID, ref buttonCancelConfigID, ref comboBoxConfigID);
                configurationsOpen = true;
            }
        }

        /// <summary>
        /// The system menu button builds the system page and opens it.
        /// </summary>
        internal bool SystemButton
        {
            set
            {
                systemMenuBuilder.BuildMenu();
                systemMenuBuilder.Open();
            }
        }

        /// <summary>
        /// The operator message: null opens the message history, "&gt;close&lt;" closes the open
        /// window (message or configuration chooser).
        /// </summary>
        internal string Message
        {
            get => message;
            set
            {
                if (value == ">close<")
                {
                    messages.ReleaseMessage();
                    if (configurationsOpen)
                        gUIBuilder.OutputToGUIForm((byte)UIOperation.CloseForm, 250);
                    configurationsOpen = false;
                    return;
                }
                message = value;
                messages.OpenFormMessages(value, MessageType.async);
            }
        }

        public IArtifact RequestArtifact(string type, string id, string param)
        {
            return artifacts.Find(artifact => string.Compare(artifact.Type, type, true) == 0 && string.Compare(artifact.ID, id, true) == 0);
        }

        /// <summary>
        /// Asks Ark for another manager's artifact; null when Ark is not listening.
        /// </summary>
        public async Task<IArtifact> GetArkArtifact(string type, string id, string param = "")
        {
            var request = OnAsyncManagerRequestArtifact?.Invoke(this, new ManagerRequestEventArgs { Type = type, ID = id, Parameter = param });
            return request == null ? null : await request;
        }

        public MethodInfo[] ArtifactMethodsRequest(object sender, ArtifactMethodsEventArgs args)
        {
            return OnRequestArtifactMethods?.Invoke(this, args);
        }
    }
}
