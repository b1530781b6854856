/*
 * Selects the active channel of an AXI stream switch core and keeps one switch object per name in
 * a static table shared by all instances. CreateInstance maps the last segment of a path to an
 * object. When the table is empty it stores the called object itself, and for later new names it
 * creates another object on the same driver. SetChannel stores the channel and drives the mux
 * through the base class's register methods under a per-object lock.
 */
using DALVIRA.Abstraction;
using DALVIRA.HWManagers.Common;
using DALVIRA.HWManagers.XDMAManager.DriverUtils;
using DALVIRA.HWManagers.XDMAManager.Wrapper;
using NLog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DALVIRA.HWManagers.XDMAManager
{
    public class AXISwitchCore : FTPRegisterCore, IMultiCoreSelector, ICoreSelector, IArtifact
    {
        /// <summary>
        /// Keyed by the text after the last '/'. Shared by every instance and not locked, and no
        /// code here removes entries.
        /// </summary>
        static private Dictionary<string, AXISwitchCore> staticSwitchDictionary;
        private string privateParameter;
        private uint channelsCount;
        private object synchroRoot;
        private uint[] switchBuffer;

        public string Bus => "m_axi_lite";

        public string CoreName => "*_axis_switch";

        /// <summary>
        /// Blocks on the task started in the constructor. Init completes synchronously, so this is
        /// the driver state at construction time.
        /// </summary>
        public bool IsInited => initTask.GetAwaiter().GetResult();

        public string Type => "ipcores";

        public string ID => privateParameter;

        public string Parameter => "";

        public event EventHandler OnArtifactEvent;

        static AXISwitchCore()
        {
            staticSwitchDictionary = new Dictionary<string, AXISwitchCore>();
        }

        public AXISwitchCore(IDriverWrapper driverWrapper) : base(driverWrapper)
        {
            privateParameter = "undefined";
            switchBuffer = new uint[1];
            synchroRoot = new object();
            initTask = Init();
            switchBuffer[0] = 0;
        }

        IMultiCoreSelector IMultiCoreSelector.CreateInstance(String param)
        {
            // Example: "/dev/x/sw1" gives "sw1". With no '/', LastIndexOf returns -1 and Remove(0,
            // 0) keeps the whole string.
            string LFileName = param.Remove(0, param.LastIndexOf('/') + 1);

            if (staticSwitchDictionary.Count == 0)
            {
                privateParameter = LFileName;
                staticSwitchDictionary[LFileName] = this;
            }
            else if (staticSwitchDictionary.ContainsKey(LFileName))
            {
                Log.Warn("Attempted to create duplicate {0} axi switch", privateParameter);
            }
            else
            {
                staticSwitchDictionary[LFileName] = new AXISwitchCore(driver);
                staticSwitchDictionary[LFileName].privateParameter = LFileName;
            }

            // A duplicate name returns the entry already stored, so repeated calls for one name
            // share one object.
            return staticSwitchDictionary[LFileName];
        }

        public async Task<bool> Init()
        {
            return await Task.FromResult<bool>(driver.IsInitialized());
        }

        public void SetNode(DriverUtils.NodeParam param)
        {
            nodeParam = param;
        }

        [MethodMark()]
        public unsafe void SetChannel(uint channel)
        {
            // SetMux, WriteMux and WriteMuxControl run in this order as one unit, so concurrent
            // SetChannel calls on one object do not interleave.
            lock (synchroRoot)
            {
                switchBuffer[0] = channel;
                fixed (void* LPointer = &switchBuffer[0])
                {
                    SetMux(0, channel);
                    WriteMux(1);
                    WriteMuxControl();
                }
            }
        }
    }
}
