/*
 * Builds a modal window that lets the user pick a measurement configuration from the first
 * device's available configurations, serializes it to indented JSON and hands it to the GUI
 * builder. The window description is built once, on the first call to OpenFormConfigurations, by
 * PrepareUIElements. That build also fills the caption list, the selected index and the
 * cancel-button identifier, which later calls reuse. Later calls send the same description again
 * and only move the combo box's selected index if the active configuration has changed.
 */
using DALVIRA.Abstraction;
using DALVIRA.SoftwareManager.Abstractions;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    internal class Configurations
    {
        #region ITEM
        #region LOGGER
        private Logger Log { get; }
        #endregion
        public string ID => "Configurations";
        #endregion
        #region Members
        private IUniqueSource uniqueSource;
        /// <summary>
        /// Holds the single window built on the first open; being non-empty is what marks the form
        /// as built.
        /// </summary>
        private WindowsList windowsList = new WindowsList();
        /// <summary>
        /// Index into itemCaptions of the active configuration, as last shown in the combo box.
        /// </summary>
        private uint selectedConf;

        /// <summary>
        /// Position in this list equals the combo box index, so IndexOf on an ID gives the index to
        /// select.
        /// </summary>
        private List<string> itemCaptions = new List<string>();
        private List<uint> itemValues = new List<uint>();
        private uint myID;

        /// <summary>
        /// Kept so every open can report the cancel button's identifier, not only the first.
        /// </summary>
        private long cancelId;
        #endregion Members
        #region MAIN_FUNCTIONALITY
        public Configurations(IUniqueSource uniqueSource)
        {
            Log = LogManager.GetCurrentClassLogger();
            this.uniqueSource = uniqueSource;
            this.myID = this.uniqueSource.UniqueID;
            #region Link to registered methods
            #endregion
        }

        public void OpenFormConfigurations(PhaseManager manager, GUIBuilder gUIBuilder, ref long buttonAcceptID, ref long buttonCancelID, ref long comboBoxConfigID)
        {
            // The form is built only when no window exists yet, so the accept and combo
            // identifiers are written to the ref parameters only on that first call.
            if (this.windowsList.Windows_count == 0)
                PrepareUIElements(manager, gUIBuilder, ref this.windowsList, ref buttonAcceptID, ref comboBoxConfigID);
            else
            {
                // ElementAtOrDefault yields null if selectedConf is out of range, e.g. when no available
                // configuration matched the active one at build time (selectedConf stays 0 and the
                // list is empty).
                if (manager.ActiveConfiguration.ID != this.itemCaptions.ElementAtOrDefault((int)this.selectedConf))
                {
                    // Elements[0] is the combo box because it is the first element added to the
                    // window. Properties[4] is its BoxListSelectedIndex, the fifth property added
                    // after length, caption, captions and values.
                    UIElementProperty<int> val = (UIElementProperty<int>)this.windowsList.Windows[0].Elements[0].Properties[4];
                    // If the active ID is not in the list, IndexOf gives -1. The uint cast on the
                    // next line then stores 4294967295, which casts back to -1, so later
                    // ElementAtOrDefault calls also yield null.
                    val.Value = this.itemCaptions.IndexOf(manager.ActiveConfiguration.ID);
                    this.selectedConf = (uint)this.itemCaptions.IndexOf(manager.ActiveConfiguration.ID);
                }
            }
            buttonCancelID = this.cancelId;
            string text = JsonConvert.SerializeObject(this.windowsList, Formatting.Indented);
            // The first argument is the same 2 used as the window identifier when the window is
            // created.
            gUIBuilder.OutputToGUIForm(2, text, 250);
        }

        /// <summary>
        /// Adds to the given list one window whose elements are linked by parent identifier and
        /// Child_IDs. Children are added before their layouts: combo box, OK, Cancel, horizontal
        /// layout, vertical layout. It also returns the combo and accept identifiers through the
        /// ref parameters and always reports Success.
        /// </summary>
        public JSONSerializationError PrepareUIElements(PhaseManager manager, GUIBuilder gUIBuilder, ref WindowsList windowsList, ref long buttonAcceptID, ref long comboBoxConfigID)
        {
            windowsList.Windows.Add(new Window(2L, "Measurement"));
            Window window = windowsList.Windows[0];
            window.Width = 700L;
            window.Height = 280L;
            window.IsModal = true;
            // Each element draws a fresh identifier from uniqueSource, and the fourth argument of
            // later elements names their parent.
            UIElementItem uIElementItem = new UIElementItem(this.uniqueSource.UniqueID, "layoutVert", 0L, 0L, 24, 15724527u);
            UIElementProperty<List<byte>> item = new UIElementProperty<List<byte>>(129L, "SizePolicy", new List<byte> { 7, 0 }, 65280L);
            uIElementItem.Properties.Add(item);
            UIElementItem uIElementItem2 = new UIElementItem(this.uniqueSource.UniqueID, "comboBoxConfig", 33538L, uIElementItem.Identificator, 17, 15724527u);
            UIElementProperty<uint> item2 = new UIElementProperty<uint>(18L, "BoxListLength", (uint)manager.Devices[0].AvailableConfigurations.Count, 4L);
            uIElementItem2.Properties.Add(item2);
            UIElementProperty<string> item3 = new UIElementProperty<string>(3L, "Caption", "Select  measurement", 128L);
            uIElementItem2.Properties.Add(item3);
            // With configurations "A", "B", "C" and "B" active, captions become [A, B, C], values
            // [0, 1, 2] and selectedConf 1. If none matches, selectedConf keeps its previous
            // value, which is 0 on the first build.
            for (int i = 0; i < manager.Devices[0].AvailableConfigurations.Count; i++)
            {
                itemValues.Add((uint)i);
                this.itemCaptions.Add(manager.Devices[0].AvailableConfigurations.ElementAt(i).ID);
                if (manager.ActiveConfiguration.ID == manager.Devices[0].AvailableConfigurations.ElementAt(i).ID)
                {
                    this.selectedConf = (uint)i;
                }
            }
            UIElementProperty<List<string>> item4;
            item4 = new UIElementProperty<List<string>>(5L, "BoxListCaptions", this.itemCaptions, 65408L);
            uIElementItem2.Properties.Add(item4);
            UIElementProperty<List<uint>> item5;
            item5 = new UIElementProperty<List<uint>>(19L, "BoxListValues", this.itemValues, 65284L);
            uIElementItem2.Properties.Add(item5);
            UIElementProperty<int> item6;
            item6 = new UIElementProperty<int>(20L, "BoxListSelectedIndex", (int)this.selectedConf, 3L);
            uIElementItem2.Properties.Add(item6);
            uIElementItem.Child_IDs.Add(uIElementItem2.Identificator);
            window.Elements.Add(uIElementItem2);
            comboBoxConfigID = uIElementItem2.Identificator;
            UIElementItem uIElementItem3 = new UIElementItem(this.uniqueSource.UniqueID, "layoutHoriz", 1L, uIElementItem.Identificator, 17, 15724527u);
            UIElementProperty<bool> item7 = new UIElementProperty<bool>(109L, "LeftSpacer", true, 32L);
            UIElementProperty<bool> item8 = new UIElementProperty<bool>(110L, "RightSpacer", true, 32L);
            uIElementItem3.Properties.Add(item7);
            uIElementItem3.Properties.Add(item8);
            UIElementProperty<List<byte>> item9 = new UIElementProperty<List<byte>>(129L, "SizePolicy", new List<byte> { 7, 0 }, 65280L);
            uIElementItem3.Properties.Add(item9);
            UIElementItem uIElementItem4 = new UIElementItem(this.uniqueSource.UniqueID, "buttonAccept", 33024L, uIElementItem3.Identificator, 17, 15724527u);
            UIElementProperty<string> item10 = new UIElementProperty<string>(3L, "Caption", "OK", 128L);
            uIElementItem4.Properties.Add(item10);
            uIElementItem3.Child_IDs.Add(uIElementItem4.Identificator);
            window.Elements.Add(uIElementItem4);
            buttonAcceptID = uIElementItem4.Identificator;
            UIElementItem uIElementItem5 = new UIElementItem(this.uniqueSource.UniqueID, "buttonCancel", 33024L, uIElementItem3.Identificator, 17, 15724527u);
            UIElementProperty<string> item11 = new UIElementProperty<string>(3L, "Caption", "Cancel", 128L);
            uIElementItem5.Properties.Add(item11);
            uIElementItem3.Child_IDs.Add(uIElementItem5.Identificator);
            window.Elements.Add(uIElementItem5);
            this.cancelId = uIElementItem5.Identificator;
            window.Elements.Add(uIElementItem3);
            uIElementItem.Child_IDs.Add(uIElementItem3.Identificator);
            window.Elements.Add(uIElementItem);
            return JSONSerializationError.Success;
        }
        #endregion MAIN_FUNCTIONALITY
    }
}
