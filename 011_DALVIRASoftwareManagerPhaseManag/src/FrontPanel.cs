using DALVIRA.SoftwareManager.Abstractions;
using NLog;
using System;

namespace DALVIRA.SoftwareManager.PhaseManager
{
    /// <summary>
    /// Carries one front-panel input. IsArrow separates arrow presses from wheel turns, and
    /// ArrowNum is 0 for the wheel.
    /// </summary>
    public class FrontPanelEventArgs : EventArgs
    {
        #region ITEM
        #region LOGGER
        #endregion
        public string ID => "FrontPanel";
        #endregion

        public string Menu { get; set; }
        public string Pad { get; set; }
        public IHardwareProperty LastProperty { get; set; }

        public bool IsArrow { get; set; }
        public short Clicks { get; set; }
        public bool Stoped { get; set; }
        public byte ArrowNum { get; set; }
    }

    /// <summary>
    /// Turns front-panel arrow and wheel calls, which arrive as numeric menu and property
    /// identifiers, into FrontPanelEventArgs raised through OnArtifactEvent. Both calls look up the
    /// matching tab and its pad in the active configuration with GetPad and drop the input when no
    /// tab matches. They resolve the property with GetUI, which yields null when nothing matches.
    /// Both lookups read manager.ActiveConfiguration anew on each call.
    /// </summary>
    public class FrontPanel : Artifact
    {
        #region MAIN_FUNCTIONALITY
        public FrontPanel(PhaseManager manager) : base(manager)
        {
            #region Link to registered methods
            #endregion
        }

        public override string Type
        {
            get { return "front_panel"; }
        }

        public override string ID { get { return "direction"; } }

        public override string Parameter { get { return ""; } }

        public override event EventHandler OnArtifactEvent;


        [SWManagerMethodAttribute]
        public void PressArrow(byte ArrowNum, ushort MenuID, ushort LastPropertyID, ushort Clicks, bool Stoped)
        {
            (IMenuPad Pad, IPad Tab) Pads = GetPad(MenuID);

            // GetPad sets Pad and Tab together, so a non-null Pad also guarantees a non-null Tab.
            if (Pads.Pad == null)
                return;

            OnArtifactEvent?.Invoke(this, new FrontPanelEventArgs
            {
                IsArrow = true,
                ArrowNum = ArrowNum,
                Menu = ((IPad)Pads.Pad).Caption,
                Pad = Pads.Tab.Caption,
                LastProperty = GetUI(LastPropertyID),
                Clicks = (short)Clicks,
                Stoped = Stoped

            });
        }

        [SWManagerMethodAttribute]
        public void Wheel(ushort Clicks, bool Stoped, ushort MenuID, ushort LastPropertyID)
        {
            (IMenuPad Pad, IPad Tab) Pads = GetPad(MenuID);

            if (Pads.Pad == null)
                return;

            OnArtifactEvent?.Invoke(this, new FrontPanelEventArgs
            {
                IsArrow = false,
                ArrowNum = 0,
                Menu = ((IPad)Pads.Pad).Caption,
                Pad = Pads.Tab.Caption,
                LastProperty = GetUI(LastPropertyID),
                Clicks = (short)Clicks,
                Stoped = Stoped
            });
        }

        /// <summary>
        /// The break leaves only the inner loop, so the scan continues through later pads. If
        /// several pads hold a tab with the same ID, the last one found wins.
        /// </summary>
        private (IMenuPad, IPad) GetPad(ushort MenuID)
        {
            IMenuPad Pad = null;
            IPad Tab = null;
            foreach (IMenuPad item in manager.ActiveConfiguration.UI.Pads)
            {
                foreach (IPad item2 in item.Tabs)
                {
                    if (item2.ID == MenuID)
                    {
                        Pad = item;
                        Tab = item2;
                        break;
                    }
                }
            }

            return (Pad, Tab);
        }

        /// <summary>
        /// Returns the hardware property of the first UI entry whose ID matches, or null when none
        /// does.
        /// </summary>
        private IHardwareProperty GetUI(ushort LastPropertyID)
        {
            IUIProperty ui = null;
            foreach (IUIProperty item in manager.ActiveConfiguration.UI.UIs)
            {
                if (item.ID == LastPropertyID)
                {
                    ui = item;
                    break;
                }
            }
            if (ui != null)
                return ui.HWProperty;

            return null;
        }
        #endregion MAIN_FUNCTIONALITY
    }
}
