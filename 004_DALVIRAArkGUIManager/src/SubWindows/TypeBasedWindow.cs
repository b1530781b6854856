/*
 * Drives file and menu dialogs for the host through events and shared state. createGuiControl
 * builds the Dialog for a type code and remembers that code, which Data reports back. ShowDialog
 * clears filePath and raises OnArtifactEvent with the dialog type, save flag, filter text and
 * default file name. It then waits until cts is cancelled. DialogClosed stores the chosen path and
 * cancels cts, which ends that wait. A DialogClosed that arrives before ShowDialog is lost,
 * because ShowDialog resets filePath and replaces a cancelled cts.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using SWMAbstractions;

namespace DALVIRA.ArkGUIManager.SubWindows
{
    /// <summary>
    /// Cast to short in Dialog.Type and to int in the ShowDialog payload.
    /// </summary>
    public enum DialogType
    {
        Undefined = -1,
        SystemMenu = 0,
        FileDialog = 1
    }

    public class TypeBasedWindow : ISubWindow, IGUIArtifact
    {
        public string Type
        {
            get
            {
                return "dialog";
            }
        }
        public string ID
        {
            get
            {
                return "typebasedwindow";
            }
        }
        public string Parameter
        {
            get
            {
                return "";
            }
        }
        /// <summary>
        /// Null until a control was created.
        /// </summary>
        public object[] Data
        {
            get
            {
                return _dialogObject?.GetData().ToArray();
            }
        }
        protected string filePath = "";
        public CancellationTokenSource cts = new CancellationTokenSource();
        // Events
        public event EventHandler OnArtifactEvent;

        private Dialog _dialogObject;
        /// <summary>
        /// Until createGuiControl runs, ShowDialog sends the file dialog code 1.
        /// </summary>
        private DialogType _dialogType = DialogType.FileDialog;
        private ArkGUIManager manager;

        /// <summary>
        /// Only these four filters have entries. Indexing with any other filter value throws
        /// KeyNotFoundException in ShowDialog.
        /// </summary>
        public static Dictionary<UIFileFilter, string> fileTypes = new Dictionary<UIFileFilter, string>()
        {
            { UIFileFilter.CSV, "Cursor Files|(*.csv)"},
            { UIFileFilter.XML, "XML Files|(*.xml)"},
            { UIFileFilter.WP, "Images|(*.png *.jpg)"},
            { UIFileFilter.ALL, "All Files|(*.*)"}
        };
        public static Dictionary<UIFileFilter, string> defaultFileNames = new Dictionary<UIFileFilter, string>()
        {
            { UIFileFilter.CSV, "Trace.csv"},
            { UIFileFilter.XML, "XMLFile.xml"},
            { UIFileFilter.WP, "Image.jpg"},
            { UIFileFilter.ALL, "New"}
        };

        public TypeBasedWindow(ArkGUIManager _manager)
        {
            manager = _manager;
        }
        public class CommonGuiEventArgs : EventArgs
        {
            public string ID { get; set; }
            public byte eventType { get; set; }
            public bool IsMMF { get; set; }
        }
        /// <summary>
        /// The payload type that ShowDialog raises. eventData carries the dialog type and its
        /// settings.
        /// </summary>
        public class DataEventArgs : CommonGuiEventArgs
        {
            public ushort winID { get; set; }
            public ushort styleID { get; set; }
            public ICollection<object> eventData { get; set; }
        }

        // Own
        [ArcMethod]
        public void createGuiControl(int type, short unique_id)
        {
            // For a code other than 0 or 1 the previous dialog stays, but the stored type still
            // changes. Code 5 is then sent by ShowDialog while Data still reports the old dialog.
            switch ((DialogType)type)
            {
                case DialogType.SystemMenu:
                    {
                        _dialogObject = new SystemMenu(unique_id);
                        break;
                    }
                case DialogType.FileDialog:
                    {
                        _dialogObject = new FileDialog(unique_id);
                        break;
                    }
            }

            _dialogType = (DialogType)type;
        }

        [ArcMethod]
        public void DialogClosed(int id, string value)
        {
            // This value becomes the result of a pending ShowDialog.
            filePath = value;
            cts.Cancel();
        }

        [ArcMethod]
        public async Task<string> ShowDialog(bool save = false, UIFileFilter filter = UIFileFilter.ALL)
        {
            try
            {
                filePath = "";
                // A token cancelled by an earlier close would end the new wait at once, so a fresh
                // one replaces it.
                if (cts.IsCancellationRequested)
                    cts = new CancellationTokenSource();
                // ShowDialog(true, UIFileFilter.XML) after a file dialog was created sends {1,
                // true, "XML Files|(*.xml)", "XMLFile.xml"}.
                OnArtifactEvent?.Invoke(this, new DataEventArgs { ID = "main", winID = 2, styleID = 13, eventType = 5, eventData = new object[] { (int)_dialogType, save, fileTypes[filter], defaultFileNames[filter] } });

                // Checks once a second. A cancel during a delay throws TaskCanceledException,
                // which returns the stored path.
                while (!cts.IsCancellationRequested)
                    await Task.Delay(1000, cts.Token);
            }
            catch (TaskCanceledException)
            {
                return filePath;
            }
            // Reached if the token was cancelled outside a delay; the chosen path is still returned.
            return filePath;
        }
    }
}
