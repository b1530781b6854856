/*
 * Bridges a system menu to a GUI by raising OnArtifactEvent with event-argument objects that carry
 * a window id, an event-type byte and either JSON, an object array or a keyed collection. The
 * constructor builds a SystemMenu over the manager, this builder and a UniqueArranger. BuildMenu
 * and Open then drive that menu and push its JSON or its page id out. UserInput goes the other way
 * and writes a value into the widget with a matching ID. Reading Content blocks until the GUIReady
 * event is signaled elsewhere.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using DALVIRA.SoftwareManager.PhaseManager.SystemMenu;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    public class SystemMenuBuilder : Artifact, IHeavyDataArtifact
    {
        private delegate void SubWindowHandler();
        public bool Enable;

        private readonly SystemMenu.SystemMenu systemMenu;


        public override event EventHandler OnArtifactEvent;
        public event EventHandler? OnUserInput;

        private string privateContent;
        private long controlClose;

        private IUniqueSource uniqueSource;

        public override string Type => "gui";

        public override string ID => "system";

        public override string Parameter => "";
        protected Logger Log { get; }

        private event SubWindowHandler? OnWindowActivation;

        /// <summary>
        /// Setting stores the value in Enable before raising OnWindowActivation, so handlers
        /// already see the new state.
        /// </summary>
        public bool Activation
        {
            get { return Enable; }
            set
            {
                Enable = value;
                OnWindowActivation?.Invoke();
            }
        }

        public SystemMenuBuilder(PhaseManager manager) : base(manager)
        {
            privateContent = "";
            uniqueSource = new UniqueArranger();
            Log = NLog.LogManager.GetCurrentClassLogger();
            // Created last because it receives this instance and uniqueSource, both of which are
            // set just above.
            systemMenu = new SystemMenu.SystemMenu(manager, this, uniqueSource);
        }

        public void Open()
        {
            // This call resolves to the (byte, ushort) overload, so the event carries no data. The
            // menu is rebuilt only after it is sent.
            OutputToGUIForm(9, (ushort)systemMenu.SystemPageId);
            systemMenu.Rebuild();
        }

        public event EventHandler? ArtefactReset;

        public void OutputToGUIForm(byte eventtype, string json = "", ushort winID = 2)
        {
            OnArtifactEvent?.Invoke(this, new JSONEventArgs() { ID = "main", winID = winID, eventType = eventtype, json = json });
        }

        public void OutputToGUI(byte eventtype, ushort guiID, object[] data)
        {
            OnArtifactEvent?.Invoke(this, new DataEventArgs { ID = "main", winID = guiID, eventType = eventtype, eventData = data });
        }

        public void OutputToGUIForm(byte eventtype, ushort winID)
        {
            OnArtifactEvent?.Invoke(this, new DataEventArgs { ID = "main", winID = winID, eventType = eventtype, eventData = null });
        }
        [SWManagerMethod]
        public void UserInput(int id, string value)
        {
            // An id with no matching widget leaves i null, and the next line then does nothing.
            WrappedUiElement? i = systemMenu.Widgets.Find(widget => widget.ID == id);
            i?.HWProperty.SetValue(i.HWProperty, value);
        }
        private Mutex guiMutex = new Mutex();
        ManualResetEvent gui_ready = new ManualResetEvent(false);
        ManualResetEvent guiRequested = new ManualResetEvent(false);
        bool ShMEnabled = true;
        public void OutputToGUI(string id, byte eventtype, IDictionary<(uint, uint), ICollection<object[]>>? data, bool throughSharedMemory)
        {
            // The mutex makes concurrent calls raise these events one at a time.
            guiMutex.WaitOne();
            // Shared memory is requested only when both ShMEnabled and the caller's flag are true.
            OnArtifactEvent?.Invoke(this, new GUIEventArgs() { ID = id, eventData = data, eventType = eventtype, throughSharedMemory = ShMEnabled & throughSharedMemory});
            guiMutex.ReleaseMutex();

        }
        public void OutputToGUI(byte eventtype, ushort winID)
        {
            OnArtifactEvent?.Invoke(this, new DataEventArgs { ID = "main", winID = winID, eventType = eventtype, eventData = null });
        }

        public void BuildMenu()
        {
            // Build runs first so that Json holds the freshly built menu before it is sent with
            // event type 8.
            systemMenu.Build();
            OutputToGUIForm(8,systemMenu.Json, (ushort)systemMenu.SystemPageId);
        }


        public class CommonGuiEventArgs : EventArgs
        {
            public string ID { get; set; }
            public byte eventType { get; set; }
            public bool IsMMF { get; set; }
        }

        public class DataEventArgs : CommonGuiEventArgs
        {
            public ushort winID { get; set; }
            public ICollection<object?>? eventData { get; set; }
        }

        public class GUIEventArgs : CommonGuiEventArgs
        {
            public bool throughSharedMemory { get; set; }
            public IDictionary<(uint, uint), ICollection<object[]>>? eventData { get; set; }
        }

        public class JSONEventArgs : CommonGuiEventArgs
        {
            public ushort winID { get; set; }
            public string json { get; set; }
        }

        /// <summary>
        /// The getter blocks with no timeout until gui_ready is signaled. It then starts a task
        /// that signals guiRequested after 5000 ms, and returns the stored text without waiting for
        /// that task.
        /// </summary>
        public string Content { [SWManagerMethod] get { gui_ready.WaitOne(); Task.Factory.StartNew(() => { Task.Delay(5000).Wait(); guiRequested.Set(); }); return privateContent; } set => privateContent = value; }

        /// <summary>
        /// These settings are fixed: each getter returns a constant and each setter discards its
        /// value. The value 10485760 equals 10 × 1024 × 1024.
        /// </summary>
        public int SyncronizationTimeout { get => 10; set { } }
        public bool DataFlowEnabled { get; set; }
        public int ShMemorySize { get => 10485760; set { } }
        public int ShBlockCount { get => 100; set { } }

        public ManualResetEvent GUIReady { get { return gui_ready; } }
    }
}
