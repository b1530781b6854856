/*
 * Bridges the phase manager and a GUI front end: it keeps the GUI's JSON layout, sends output to
 * the form by raising OnArtifactEvent with one of three argument types, and routes user input back
 * to properties, views, footer buttons, configuration dialogs and tabs. Reading Content is the
 * handshake: it blocks until GUIReady is signalled, then arms a five-second timer that sets the
 * "GUI requested" flag. OutputToGUI only sends once that flag is set, so data pushed before the
 * first Content read plus five seconds is dropped. Switching configuration turns shared-memory
 * delivery off until the new configuration is active.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using Newtonsoft.Json;
using NLog;
using System.Runtime.InteropServices;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// GUI artifact registered in the manager under type "gui" and ID "main"; the flag properties
    /// in the GUIBuilder region report fixed shared-memory settings and reject writes.
    /// </summary>
    public class GUIBuilder : Artifact, IHeavyDataArtifact, IExtendedArtifact
    {
        /// <summary>
        /// Starts as an empty string in the constructor, so Content returns "" until a layout is
        /// assigned.
        /// </summary>
        private string privateContent;
        [DllImport("user32.dll")]
        static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
        public override string Type => "gui";
        public override string ID => "main";
        public override string Parameter => "";
        public override event EventHandler OnArtifactEvent;

        protected Logger Log { get; }

        /// <summary>
        /// Cleared only while a configuration switch is in progress; OutputToGUI ANDs it with the
        /// caller's flag, so shared memory is never requested during the switch.
        /// </summary>
        private bool ShMEnabled = true;
        /// <summary>
        /// Only ever waited on in this class; it is handed out through GUIReady, and Content reads
        /// wait for that event to be signalled.
        /// </summary>
        ManualResetEvent gui_ready = new ManualResetEvent(false);
        /// <summary>
        /// Set by the delayed task started in Content and never reset here, so once the first
        /// request has passed its delay IsGuiRequested stays true.
        /// </summary>
        ManualResetEvent guiRequested = new ManualResetEvent(false);
        /// <summary>
        /// Serialises OutputToGUI so two threads never raise GUI events at the same time.
        /// </summary>
        Mutex guiMutex = new Mutex();
        public event EventHandler OnUserInput;
        public event EventHandler ArtefactReset;

        public GUIBuilder(PhaseManager manager) : base(manager)
        {
            privateContent = "";
            Log = LogManager.GetCurrentClassLogger();
        }
        /// <summary>
        /// Called from form or other enviroment to initialize main structure
        /// </summary>
        [SWManagerMethod]
        public void initGUI()
        {
            // Reading Content here blocks until GUIReady is signalled, then sends the layout as
            // JSON event type 4 to window 2.
            OutputToGUIForm(4, Content, 2);
        }
        /// <summary>
        /// Calls for form..
        /// </summary>
        public ManualResetEvent GUIReady => gui_ready;
        
        public string Content
        {
            [SWManagerMethod]
            get
            {
                // Blocks the caller indefinitely; if the event has already been signalled and not
                // reset, this returns at once.
                gui_ready.WaitOne();
                Task.Factory.StartNew(() =>
                {
                    // The flag is raised five seconds after the read, giving the GUI time to build
                    // its controls before OutputToGUI starts delivering data.
                    Task.Delay(5000).Wait();
                    guiRequested.Set();
                });
                return privateContent;
            }
            set => privateContent = value;
        }
        
        [SWManagerMethod]
        public IPad BuildMenuPad(string name) => null;

        [SWManagerMethod]
        public IPad BuildMenuSectionPad(string name) => null;

        [SWManagerMethod]
        public void PopulateWindow(string jsonContent)
        {
            OnArtifactEvent?.Invoke(this, new JSONEventArgs
            {
                ID = "main",
                winID = 1,
                eventType = 2,
                json = jsonContent
            });
        }

        static void ShowStartMenu()
        {
            // Per the Win32 keybd_event contract, dwFlags 0 presses a key and 0x2 releases it: two
            // keys are pressed together here, then released in the same order below.
            keybd_event((byte)0x11, 0, 0, UIntPtr.Zero);
            keybd_event((byte)0x1B, 0, 0, UIntPtr.Zero);
            keybd_event((byte)0x11, 0, 0x2, UIntPtr.Zero);
            keybd_event((byte)0x1B, 0, 0x2, UIntPtr.Zero);
        }


        /// <summary>
        /// Input is first matched against UI properties by ID; otherwise it is checked as a view
        /// gesture, then against the footer message cell, then by value ("FULL", "NORM", "HELP",
        /// "WIN"), then by the manager's button, combo box and tab IDs, in that order.
        /// </summary>
        [SWManagerMethod]
        public void UserInput(int id, string value)
        {
            // find HWProperty exists
            var found = (manager.ActiveConfiguration.UI.UIs as List<IUIProperty>).Find(ui => ui.ID == id);
            // If it exists, find it's cell and set it's value
            if (found != null) {
                Log.Info($"Пользователь установил значение {found.Caption} на {value} в Property");
                // The raw string is passed unchanged; any conversion to the property's type is
                // left to SetValue.
                found.HWProperty.SetValue(this, value);
            }
            else { // Else search for view with such ID
                // Find view indeed
                var view = manager.ActiveConfiguration.UI.Views.FirstOrDefault(view => view.ID == id);
                if (view != null) {
                    // Parse gesture - type;x;y
                    var arr = value.Split(';');
                    // A gesture must be exactly "type;x;y", e.g. "1;120.5;40"; any other count of
                    // parts is logged and ignored.
                    if (arr.Length != 3) {
                        Log.Error($"Wrong gesture format for View with ID {id}");
                    }
                    else {
                        Log.Info($"Пользователь .");
                        var gt = (GraphicUserInputType)byte.Parse(arr[0]);
                        double x, y;

                        // The current culture is tried first; if that fails, dots are replaced
                        // with commas, so "120.5" still becomes 120.5 under a culture that uses a
                        // comma as decimal separator.
                        if (!Double.TryParse(arr[1], out x)){
                            x = Double.Parse(arr[1].Replace('.', ','));
                        }
                        if (!Double.TryParse(arr[2], out y)) {
                            y = Double.Parse(arr[2].Replace('.', ','));
                        }
                        view.HandleGesture(gt, x, y);
                    }
                }

                // нажатие на ячейку сообщения в подвале сбрасывает сообщение
                var messageCellID = manager.ActiveConfiguration.UI.Footer?.Pads.First(pad => pad.GetType().ToString().Contains("MessageCell")).ID;
                // Clicking the message cell only clears the manager's message; the return skips
                // all the button handling below.
                if (id == messageCellID) {
                    Log.Info("Пользователь нажал на ячейку с сообщением и датой.");
                    manager.Message = null;
                    return;
                }

                // в подвале должна быть ячейка переключения FULL
                manager.ActiveConfiguration.UI.Footer?.Pads.First(pad => pad.GetContent(0).Contains("FULL", StringComparison.InvariantCultureIgnoreCase));

                if (value == "FULL") {
                    Log.Info("Пользователь нажал кнопку FULL.");
                    // FULL and NORM send the same two entries with opposite values: the menu entry
                    // under code 11 gets false or true, and the footer entry under code 0x8500
                    // gets the script name that swaps its image.
                    var menuData = new List<object[]> { new object[] { 24, typeof(bool), false } };
                    var footerData = new List<object[]> { new object[] { 60, typeof(string), "setNormImg()" } };
                    var data = new Dictionary<(uint, uint), ICollection<object[]>>();
                    data[((uint)manager.menuID, 11u)] = menuData;
                    data[(manager.ActiveConfiguration.UI.Footer.ID, 0x8500u)] = footerData;
                    // Sent without shared memory and delivered only if IsGuiRequested is already
                    // true.
                    OutputToGUI("main", 1, data, false);
                }
                else if (value == "NORM") {
                    Log.Info("Пользователь нажал кнопку NORM.");
                    var menuData = new List<object[]> { new object[] { 24, typeof(bool), true } };
                    var footerData = new List<object[]> { new object[] { 60, typeof(string), "setFullImg()" } };
                    var data = new Dictionary<(uint, uint), ICollection<object[]>>();
                    data[((uint)manager.menuID, 11u)] = menuData;
                    data[(manager.ActiveConfiguration.UI.Footer.ID, 0x8500u)] = footerData;
                    OutputToGUI("main", 1, data, false);
                }
                else if (value == "HELP") {
                    Log.Info("Пользователь нажал кнопку HELP.");
                    openHelp();
                }
                else if (value == "WIN") {
                    Log.Info("Пользователь нажал кнопку WIN.");
                    ShowStartMenu();
                }
                // Кнопка выбора конфигурации
                else if (id == manager.buttonConfigID) {
                    Log.Info("Пользователь нажал на кнопку Конфигурации");
                    manager.ConfigButton = false;
                }
                // Кнопка выбора показа окна с системным меню
                else if (id == manager.buttonSystemMenuID) {
                    Log.Info("Пользователь нажал на кнопку Системного меню");
                    manager.SystemButton = false;
                }
                // Кнопка отмены выбора конфигурации
                else if (id == manager.buttonCancelConfigID) {
                    Log.Info("Пользователь нажал на кнопку отмены в окне выбора конфигурации, либо нажал кнопку ОК в окне сообщения");
                    manager.Message = ">close<";
                }
                // Кнопка подтверждения выбора конфигурации
                else if (id == manager.buttonAcceptConfigID) {
                    manager.Message = ">close<";
                    // Nothing happens unless the combo box has chosen a configuration that differs
                    // from the active one.
                    if (manager.ActiveConfiguration.ID != manager.newConfigID && manager.newConfigID != null) {      
                        // деактивируемся
                        manager.ActiveConfiguration.Deactivate();
                        // активируем новую
                        ShMEnabled = false;
                        
                        // Only the first device's configurations are searched.
                        manager.ActiveConfiguration = manager.Devices[0].AvailableConfigurations.Where(conf => conf.ID == manager.newConfigID).FirstOrDefault();
                        // иницализируем GUI, создаем GUI для новой конфигурации
                        manager.BuildUI();
                        // Re-sends the rebuilt layout; the Content read inside waits on GUIReady
                        // and restarts the five-second request timer.
                        OutputToGUIForm(4, Content, 2);
                        GUIReady.WaitOne();
                        // The fixed delay lets the GUI load the new controls before subscribers
                        // reset and the new configuration starts producing data.
                        Task.Delay(5000).Wait();
                        ArtefactReset?.Invoke(this, new EventArgs());
                        manager.ActiveConfiguration.Activate();
                        Log.Info("Пользователь выбрал новую конфигурацию.");

                        // Re-enabled only after Activate returns, so output raised during
                        // activation cannot go through shared memory.
                        ShMEnabled = true;
                    }
                }
                else if (id == manager.comboBoxConfigID) {
                    Log.Info("Пользователь выбрал новое значение в окне выборе конфигурации.");
                    // Only records the choice; the switch happens when the accept button is
                    // pressed.
                    manager.newConfigID = manager.Devices[0].AvailableConfigurations.Where(conf => conf.ID == value).FirstOrDefault().ID;
                }
                // идентификация вкладок
                else if (manager.ActiveConfiguration.UI.Pads.Count(pad => pad.Tabs.Count(tab => tab.ID == id) > 0) > 0) {
                    // если идентифицирована то активируем необходимую вкладку
                    var tabas = manager.ActiveConfiguration.UI.Pads.First(pad => pad.Tabs.Count(tab => tab.ID == id) > 0).Tabs.Where(tab => tab.ID == id);
                    Log.Info($"Пользователь переключился на вкладку {tabas.First().Caption}");
                    // If several tabs share the ID, only the first match in the first matching pad
                    // is activated.
                    tabas.First().Activate();
                }
                // Если мы не обнаружили див, то что-то пошло не так-с
                else {
                    Log.Error("There are no hwproperties for UI with ID {0}", id);
                }
            }
        }

        void openHelp()
        {
            try
            {
                // The relative path is resolved against the process's working directory; "start"
                // opens the file with its associated application.
                string filepath = "images\\operators_manual_sk4-max6.pdf";

                Process.Start(new ProcessStartInfo("cmd", $"/c start " + filepath));
            }
            catch(Exception ex)
            {
                // Any failure to launch is only logged, so a missing viewer never breaks input
                // handling.
                Log.Error($"Can't open Help: " + ex.Message);
            }
            

        }


        #region GUIBuilder
        public bool IsGuiRequested
        {
            [SWManagerMethod]
            get => guiRequested.WaitOne(0);
        }

        /// <summary>
        /// Fixed at 10; writing throws NotSupportedException, as do the two shared-memory size
        /// setters below.
        /// </summary>
        public int SyncronizationTimeout { get => 10; set => throw new NotSupportedException(); }
        public bool DataFlowEnabled { get; set; }
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes.
        /// </summary>
        public int ShMemorySize { get => 10 * 1024 * 1024; set => throw new NotSupportedException(); }
        public int ShBlockCount { get => 100; set => throw new NotSupportedException(); }

        /// <summary>
        /// Sends a data to the gui, prior checks if subscriber is subscribed
        /// </summary>
        [SWManagerMethod]
        public void OutputToGUI(string id, byte eventtype, IDictionary<(uint GUKobjectID, uint DALVIRACode), ICollection<object[]>> data, bool throughSharedMemory = false)
        {
            // Calls made before the first Content read plus five seconds return without sending
            // anything.
            if (IsGuiRequested) {
                guiMutex.WaitOne();
                OnArtifactEvent?.Invoke(this, new GUIEventArgs
                {
                    ID = id,
                    eventData = data,
                    eventType = eventtype,
                    throughSharedMemory = ShMEnabled & throughSharedMemory
                });
                // The mutex is released only if no subscriber throws.
                guiMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Targets window 2 by default, as initGUI does; PopulateWindow uses the same argument type
        /// for window 1.
        /// </summary>
        public void OutputToGUIForm(byte eventtype, string json = "", ushort winID = 2)
        {
            OnArtifactEvent?.Invoke(this, new JSONEventArgs
            {
                ID = "main",
                winID = winID,
                eventType = eventtype,
                json = json
            });
        }

        /// <summary>
        /// Sends a raw value array to window 2 instead of JSON.
        /// </summary>
        public void OutputToGUIForm(byte eventtype, object[] data)
        {
            OnArtifactEvent?.Invoke(this, new DataEventArgs
            {
                ID = "main",
                winID = 2,
                eventType = eventtype,
                eventData = data
            });
        }

        /// <summary>
        /// Carries no data, so only the event type and target window reach subscribers.
        /// </summary>
        public void OutputToGUIForm(byte eventtype, ushort winID)
        {
            OnArtifactEvent?.Invoke(this, new DataEventArgs
            {
                ID = "main",
                winID = winID,
                eventType = eventtype,
                eventData = null
            });
        }
        #endregion

        #region EventArgsClasses
        public class CommonGuiEventArgs : EventArgs
        {
            /// <summary>
            /// Ид виндоухи на которую нужно произвести вывод,
            /// 
            /// </summary>
            public string ID { get; set; }
            /// <summary>
            /// тип вывода, добавление, очистка и проч.
            /// 
            /// 1 - события клики по интерфейсу
            /// 2 - строка json для подгрузки контролов
            /// </summary>
            public byte eventType { get; set; }
            /// <summary>
            /// Not set by any of the senders in this class.
            /// </summary>
            public bool IsMMF { get; set; }
        }

        public class GUIEventArgs : CommonGuiEventArgs
        {
            /// <summary>
            /// Already ANDed with ShMEnabled by OutputToGUI before subscribers see it.
            /// </summary>
            public bool throughSharedMemory { get; set; }

            /// <summary>
            /// Entries are keyed by object ID and code; each value is a list of object arrays,
            /// which OutputToGUI passes on unchanged.
            /// </summary>
            public IDictionary<(uint GUKobjectID, uint DALVIRACode), ICollection<object[]>> eventData { get; set; }
        }

        public class JSONEventArgs : CommonGuiEventArgs
        {
            public ushort winID { get; set; }
            /// <summary>
            /// JSON строка для подгрузки контролов
            /// </summary>
            public string json { get; set; }
        }

        public class DataEventArgs : CommonGuiEventArgs
        {
            public ushort winID { get; set; }
            /// <summary>
            /// Null when sent by the winID-only overload of OutputToGUIForm.
            /// </summary>
            public ICollection<object> eventData { get; set; }
        }

        #endregion
    }
}
